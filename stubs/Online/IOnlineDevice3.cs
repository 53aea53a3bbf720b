// Stand-in for the host IDE's API: declared from the plug-in's calls.
namespace _3S.CoDeSys.Core.Online
{
    using System.IO;

    public interface IOnlineDevice3
    {
        bool IsConnected { get; }

        void SharedConnect(object owner);

        void SharedDisconnect(object owner);

        IFileDownload2 CreateFileDownload(Stream source, string targetFileName);

        IFileUpload2 CreateFileUpload(Stream target, string sourceFileName);

        IDirectoryFunctionService CreateDirFunctionService();

        IServiceWriter CreateService(ushort commandGroup, ushort command);

        IServiceReader ExecuteService(IServiceWriter request);
    }
}
