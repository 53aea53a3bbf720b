// Stand-in for the host IDE's API: declared from the plug-in's calls.
namespace _3S.CoDeSys.ObjectManagerUtilities
{
    /// <summary>The plug-in creates this service but calls none of its members.</summary>
    public interface IObjectManagerUtilities
    {
    }
}
