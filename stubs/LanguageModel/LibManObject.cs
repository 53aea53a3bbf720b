// Stand-in for the host IDE's API: declared from the plug-in's calls.
namespace _3S.CoDeSys.LibManObject
{
    using System;

    public interface ILibraryLoader12
    {
        /// <summary>Display names of the libraries the application references; the plug-in passes null for the last two arguments.</summary>
        string[] GetReferencedLibraries(int nProjectHandle, Guid applicationGuid, object arg3, object arg4);

        /// <summary>Splits a display name such as "Title, 1.2.3.4 (Company)".</summary>
        bool ParseDisplayName(string stDisplayName, out string stTitle, out string stVersion, out string stCompany);

        void UnloadSystemLibrary(string stDisplayName, int nProjectHandle, Guid applicationGuid);

        /// <summary>Returns the resolved display name, or null.</summary>
        string LoadPlaceholderLibrary(string stPlaceholder, string stDefaultLibrary, int nProjectHandle, Guid applicationGuid, Guid guid, bool bSystemLibrary);
    }

    public interface IManagedLibraryManager
    {
        IManagedLibrary FindLibrary(string stDisplayName, out IManagedLibraryRepository repository);
    }

    public interface IManagedLibrary
    {
        string Title { get; }

        Version Version { get; }

        string Company { get; }
    }

    public interface IManagedLibraryRepository
    {
    }
}
