// Stand-in for the host IDE's API: declared from the plug-in's calls.
namespace _3S.CoDeSys.LanguageModel
{
    using System;

    [Flags]
    public enum AccessType
    {
        Read = 0,
        Write = 1
    }
}

namespace _3S.CoDeSys.LanguageModelUtilities
{
    public interface ILanguageModelUtilities
    {
    }
}

namespace _3S.CoDeSys.CompilerMessage
{
    /// <summary>
    /// The plug-in imports this namespace but uses no type of it; this marker only lets the
    /// import resolve.
    /// </summary>
    internal static class NamespaceMarker
    {
    }
}
