// Stand-in for the host IDE's API: declared from the plug-in's calls.
namespace _3S.CoDeSys.ApplicationObject
{
    using _3S.CoDeSys.Core.Objects;

    public interface IApplicationObject : IObject
    {
    }

    /// <summary>An application that belongs to a device rather than to another application.</summary>
    public interface IDeviceApplication : IObject
    {
    }
}

namespace _3S.CoDeSys.PlcLogicObject
{
    using _3S.CoDeSys.Core.Objects;

    public interface IPlcLogicObject : IObject
    {
    }
}

namespace _3S.CoDeSys.PLCLogicObject
{
    /// <summary>
    /// The plug-in imports this namespace but uses no type of it; this marker only lets the
    /// import resolve.
    /// </summary>
    internal static class NamespaceMarker
    {
    }
}
