// Stand-in for the host IDE's API: declared from the plug-in's calls.
namespace _3S.CoDeSys.Core.Online
{
    using System;

    public struct OnlineState
    {
        public Guid OnlineApplication { get; set; }

        public string InstancePath { get; set; }
    }
}
