// Stand-in for the host IDE's API: declared from the plug-in's calls.
namespace _3S.CoDeSys.Core.Online
{
    using System;

    public interface IDirectoryFunctionService
    {
        IAsyncResult BeginGetDirectoryInfos(AsyncCallback callback, object state, string directoryPath, bool flag);

        IDirInfo[] EndGetDirectoryInfo(IAsyncResult result);

        IAsyncResult BeginDeleteFile(AsyncCallback callback, object state, string filePath);

        void EndDeleteFile(IAsyncResult result);

        IAsyncResult BeginDeleteDir(AsyncCallback callback, object state, string directoryPath);

        void EndDeleteDir(IAsyncResult result);
    }

    public interface IDirInfo
    {
        string Name { get; }

        /// <summary>Kind of entry: the plug-in reads 2 as a directory and 0 as a regular file.</summary>
        uint Flag { get; }
    }
}
