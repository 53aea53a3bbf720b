/*
 * Switches an application's references to five libraries over to placeholders. For each one it
 * looks for a referenced library with the same title and company. If one exists, it asks the user:
 * on Yes it unloads that library before loading the placeholder, and on No it keeps it. When none
 * is referenced, the placeholder is loaded without a prompt. Every exception is swallowed, so a
 * call never interrupts its caller.
 */
namespace VeldaTra.GDS_Object.LanguageModel
{
    using _3S.CoDeSys.Core;
    using _3S.CoDeSys.LibManObject;
    using _3S.CoDeSys.Utilities;
    using System;

    /// <summary>
    /// Re-references the system libraries and CmpVeldaTra through placeholders for one application.
    /// </summary>
    internal static class LibraryRefHelper
    {
        private const string CMPERRORS_DEFAULT_LIB_NAME = "CmpErrors, 3.3.1.40 (System)";
        private const string CMPERRORS_PLACEHOLDER_LIB_NAME = "CmpErrors";
        private const string ITYPES_DEFAULT_LIB_NAME = "SysTypes, 3.1.2.0 (System)";
        private const string ITYPES_PLACEHOLDER_LIB_NAME = "SysTypes";
        private const string CPUHANDLING_DEFAULT_LIB_NAME = "SysCpuHandling, 3.5.8.0 (System)";
        private const string CPUHANDLING_PLACEHOLDER_LIB_NAME = "SysCpuHandling";
        private const string SYSMEM_DEFAULT_LIB_NAME = "SysMem, 3.5.5.0 (System)";
        private const string SYSMEM_PLACEHOLDER_LIB_NAME = "SysMem";
        private const string CMPVELDATRA_DEFAULT_LIB_NAME = "CmpVeldaTra, * (CODESYS GmbH)";
        private const string CMPVELDATRA_LIB_NAME = "CmpVeldaTra";

        internal static void TryToRefreshLibraries(int nProjectHandle, Guid guidApp)
        {
            // Each call reads the referenced list anew, so changes made by earlier calls in this
            // sequence are seen by later ones.
            TryToRefreshLibrary(nProjectHandle, guidApp, CMPERRORS_DEFAULT_LIB_NAME, CMPERRORS_PLACEHOLDER_LIB_NAME, true);
            TryToRefreshLibrary(nProjectHandle, guidApp, ITYPES_DEFAULT_LIB_NAME, ITYPES_PLACEHOLDER_LIB_NAME, true);
            TryToRefreshLibrary(nProjectHandle, guidApp, CPUHANDLING_DEFAULT_LIB_NAME, CPUHANDLING_PLACEHOLDER_LIB_NAME, true);
            TryToRefreshLibrary(nProjectHandle, guidApp, SYSMEM_DEFAULT_LIB_NAME, SYSMEM_PLACEHOLDER_LIB_NAME, true);

            // CmpVeldaTra is loaded as a non-system library, unlike the four before it.
            TryToRefreshLibrary(nProjectHandle, guidApp, CMPVELDATRA_DEFAULT_LIB_NAME, CMPVELDATRA_LIB_NAME, false);
        }

