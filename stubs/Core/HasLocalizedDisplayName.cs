// Stand-in for the host IDE's API: declared from the plug-in's calls.
namespace _3S.CoDeSys
{
    /// <summary>An object with a display name in the user's language.</summary>
    public interface IHasLocalizedDisplayName
    {
        string LocalizedDisplayName { get; }
    }
}
