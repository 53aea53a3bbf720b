// Stand-in for the host IDE's API: declared from the plug-in's calls.
// The compile and command services, the compiler version and the services the plug-in only asks for.
namespace HostStandIn
{
    using System;
    using _3S.CoDeSys.Core.LanguageModel;
    using _3S.CoDeSys.LanguageModelUtilities;

    public class LMServiceProvider : ILMServiceProvider, ICompileService, ILMCommandService3
    {
        public ICompileService CompileService
        {
            get { return this; }
        }

        public ILMCommandService3 CommandService
        {
            get { return this; }
        }

        public bool IsUpToDate(Guid applicationGuid)
        {
            return IsUpToDate(applicationGuid, out bool _);
        }

        public bool IsUpToDate(Guid applicationGuid, out bool bOnlineChangePossible)
        {
            return Host.Get<ILanguageModelManager30>().IsUpToDate(applicationGuid, out bOnlineChangePossible);
        }

        /// <summary>The stand-in updates the download info within the compile, so nothing is ever pending.</summary>
        public bool IsAsyncUpdateDownloadInfoInProgress(Guid applicationGuid)
        {
            return false;
        }

        public void WaitForAsyncUpdateDownloadInfoCompleted(Guid applicationGuid)
        {
        }
    }

    public class CompilerVersionManager : ICompilerVersionManager6
    {
        public static readonly Version Version = new Version(3, 5, 16, 0);

        public bool CompilerVersionGreaterEq(int nMajor, int nMinor, int nServicePack, int nPatch)
        {
            return Version >= new Version(nMajor, nMinor, nServicePack, nPatch);
        }
    }

    public class LanguageModelUtilities : ILanguageModelUtilities
    {
    }

    public class CrossReferenceService : ICrossReferenceService3
    {
    }
}
