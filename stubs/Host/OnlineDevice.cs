// Stand-in for the host IDE's API: declared from the plug-in's calls.
// The controller: its file system is the folder <project folder>/<device name>/, its settings the file Runtime.cfg there.
namespace HostStandIn
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Text;
    using System.Threading.Tasks;
    using _3S.CoDeSys.Core;
    using _3S.CoDeSys.Core.Objects;
    using _3S.CoDeSys.Core.Online;

    public class OnlineDevice : IOnlineDevice3, IDirectoryFunctionService
    {
        private const uint FlagDirectory = 2u;
        private const ushort SettingsGroup = 0x06;
        private const ushort GetStringValue = 0x03;
        private const ushort TagGetStringValue = 0x81;
        private const ushort TagComponent = 0x10;
        private const ushort TagKey = 0x11;
        private const ushort TagStringResponse = 0x01;
        private const ushort ErrorNotFound = 1;
        private readonly int _nProjectHandle;
        private readonly Guid _deviceGuid;
        private readonly HashSet<object> _owners = new HashSet<object>();
        private Task _lastRequest = Task.FromResult(0);

        internal OnlineDevice(int nProjectHandle, Guid deviceGuid)
        {
            _nProjectHandle = nProjectHandle;
            _deviceGuid = deviceGuid;
        }

        public bool IsConnected
        {
            get { return _owners.Count > 0; }
        }

        /// <summary>The device's file system root.</summary>
        public string Folder
        {
            get
            {
                string stProject = Host.Get<IEngine8>().Projects.Projects.First(p => p.Handle == _nProjectHandle).Path;
                return Path.Combine(Path.GetDirectoryName(stProject), Host.Get<IObjectManager8>().GetMetaObjectStub(_nProjectHandle, _deviceGuid).Name);
            }
        }

        public void SharedConnect(object owner)
        {
            _owners.Add(owner);
        }

        public void SharedDisconnect(object owner)
        {
            _owners.Remove(owner);
        }

        public IFileDownload2 CreateFileDownload(Stream source, string targetFileName)
        {
            return new DeviceFileTransfer(this, source, targetFileName, true);
        }

        public IFileUpload2 CreateFileUpload(Stream target, string sourceFileName)
        {
            return new DeviceFileTransfer(this, target, sourceFileName, false);
        }

        public IDirectoryFunctionService CreateDirFunctionService()
        {
            return this;
        }

        public IAsyncResult BeginGetDirectoryInfos(AsyncCallback callback, object state, string directoryPath, bool flag)
        {
            return Request(() =>
            {
                string stFolder = GetPath(directoryPath);
                if (!Directory.Exists(stFolder))
                {
                    return new IDirInfo[0];
                }
                return Directory.GetDirectories(stFolder).Select(d => new DirInfo(Path.GetFileName(d), FlagDirectory))
                    .Concat(Directory.GetFiles(stFolder).Select(f => new DirInfo(Path.GetFileName(f), 0u))).ToArray<IDirInfo>();
            }, callback, state);
        }

        public IDirInfo[] EndGetDirectoryInfo(IAsyncResult result)
        {
            return (IDirInfo[])End(result);
        }

        public IAsyncResult BeginDeleteFile(AsyncCallback callback, object state, string filePath)
        {
            return Request(() => { File.Delete(GetPath(filePath)); return null; }, callback, state);
        }

        public void EndDeleteFile(IAsyncResult result)
        {
            End(result);
        }

        public IAsyncResult BeginDeleteDir(AsyncCallback callback, object state, string directoryPath)
        {
            return Request(() => { Directory.Delete(GetPath(directoryPath)); return null; }, callback, state);
        }

        public void EndDeleteDir(IAsyncResult result)
        {
            End(result);
        }

        public IServiceWriter CreateService(ushort commandGroup, ushort command)
        {
            return new ServiceMessage(commandGroup, command);
        }

        /// <summary>Answers the settings service: each string value asked for by component and key.</summary>
        public IServiceReader ExecuteService(IServiceWriter request)
        {
            var service = (ServiceMessage)request;
            var reply = new ServiceMessage((ushort)(service.CommandGroup | 0x80), service.Command);
            bool bGetString = service.CommandGroup == SettingsGroup && service.Command == GetStringValue;
            foreach (ServiceTag tag in service.Tags.Where(t => bGetString && t.TagId == TagGetStringValue))
            {
                string stValue = ReadSetting(tag.Child(TagComponent).Text, tag.Child(TagKey).Text);
                var response = (ServiceTag)reply.AddComplexTag(TagStringResponse);
                response.Data.AddRange(BitConverter.GetBytes(stValue == null ? ErrorNotFound : (ushort)0));
                response.Write(stValue ?? string.Empty, Encoding.ASCII);
            }
            return reply;
        }

        /// <summary>The ids of the code and data of the application on the device; empty ids when it holds none.</summary>
        internal Guid[] ReadIds(string stApplication)
        {
            string stPath = GetPath(stApplication + ".app");
            return File.Exists(stPath) ? File.ReadAllLines(stPath).Select(Guid.Parse).ToArray() : new[] { Guid.Empty, Guid.Empty };
        }

        internal void WriteIds(string stApplication, Guid codeId, Guid dataId)
        {
            Directory.CreateDirectory(Folder);
            File.WriteAllLines(GetPath(stApplication + ".app"), new[] { codeId.ToString(), dataId.ToString() });
        }

        internal string GetPath(string stDevicePath)
        {
            return Path.Combine(Folder, stDevicePath.TrimStart('/'));
        }

        /// <summary>Queues a request; the device answers its requests one after the other.</summary>
        internal IAsyncResult Request(Func<object> work, AsyncCallback callback, object state)
        {
            if (!IsConnected)
            {
                throw new OnlineManagerException("The device is not connected.");
            }
            lock (_owners)
            {
                Task<object> task = _lastRequest.ContinueWith((t, s) => work(), state);
                _lastRequest = task;
                if (callback != null)
                {
                    task.ContinueWith(t => callback(t));
                }
                return task;
            }
        }

        internal static object End(IAsyncResult result)
        {
            return ((Task<object>)result).GetAwaiter().GetResult();
        }

        private string ReadSetting(string stComponent, string stKey)
        {
            string stPath = GetPath("Runtime.cfg");
            string stSection = null;
            foreach (string stLine in File.Exists(stPath) ? File.ReadAllLines(stPath).Select(l => l.Trim()) : new string[0])
            {
                if (stLine.StartsWith("["))
                {
                    stSection = stLine.Trim('[', ']');
                }
                else if (stSection == stComponent && stLine.StartsWith(stKey + "="))
                {
                    return stLine.Substring(stKey.Length + 1);
                }
            }
            return null;
        }

        private class DirInfo : IDirInfo
        {
            public DirInfo(string stName, uint flag)
            {
                Name = stName;
                Flag = flag;
            }

            public string Name { get; private set; }

            public uint Flag { get; private set; }
        }
    }

    /// <summary>A file sent to or read from the device, in chunks, with its progress.</summary>
    public class DeviceFileTransfer : IFileDownload2, IFileUpload2, ICheckedFileTransfer
    {
        private readonly OnlineDevice _device;
        private readonly Stream _stream;
        private readonly string _stDevicePath;
        private readonly bool _bDownload;
        private volatile int _nState;
        private volatile bool _bCancel;
        private long _nDone;
        private long _nTotal;

        internal DeviceFileTransfer(OnlineDevice device, Stream stream, string stDevicePath, bool bDownload)
        {
            _device = device;
            _stream = stream;
            _stDevicePath = stDevicePath;
            _bDownload = bDownload;
        }

        public IAsyncResult BeginDownload(bool overwrite, AsyncCallback callback, object state)
        {
            return _device.Request(() => Transfer(overwrite), callback, state);
        }

        public IAsyncResult BeginUpload(bool overwrite, AsyncCallback callback, object state)
        {
            return _device.Request(() => Transfer(overwrite), callback, state);
        }

        public void GetProgress(IAsyncResult result, out DownloadProgress progress, out long transferredBytes, out long totalBytes)
        {
            progress = (DownloadProgress)_nState;
            transferredBytes = _nDone;
            totalBytes = _nTotal;
        }

        public void GetProgress(IAsyncResult result, out UploadProgress progress, out long transferredBytes, out long totalBytes)
        {
            progress = (UploadProgress)_nState;
            transferredBytes = _nDone;
            totalBytes = _nTotal;
        }

        public void CancelDownload(IAsyncResult result)
        {
            _bCancel = true;
        }

        public void CancelUpload(IAsyncResult result)
        {
            _bCancel = true;
        }

        public void EndDownload(IAsyncResult result)
        {
            OnlineDevice.End(result);
        }

        public void EndUpload(IAsyncResult result)
        {
            OnlineDevice.End(result);
        }

        /// <summary>Every transfer is checked by its length alone, so there is nothing to turn off.</summary>
        public void DisableCheckedFileTransfer()
        {
        }

        /// <summary>A download sends the stream from its position; an upload writes the file at the stream's position.</summary>
        private object Transfer(bool bOverwrite)
        {
            string stPath = _device.GetPath(_stDevicePath);
            if (_bDownload)
            {
                Directory.CreateDirectory(Path.GetDirectoryName(stPath));
            }
            using (Stream file = _bDownload ? new FileStream(stPath, bOverwrite ? FileMode.Create : FileMode.CreateNew) : File.OpenRead(stPath))
            {
                Stream source = _bDownload ? _stream : file;
                Stream target = _bDownload ? file : _stream;
                _nTotal = source.Length;
                _nState = 1;
                var buffer = new byte[4096];
                int nRead;
                while ((nRead = source.Read(buffer, 0, buffer.Length)) > 0)
                {
                    if (_bCancel)
                    {
                        throw new OperationCanceledByUserNotificationFromPlc("The transfer was cancelled.");
                    }
                    target.Write(buffer, 0, nRead);
                    _nDone += nRead;
                }
            }
            _nState = 2;
            return null;
        }
    }

    /// <summary>A service request or reply: command group, command and its tags.</summary>
    public class ServiceMessage : IServiceWriter, IServiceReader, IServiceHeader
    {
        internal readonly List<ServiceTag> Tags = new List<ServiceTag>();

        internal ServiceMessage(ushort commandGroup, ushort command)
        {
            CommandGroup = commandGroup;
            Command = command;
        }

        public ushort CommandGroup { get; private set; }

        public ushort Command { get; private set; }

        public IServiceHeader Header
        {
            get { return this; }
        }

        public IComplexTagWriter AddComplexTag(ushort tagId)
        {
            var tag = new ServiceTag(tagId);
            Tags.Add(tag);
            return tag;
        }

        public IEnumerator<IServiceTagReader> GetEnumerator()
        {
            return Tags.Cast<IServiceTagReader>().GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    /// <summary>A tag of a service: its data bytes, or the data tags it holds.</summary>
    public class ServiceTag : IComplexTagWriter, IDataTagWriter, IServiceTagReader
    {
        internal readonly List<byte> Data = new List<byte>();
        private readonly List<ServiceTag> _children = new List<ServiceTag>();
        private int _nRead;

        internal ServiceTag(ushort tagId)
        {
            TagId = tagId;
        }

        public ushort TagId { get; private set; }

        internal string Text
        {
            get { return Encoding.ASCII.GetString(Data.ToArray()).TrimEnd('\0'); }
        }

        public IDataTagWriter AddDataTag(ushort tagId, ContentAlignment alignment)
        {
            var tag = new ServiceTag(tagId);
            _children.Add(tag);
            return tag;
        }

        public void Write(string value, Encoding encoding)
        {
            Data.AddRange(encoding.GetBytes(value));
        }

        public void AlignWithFillByte(byte fillByte)
        {
            while (Data.Count % 4 != 0)
            {
                Data.Add(fillByte);
            }
        }

        public ushort ReadUShort()
        {
            _nRead += 2;
            return BitConverter.ToUInt16(Data.ToArray(), _nRead - 2);
        }

        public string ReadString(Encoding encoding)
        {
            string stValue = encoding.GetString(Data.Skip(_nRead).ToArray()).TrimEnd('\0');
            _nRead = Data.Count;
            return stValue;
        }

        internal ServiceTag Child(ushort tagId)
        {
            return _children.First(t => t.TagId == tagId);
        }
    }
}
