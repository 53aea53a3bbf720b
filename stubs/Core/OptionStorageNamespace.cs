// Stand-in for the host IDE's API: declared from the plug-in's calls.
// The plug-in imports this namespace (CompileInfoHandler.cs) but names no type from it; this
// internal class only makes the namespace exist.
namespace _3S.CoDeSys.Core.OptionStorage
{
    internal static class NamespaceAnchor
    {
    }
}
