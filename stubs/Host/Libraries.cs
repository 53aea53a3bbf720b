// Stand-in for the host IDE's API: declared from the plug-in's calls.
// The libraries each application references, placeholders resolved through the registered resolvers.
namespace HostStandIn
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text.RegularExpressions;
    using _3S.CoDeSys.Core.LanguageModel;
    using _3S.CoDeSys.Core.TargetSettings;
    using _3S.CoDeSys.DeviceObject;
    using _3S.CoDeSys.LibManObject;

    public class LibraryLoader : ILibraryLoader12
    {
        private readonly Dictionary<Guid, List<string>> _libraries = new Dictionary<Guid, List<string>>();

        public string[] GetReferencedLibraries(int nProjectHandle, Guid applicationGuid, object arg3, object arg4)
        {
            return LibrariesOf(applicationGuid).ToArray();
        }

        public bool ParseDisplayName(string stDisplayName, out string stTitle, out string stVersion, out string stCompany)
        {
            Match match = Regex.Match(stDisplayName ?? "", @"^\s*(.+?)\s*,\s*(.+?)\s*\((.+)\)\s*$");
            stTitle = match.Success ? match.Groups[1].Value : null;
            stVersion = match.Success ? match.Groups[2].Value : null;
            stCompany = match.Success ? match.Groups[3].Value : null;
            return match.Success;
        }

        public void UnloadSystemLibrary(string stDisplayName, int nProjectHandle, Guid applicationGuid)
        {
            LibrariesOf(applicationGuid).Remove(stDisplayName);
        }

        /// <summary>References the library the first answering resolver names, else the default library.</summary>
        public string LoadPlaceholderLibrary(string stPlaceholder, string stDefaultLibrary, int nProjectHandle, Guid applicationGuid, Guid guid, bool bSystemLibrary)
        {
            ITargetSettings targetSettings = TargetSettingsOf(nProjectHandle, applicationGuid);
            string stLibrary = Host.GetAll<ISecondLevelPlaceholderResolution>()
                .Select(r => r.ResolvePlaceholder(targetSettings, Guid.Empty, stPlaceholder, stDefaultLibrary, out string _))
                .FirstOrDefault(s => s != null) ?? stDefaultLibrary;
            // Only the name is recorded for the application; unlike the host's loader, no library
            // content is loaded into the project.
            List<string> libraries = LibrariesOf(applicationGuid);
            if (!libraries.Contains(stLibrary))
            {
                libraries.Add(stLibrary);
            }
            return stLibrary;
        }

        private static ITargetSettings TargetSettingsOf(int nProjectHandle, Guid objectGuid)
        {
            for (var stub = LanguageModelManager.ObjectMgr.GetMetaObjectStub(nProjectHandle, objectGuid); stub != null; stub = LanguageModelManager.ObjectMgr.GetMetaObjectStub(nProjectHandle, stub.ParentObjectGuid))
            {
                if (LanguageModelManager.ObjectMgr.GetObjectToRead(nProjectHandle, stub.ObjectGuid).Object is IDeviceObject device)
                {
                    return Host.Get<ITargetSettingsManager>().Settings.GetTargetSettingsById(device.DeviceIdentification);
                }
            }
            return null;
        }

        private List<string> LibrariesOf(Guid applicationGuid)
        {
            if (!_libraries.TryGetValue(applicationGuid, out List<string> libraries))
            {
                _libraries[applicationGuid] = libraries = new List<string>();
            }
            return libraries;
        }
    }

    /// <summary>The library repository: it holds every library with a concrete version.</summary>
    public class ManagedLibraryManager : IManagedLibraryManager
    {
        /// <summary>
        /// Any display name that parses with a valid version is found, and the repository stays
        /// null, unlike the host's manager, which finds only libraries installed in a repository.
        /// </summary>
        public IManagedLibrary FindLibrary(string stDisplayName, out IManagedLibraryRepository repository)
        {
            repository = null;
            bool bParsed = Host.Get<ILibraryLoader12>().ParseDisplayName(stDisplayName, out string stTitle, out string stVersion, out string stCompany);
            return bParsed && Version.TryParse(stVersion, out Version version) ? new ManagedLibrary { Title = stTitle, Version = version, Company = stCompany } : null;
        }

        private class ManagedLibrary : IManagedLibrary
        {
            public string Title { get; set; }

            public Version Version { get; set; }

            public string Company { get; set; }
        }
    }
}
