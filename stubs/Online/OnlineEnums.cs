// Stand-in for the host IDE's API: declared from the plug-in's calls.
namespace _3S.CoDeSys.Core.Online
{
    public enum ApplicationState
    {
    }

    public enum BootProjectTransferMode
    {
        Always,
        Never
    }

    public enum KindOfDownloadCommand
    {
        Reset,
        DownloadOnly
    }

    /// <summary>
    /// The plug-in names each state in two spellings (Initializing/Initialization,
    /// Downloading/Download, Finish/Finished); each pair is one value.
    /// </summary>
    public enum DownloadProgress
    {
        Initializing = 0,
        Initialization = Initializing,
        Downloading = 1,
        Download = Downloading,
        Finish = 2,
        Finished = Finish
    }

    public enum UploadProgress
    {
        Initializing,
        Uploading,
        Finish
    }
}
