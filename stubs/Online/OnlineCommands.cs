// Stand-in for the host IDE's API: declared from the plug-in's calls.
namespace _3S.CoDeSys.OnlineCommands
{
    using System;
    using System.Collections.Generic;

    public interface ILoginService3
    {
        event EventHandler<LoginServiceEventArgs> CompoundLoginStarted;

        event EventHandler<LoginServiceEventArgs> CompoundLoginAborted;

        event EventHandler<LoginServiceEventArgs> CompoundLoginFinished;
    }

    public class LoginServiceEventArgs : EventArgs
    {
        public LoginServiceEventArgs(IEnumerable<Guid> applicationObjectGuids)
        {
            ApplicationObjectGuids = applicationObjectGuids;
        }

        public IEnumerable<Guid> ApplicationObjectGuids { get; private set; }
    }
}
