// Stand-in for the host IDE's API: declared from the plug-in's calls.
namespace _3S.CoDeSys.Core.Online
{
    using System;

    public interface IOnlineApplication
    {
        event EventHandler<OnlineEventArgs> AfterApplicationLogin;

        bool IsLoggedIn { get; }

        ApplicationState ApplicationState { get; }

        Guid CodeId { get; }

        Guid DataId { get; }
    }
}
