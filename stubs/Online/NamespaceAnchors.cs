// Stand-in for the host IDE's API: declared from the plug-in's calls.
// The plug-in imports these two namespaces but names no type in them; a namespace exists only
// through a type it holds, so each holds one internal placeholder that nothing uses.
namespace _3S.CoDeSys.Online
{
    internal static class NamespacePlaceholder
    {
    }
}

namespace _3S.CoDeSys.Core.SourceDownload
{
    internal static class NamespacePlaceholder
    {
    }
}
