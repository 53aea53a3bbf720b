// Stand-in for the host IDE's API: declared from the plug-in's calls.
namespace _3S.CoDeSys.Core.Online
{
    /// <summary>Instances are collected by the plug-in; it calls no member on them.</summary>
    public interface IOfflineBootApplicationFilesProvider
    {
    }
}
