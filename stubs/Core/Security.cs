// Stand-in for the host IDE's API: declared from the plug-in's calls.
namespace _3S.CoDeSys.Core.Security
{
    /// <summary>The plug-in takes this service but calls none of its members.</summary>
    public interface ISecurityManager2
    {
    }
}