        /// <summary>
        /// Returns the kept name on No, the resolved name after a placeholder load, or null when
        /// the load gave no name or anything threw.
        /// </summary>
        private static string TryToRefreshLibrary(int nProjectHandle, Guid guidApp, string stLibraryName, string stLibPlaceholder, bool systemLib)
        {
            try
            {
                IManagedLibraryRepository repository;
                string[] stsCurrentLibs = APEnvironment.LibraryLoader.GetReferencedLibraries(nProjectHandle, guidApp, null, null);
                bool bExactMatch;
                string stCurrentlyResolved = FindCorrelatingLibIf(stLibraryName, stsCurrentLibs, out bExactMatch);
                // bExactMatch is only set true together with a non-null result, so this branch
                // runs whenever a library with the same title and company is referenced, whatever
                // its version.
                if (bExactMatch || stCurrentlyResolved != null)
                {
                    string stTitle, stVersion, stCompany;
                    IManagedLibrary managedLibrary;
                    if (stCurrentlyResolved != null)
                    {
                        managedLibrary = APEnvironment.ManagedLibraryMgr.FindLibrary(stCurrentlyResolved, out repository);
                    }
                    else
                    {
                        managedLibrary = APEnvironment.ManagedLibraryMgr.FindLibrary(stLibraryName, out repository);
                    }

                    // Prefers title, version and company from the library repository; if no
                    // managed library is found, they are parsed from the display name instead.
                    if (managedLibrary != null)
                    {
                        stTitle = managedLibrary.Title;
                        stVersion = managedLibrary.Version.ToString();
                        stCompany = managedLibrary.Company;
                    }
                    else
                    {
                        APEnvironment.LibraryLoader.ParseDisplayName(stCurrentlyResolved ?? stLibraryName, out stTitle, out stVersion, out stCompany);
                    }

                    // prompt user
                    var applicationName = APEnvironment.ObjectMgr.GetFullName(nProjectHandle, guidApp);
                    string stPrompt = string.Format(Properties.Resources.Prompt_UpdateLibrary, stTitle, stVersion, applicationName);
                    // On No nothing is unloaded or loaded, and the existing reference stays as it
                    // is.
                    if (APEnvironment.MessageService.Prompt(stPrompt, PromptChoice.YesNo, PromptResult.Yes, "DataSharing.Object.UpdateLibrary", stVersion) == PromptResult.No)
                    {
                        return stCurrentlyResolved ?? stLibraryName;
                    }
                    else // yes, update library
                    {
                        if (stCurrentlyResolved != null)
                        {
                            // The matching reference is unloaded before the placeholder for the
                            // same library is loaded below.
                            APEnvironment.LibraryLoader.UnloadSystemLibrary(stCurrentlyResolved, nProjectHandle, guidApp);
                        }
                        else
                        {
                            APEnvironment.LibraryLoader.UnloadSystemLibrary(stLibraryName, nProjectHandle, guidApp);
                        }
                    }
                }

                #region - Load corresponding placeholder library
                // stLibraryName is passed as the default library for the placeholder, and
                // systemLib comes straight from the caller.
                string stLibraryNameResolved = APEnvironment.LibraryLoader.LoadPlaceholderLibrary(stLibPlaceholder, stLibraryName, nProjectHandle, guidApp, Guid.Empty, systemLib);
                if (stLibraryNameResolved != null)
                {
                    string stTitle, stVersion, stCompany;
                    APEnvironment.LibraryLoader.ParseDisplayName(stLibraryNameResolved, out stTitle, out stVersion, out stCompany);
                    return stLibraryNameResolved;
                }
                #endregion
            }
            catch
            {
                //eat all exceptions. 
                //This function only tries to refresh the libraries.
                //It MUST NOT cause problems so all exceptions are ignored.
            }
            // no library refresh required!
            return null;
        }

        private static string FindCorrelatingLibIf(string stLibtoLoad, string[] stsCurrentLibs, out bool bExactMatch)
        {
            bExactMatch = false;
            string stTitle, stVersion, stCompany;
            if (!APEnvironment.LibraryLoader.ParseDisplayName(stLibtoLoad, out stTitle, out stVersion, out stCompany))
            {
                return null;
            }

            foreach (string currentLib in stsCurrentLibs)
            {
                string stLoadedLibTitle, stLoadedLibVersion, stLoadedLibCompany;
                if (APEnvironment.LibraryLoader.ParseDisplayName(currentLib, out stLoadedLibTitle, out stLoadedLibVersion, out stLoadedLibCompany))
                {
                    if (stLoadedLibCompany == stCompany &&
                        stLoadedLibTitle == stTitle)
                    {
                        // same vendor and title -> same library
                        bExactMatch = (stLoadedLibVersion == stVersion);
                        return currentLib;
                    }
                }
            }
            return null;
        }
    }
}
