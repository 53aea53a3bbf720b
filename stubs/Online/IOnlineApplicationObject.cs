// Stand-in for the host IDE's API: declared from the plug-in's calls.
namespace _3S.CoDeSys.Core.Online
{
    using System;

    public interface IOnlineApplicationObject
    {
        Guid ApplicationGuid { get; }

        Guid ParentApplicationGuid { get; }
    }

    public interface IOnlineApplicationObject5 : IOnlineApplicationObject
    {
        IBootApplicationSettings BootApplicationSettings { get; }
    }

    public interface IBootApplicationSettings
    {
        bool CreateBootApplicationOnDownload { get; }
    }
}
