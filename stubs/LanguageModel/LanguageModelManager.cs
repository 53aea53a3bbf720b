// Stand-in for the host IDE's API: declared from the plug-in's calls.
namespace _3S.CoDeSys.Core.LanguageModel
{
    using System;
    using System.Collections.Generic;
    using _3S.CoDeSys.Core.Objects;
    using _3S.CoDeSys.Core.TargetSettings;

    public interface ILanguageModelManager30
    {
        event CompileEventHandler BeforeCompile;

        event CompileEventHandler BeforeGenerateCompiledCode;

        event CompileEventHandler AfterCompile;

        event SignatureChangedEventHandler SignatureChanged;

        event SignatureChangedEventHandler SignatureDeleted;

        event SignatureChangedEventHandler SignatureInserted;

        event EventHandler<LibraryContextDeletedEventArgs> LibraryContextDeleted;

        ICompileContext GetCompileContext(Guid applicationGuid);

        IPreCompileContext GetPrecompileContext(Guid applicationGuid);

        /// <summary>The plug-in passes true.</summary>
        void ProcessQueuedLibraryPreCompileContexts(bool bFlag);

        /// <summary>Every access to the named variable; the plug-in passes false as second argument.</summary>
        IAccessInfo[] GetVariableAccess(string stVariableName, bool bFlag);

        IConverterFromIEC GetConverterFromIEC();

        string GetApplicationNameByGuid(Guid applicationGuid);

        Guid GetParentApplicationGuid(Guid applicationGuid);

        bool IsUpToDate(Guid applicationGuid, out bool bOnlineChangePossible);

        void GetDownloadIds(Guid applicationGuid, out Guid codeId, out Guid dataId);

        void GetLastDownloadIds(Guid applicationGuid, out Guid codeId, out Guid dataId);
    }

    public interface ICompileContext
    {
        Guid ApplicationGuid { get; }
    }

    public interface ICompileContext10 : ICompileContext
    {
    }

    public interface ICompileContext12 : ICompileContext10
    {
        /// <summary>Names of the objects changed since the last compile.</summary>
        IList<string> FindChangedObjects();
    }

    public interface ICompileContext17 : ICompileContext12
    {
    }

    public interface IPreCompileContext
    {
        bool IsEmpty();
    }

    public interface IPreCompileContext14 : IPreCompileContext
    {
        ISignature[] AllSignatures { get; }
    }

    public interface ICompilerVersionManager6
    {
        bool CompilerVersionGreaterEq(int nMajor, int nMinor, int nServicePack, int nPatch);
    }

    public interface ILMServiceProvider
    {
        ICompileService CompileService { get; }

        ILMCommandService3 CommandService { get; }
    }

    public interface ICompileService
    {
        bool IsUpToDate(Guid applicationGuid);

        bool IsUpToDate(Guid applicationGuid, out bool bOnlineChangePossible);
    }

    public interface ILMCommandService3
    {
        bool IsAsyncUpdateDownloadInfoInProgress(Guid applicationGuid);

        void WaitForAsyncUpdateDownloadInfoCompleted(Guid applicationGuid);
    }

    public interface ICrossReferenceNode
    {
        string Name { get; }

        string NameText { get; }

        string AccessText { get; }

        string TypeText { get; }

        string ScopeTypeText { get; }

        string AddressText { get; }

        string CommentText { get; }

        string Location { get; }

        bool Visible { get; }

        ISignature Signature { get; }

        IMetaObject MetaObject { get; }

        IAccessInfo AccessInfo { get; }

        IIdentifierInfo IdentifierInfo { get; }
    }

    public interface ICrossReferenceService3
    {
    }

    public interface ISecondLevelPlaceholderResolution
    {
        string ResolvePlaceholder(ITargetSettings tarset, Guid typeGuidFirstLevelResolver, string stPlaceholderName, string stDefaultLibrary, out string stDefaultNamespace);
    }

    public interface ISecondLevelPlaceholderResolution2
    {
        string ResolvePlaceholder(ITargetSettings tarset, Guid typeGuidFirstLevelResolver, string stPlaceholderName, string stDefaultLibrary, out string stDefaultNamespace, out string stResolutionInfo);
    }
}
