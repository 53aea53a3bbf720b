// Stand-in for the host IDE's API: declared from the plug-in's calls.
namespace _3S.CoDeSys.Core.Online
{
    using System;

    public interface IFileDownload2
    {
        IAsyncResult BeginDownload(bool overwrite, AsyncCallback callback, object state);

        void GetProgress(IAsyncResult result, out DownloadProgress progress, out long transferredBytes, out long totalBytes);

        void CancelDownload(IAsyncResult result);

        void EndDownload(IAsyncResult result);
    }

    public interface IFileUpload2
    {
        IAsyncResult BeginUpload(bool overwrite, AsyncCallback callback, object state);

        void GetProgress(IAsyncResult result, out UploadProgress progress, out long transferredBytes, out long totalBytes);

        void CancelUpload(IAsyncResult result);

        void EndUpload(IAsyncResult result);
    }

    public interface ICheckedFileTransfer
    {
        void DisableCheckedFileTransfer();
    }
}
