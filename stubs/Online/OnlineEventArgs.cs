// Stand-in for the host IDE's API: declared from the plug-in's calls.
namespace _3S.CoDeSys.Core.Online
{
    using System;

    public delegate void BeforeApplicationDownloadEventHandler(object sender, OnlineCancelEventArgs e);

    public delegate void AfterOfflineBootApplicationEventHandler(object sender, OnlineEventArgs e);

    public class OnlineEventArgs : EventArgs
    {
        public OnlineEventArgs(Guid guidObject)
        {
            GuidObject = guidObject;
        }

        public Guid GuidObject { get; private set; }
    }

    public class OnlineCancelEventArgs : EventArgs
    {
        public OnlineCancelEventArgs(Guid objectGuid)
        {
            ObjectGuid = objectGuid;
        }

        public Guid ObjectGuid { get; private set; }

        /// <summary>The exception given to Cancel; null while the operation is not cancelled.</summary>
        public Exception CancelException { get; private set; }

        public void Cancel(Exception exception)
        {
            CancelException = exception;
        }
    }

    public class OnlineDownloadEventArgs : OnlineEventArgs
    {
        public OnlineDownloadEventArgs(Guid guidObject, KindOfDownloadCommand kindOf)
            : base(guidObject)
        {
            KindOf = kindOf;
        }

        public KindOfDownloadCommand KindOf { get; private set; }
    }

    public class OnlineDownloadEventArgs2 : OnlineDownloadEventArgs
    {
        public OnlineDownloadEventArgs2(Guid guidObject, KindOfDownloadCommand kindOf, Exception downloadException)
            : base(guidObject, kindOf)
        {
            DownloadException = downloadException;
        }

        public Exception DownloadException { get; private set; }
    }

    public class OnlineDownloadEventArgs4 : OnlineDownloadEventArgs2
    {
        public OnlineDownloadEventArgs4(Guid guidObject, KindOfDownloadCommand kindOf, Exception downloadException, BootProjectTransferMode transferMode)
            : base(guidObject, kindOf, downloadException)
        {
            TransferMode = transferMode;
        }

        public BootProjectTransferMode TransferMode { get; private set; }
    }
}
