// Stand-in for the host IDE's API: declared from the plug-in's calls.
namespace _3S.CoDeSys.Core.Online
{
    using System;

    public class OnlineManagerException : Exception
    {
        public OnlineManagerException(string message)
            : base(message)
        {
        }
    }

    public class OperationCanceledByUserNotificationFromPlc : Exception
    {
        public OperationCanceledByUserNotificationFromPlc(string message)
            : base(message)
        {
        }
    }
}
