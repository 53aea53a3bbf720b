// Stand-in for the host IDE's API: declared from the plug-in's calls.
// The online manager: login, logout, download and offline boot application, raising the host's events in its order.
namespace HostStandIn
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using _3S.CoDeSys.Core;
    using _3S.CoDeSys.Core.LanguageModel;
    using _3S.CoDeSys.Core.Messages;
    using _3S.CoDeSys.Core.Objects;
    using _3S.CoDeSys.Core.Online;
    using _3S.CoDeSys.OnlineCommands;
    using _3S.CoDeSys.OnlineUI;

    public class OnlineManager : IOnlineManager15
    {
        private readonly Dictionary<Guid, OnlineApplication> _applications = new Dictionary<Guid, OnlineApplication>();
        private readonly Dictionary<Guid, OnlineDevice> _devices = new Dictionary<Guid, OnlineDevice>();

        public event EventHandler<OnlineCancelEventArgs> BeforeApplicationLogin;

        public event BeforeApplicationDownloadEventHandler BeforeApplicationDownload;

        public event EventHandler<OnlineEventArgs> AfterApplicationDownload;

        public event EventHandler<OnlineEventArgs> AfterApplicationDownload2;

        public event AfterOfflineBootApplicationEventHandler AfterOfflineBootApplication;

        private static IProject Project
        {
            get { return Host.Get<IEngine8>().Projects.PrimaryProject; }
        }

        public IOnlineApplication GetApplication(Guid applicationGuid)
        {
            if (!_applications.TryGetValue(applicationGuid, out OnlineApplication application))
            {
                application = new OnlineApplication(DeviceOf(applicationGuid), Stub(applicationGuid).Name);
                _applications[applicationGuid] = application;
            }
            return application;
        }

        public IOnlineDevice3 GetOnlineDevice(Guid deviceGuid)
        {
            if (!_devices.TryGetValue(deviceGuid, out OnlineDevice device))
            {
                device = new OnlineDevice(Project.Handle, deviceGuid);
                _devices[deviceGuid] = device;
            }
            return device;
        }

        /// <summary>A compound login of the application: false when a handler cancels it.</summary>
        public bool Login(Guid applicationGuid)
        {
            var loginArgs = new LoginServiceEventArgs(new[] { applicationGuid });
            LoginServiceWrapper.Started?.Invoke(this, loginArgs);
            var e = new OnlineCancelEventArgs(applicationGuid);
            BeforeApplicationLogin?.Invoke(this, e);
            if (IsCancelled(e))
            {
                LoginServiceWrapper.Aborted?.Invoke(this, loginArgs);
                return false;
            }
            ((OnlineApplication)GetApplication(applicationGuid)).Login(applicationGuid);
            LoginServiceWrapper.Finished?.Invoke(this, loginArgs);
            return true;
        }

        /// <summary>The application is no longer logged in and releases the device connection of its login.</summary>
        public void Logout(Guid applicationGuid)
        {
            ((OnlineApplication)GetApplication(applicationGuid)).Logout();
        }

        /// <summary>Compiles and downloads the application to its device: false when the compile has errors or a handler cancels it.</summary>
        public bool Download(Guid applicationGuid)
        {
            var languageModel = Host.Get<ILanguageModelManager30>();
            ((LanguageModelManager)languageModel).Compile(applicationGuid);
            if (Host.Get<MessageStorage>().GetMessages(new BuildMessageCategory()).Any(m => m.Severity == Severity.Error))
            {
                return false;
            }
            OnlineDevice device = DeviceOf(applicationGuid);
            device.SharedConnect(this);
            try
            {
                var e = new OnlineCancelEventArgs(applicationGuid);
                BeforeApplicationDownload?.Invoke(this, e);
                if (IsCancelled(e))
                {
                    return false;
                }
                languageModel.GetDownloadIds(applicationGuid, out Guid codeId, out Guid dataId);
                device.WriteIds(Stub(applicationGuid).Name, codeId, dataId);
                var application = (IOnlineApplicationObject5)Host.Get<IObjectManager8>().GetObjectToRead(Project.Handle, applicationGuid).Object;
                var args = new OnlineDownloadEventArgs4(applicationGuid, KindOfDownloadCommand.DownloadOnly, null,
                    application.BootApplicationSettings.CreateBootApplicationOnDownload ? BootProjectTransferMode.Always : BootProjectTransferMode.Never);
                AfterApplicationDownload?.Invoke(this, args);
                AfterApplicationDownload2?.Invoke(this, args);
                return true;
            }
            finally
            {
                device.SharedDisconnect(this);
            }
        }

        /// <summary>Compiles the application and writes its boot application beside the project.</summary>
        public void CreateBootApplication(Guid applicationGuid)
        {
            var languageModel = Host.Get<ILanguageModelManager30>();
            ((LanguageModelManager)languageModel).Compile(applicationGuid);
            languageModel.GetDownloadIds(applicationGuid, out Guid codeId, out Guid dataId);
            string stPath = Path.ChangeExtension(Project.Path, Stub(applicationGuid).Name + ".app");
            // This stub's boot application file holds only the code and data ids as two text
            // lines, whereas a boot application made by the host holds the compiled code for the
            // device.
            File.WriteAllLines(stPath, new[] { codeId.ToString(), dataId.ToString() });
            AfterOfflineBootApplication?.Invoke(this, new OnlineEventArgs(applicationGuid));
        }

        private static IMetaObjectStub Stub(Guid objectGuid)
        {
            return Host.Get<IObjectManager8>().GetMetaObjectStub(Project.Handle, objectGuid);
        }

        private static bool IsCancelled(OnlineCancelEventArgs e)
        {
            if (e.CancelException != null)
            {
                Host.Get<IEngine8>().MessageService.Error(e.CancelException.Message);
            }
            return e.CancelException != null;
        }

        private OnlineDevice DeviceOf(Guid objectGuid)
        {
            IMetaObjectStub stub = Stub(objectGuid);
            while (stub.ParentObjectGuid != Guid.Empty)
            {
                stub = Stub(stub.ParentObjectGuid);
            }
            return (OnlineDevice)GetOnlineDevice(stub.ObjectGuid);
        }
    }

    public class OnlineApplication : IOnlineApplication
    {
        private readonly OnlineDevice _device;
        private readonly string _stName;

        internal OnlineApplication(OnlineDevice device, string stName)
        {
            _device = device;
            _stName = stName;
        }

        public event EventHandler<OnlineEventArgs> AfterApplicationLogin;

        public bool IsLoggedIn { get; private set; }

        /// <summary>
        /// In this stub ApplicationState is never set and keeps its default value, whereas the
        /// host's online application reports the state of the application running on the device.
        /// </summary>
        public ApplicationState ApplicationState { get; }

        /// <summary>The id of the code the device holds, read while logged in.</summary>
        public Guid CodeId
        {
            get { return IsLoggedIn ? _device.ReadIds(_stName)[0] : Guid.Empty; }
        }

        public Guid DataId
        {
            get { return IsLoggedIn ? _device.ReadIds(_stName)[1] : Guid.Empty; }
        }

        internal void Login(Guid applicationGuid)
        {
            _device.SharedConnect(this);
            IsLoggedIn = true;
            AfterApplicationLogin?.Invoke(this, new OnlineEventArgs(applicationGuid));
        }

        internal void Logout()
        {
            IsLoggedIn = false;
            _device.SharedDisconnect(this);
        }
    }

    /// <summary>The host's online UI services, which a view with online mode is handed to select its online state.</summary>
    public class OnlineUIServices : IOnlineUIServices
    {
    }

    /// <summary>Each wrapper the plug-in creates sees the compound logins of the one online manager.</summary>
    public class LoginServiceWrapper : ILoginService3
    {
        internal static EventHandler<LoginServiceEventArgs> Started;
        internal static EventHandler<LoginServiceEventArgs> Aborted;
        internal static EventHandler<LoginServiceEventArgs> Finished;

        public event EventHandler<LoginServiceEventArgs> CompoundLoginStarted
        {
            add { Started += value; }
            remove { Started -= value; }
        }

        public event EventHandler<LoginServiceEventArgs> CompoundLoginAborted
        {
            add { Aborted += value; }
            remove { Aborted -= value; }
        }

        public event EventHandler<LoginServiceEventArgs> CompoundLoginFinished
        {
            add { Finished += value; }
            remove { Finished -= value; }
        }
    }
}
