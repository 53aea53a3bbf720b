// Stand-in for the host IDE's API: declared from the plug-in's calls.
namespace _3S.CoDeSys.Core.Online
{
    using System;

    public interface IOnlineManager15
    {
        event EventHandler<OnlineCancelEventArgs> BeforeApplicationLogin;

        event BeforeApplicationDownloadEventHandler BeforeApplicationDownload;

        event EventHandler<OnlineEventArgs> AfterApplicationDownload;

        event EventHandler<OnlineEventArgs> AfterApplicationDownload2;

        event AfterOfflineBootApplicationEventHandler AfterOfflineBootApplication;

        IOnlineApplication GetApplication(Guid applicationGuid);

        IOnlineDevice3 GetOnlineDevice(Guid deviceGuid);
    }
}
