// Stand-in for the host IDE's API: declared from the plug-in's calls.
namespace _3S.CoDeSys.TaskConfigUtilities
{
    using System;

    public interface ITaskConfigUtilities3
    {
        /// <summary>Selects the task configuration of the application for the calls that follow.</summary>
        void Initialize2(int nProjectHandle, Guid applicationGuid);

        /// <summary>Removes the named program from the tasks; the plug-in passes false.</summary>
        void RemovePou(string stPouName, bool bFlag);

        /// <summary>Makes the named task call the named program; nothing changes when it already does.</summary>
        void AddPou(string stTaskName, string stPouName);
    }
}

namespace _3S.CoDeSys.TaskConfig
{
    /// <summary>
    /// The plug-in imports this namespace but uses no type of it; this marker only lets the
    /// import resolve.
    /// </summary>
    internal static class NamespaceMarker
    {
    }
}
