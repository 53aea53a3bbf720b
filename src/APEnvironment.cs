/*
 * Gives the rest of the plugin one static place to reach CODESYS services and object factories.
 * Every member reads s_bag.Value, so the first access to any of them builds a single
 * DependencyBag, whose constructor asks the component model to fill its provider properties from
 * their injection attributes. Properties return the Value of a provider, mostly a shared one,
 * while the Create methods call a provider's Create and hand back whatever it produces. Nothing
 * has to be called first: the bag is built on demand and then reused for every later access.
 */
namespace VeldaTra
{
    using System;
    using System.Collections.Generic;
    using _3S.CoDeSys.Core;
    using _3S.CoDeSys.Core.Commands;
    using _3S.CoDeSys.Core.ComponentModel;
    using _3S.CoDeSys.Core.LanguageModel;
    using _3S.CoDeSys.Core.Messages;
    using _3S.CoDeSys.Core.Objects;
    using _3S.CoDeSys.Core.Online;
    using _3S.CoDeSys.Core.Options;
    using _3S.CoDeSys.Core.Security;
    using _3S.CoDeSys.Core.TargetSettings;
    using _3S.CoDeSys.Core.Views;
    using _3S.CoDeSys.DeviceObject;
    using _3S.CoDeSys.GVLObject;
    using _3S.CoDeSys.LanguageModelUtilities;
    using _3S.CoDeSys.LibManObject;
    using _3S.CoDeSys.ObjectManagerUtilities;
    using _3S.CoDeSys.OnlineCommands;
    using _3S.CoDeSys.POUObject;
    using _3S.CoDeSys.STObject;
    using _3S.CoDeSys.TaskConfigUtilities;

    /// <summary>
    /// Each member is a one-line pass-through, so adding a service means adding a matching
    /// attributed property on DependencyBag and a getter or Create method here that reads it.
    /// </summary>
    internal static class APEnvironment
    {
        public static IDeviceRepository7 DeviceRepository
        {
            get { return s_bag.Value.DeviceRepositoryProvider.Value; }
        }

        public static IWinFormWrapper FrameForm
        {
            // This one goes through a proxy injected by InjectFrameForm and reads its FrameForm on
            // each call, where the other properties read a provider's Value.
            get { return s_bag.Value.FrameFormProxy.FrameForm; }
        }

        public static IMessageServiceWithKeys MessageService
        {
            get { return s_bag.Value.MessageServiceProvider.Value; }
        }

        public static IMessageStorage MessageStorage
        {
            get { return s_bag.Value.MessageStorageProvider.Value; }
        }

        public static IDeviceManager DeviceMgr
        {
            get { return s_bag.Value.DeviceMgrProvider.Value; }
        }

        public static ICrossReferenceService3 CrossReferenceService
        {
            get { return s_bag.Value.CrossReferenceServiceProvider.Value; }
        }

        public static IOnlineManager15 OnlineMgr
        {
            get { return s_bag.Value.OnlineMgrProvider.Value; }
        }

        public static IObjectManager8 ObjectMgr
        {
            get { return s_bag.Value.ObjectMgrProvider.Value; }
        }

        /// <summary>
        /// ReplaceDeviceCmdProvider is the only single-instance provider marked Optional in
        /// DependencyBag, which matches the Try in this name; the result is returned unchecked, so
        /// checking it falls to the caller.
        /// </summary>
        public static IStandardCommand TryCreateReplaceDeviceCmd()
        {
            return s_bag.Value.ReplaceDeviceCmdProvider.Create();
        }

        public static IEngine8 Engine
        {
            get { return s_bag.Value.EngineProvider.Value; }
        }

        public static ILanguageModelManager30 LanguageModelMgr
        {
            get { return s_bag.Value.LanguageModelMgrProvider.Value; }
        }

        public static ICompilerVersionManager6 CompilerVersionMgr
        {
            get { return s_bag.Value.CompilerVersionMgrProvider.Value; }
        }

        public static IEnumerable<IHiddenObjectAdorner> HiddenObjectAdorners
        {
            // Reads a shared multiple-instances provider marked Optional and returns its whole
            // sequence of adorners.
            get { return s_bag.Value.HiddenObjectAdornersProvider.Value; }
        }

        public static ILMServiceProvider LMServiceProvider
        {
            get { return s_bag.Value.LMServiceProviderProvider.Value; }
        }

        public static IManagedLibraryManager ManagedLibraryMgr
        {
            get { return s_bag.Value.ManagedLibraryMgrProvider.Value; }
        }

        public static ILibraryLoader12 LibraryLoader
        {
            get { return s_bag.Value.LibraryLoaderProvider.Value; }
        }

        public static ILanguageModelUtilities LanguageModelUtilities
        {
            get { return s_bag.Value.LanguageModelUtilitiesProvider.Value; }
        }

        public static IEnumerable<IOfflineBootApplicationFilesProvider> CreateOfflineBootApplicationFilesProviders()
        {
            // Calls Create on a multiple-instances provider declared without Shared, where
            // HiddenObjectAdorners reads Value on a shared one.
            return s_bag.Value.OfflineBootApplicationFilesProvidersProvider.Create();
        }

        public static ISecurityManager2 SecurityMgr
        {
            get { return s_bag.Value.SecurityMgrProvider.Value; }
        }

        public static IGVLObject CreateGVLObject()
        {
            // The GVL, POU, ST implementation, build property, login wrapper and object manager
            // utilities providers are declared without Shared and are reached only through Create,
            // never through Value.
            return s_bag.Value.GVLObjectProvider.Create();
        }

        public static IPOUObject CreatePOUObject()
        {
            return s_bag.Value.PouObjectProvider.Create();
        }

        public static ISTImplementationObject CreateSTImplementationObject()
        {
            return s_bag.Value.STImplementationObjectProvider.Create();
        }

        public static IBuildProperty CreateBuildProperty()
        {
            return s_bag.Value.BuildPropertyProvider.Create();
        }

        public static IOptionStorage OptionStorage
        {
            get { return s_bag.Value.OptionStorageProvider.Value; }
        }

        public static ILoginService3 CreateLoginServiceWrapper()
        {
            return s_bag.Value.LoginServiceWrapperProvider.Create();
        }

        public static ITargetSettingsManager TargetSettingsMgr
        {
            get { return s_bag.Value.TargetSettingsMgrProvider.Value; }
        }

        public static ITargetSettingsProvider TargetSettingsProvider
        {
            get { return s_bag.Value.TargetSettingsProviderProvider.Value; }
        }

        public static ITaskConfigUtilities3 TaskConfigUtilities
        {
            get { return s_bag.Value.TaskConfigUtilitiesProvider.Value; }
        }

        public static IObjectManagerUtilities CreateObjectMgrUtilities()
        {
            return s_bag.Value.ObjectMgrUtilitiesProvider.Create();
        }

        /// <summary>
        /// A Lazy built from a factory with no thread-safety argument uses ExecutionAndPublication,
        /// so concurrent first readers share one DependencyBag; if its constructor throws, the
        /// exception is cached and rethrown on every later access to any member of this class.
        /// </summary>
        private static Lazy<DependencyBag> s_bag = new Lazy<DependencyBag>(() => new DependencyBag());
    }

    /// <summary>
    /// Holds one provider per service in public properties with private setters, which the
    /// InjectDependencies call in the constructor assigns, reading the attributes from the runtime
    /// type passed as GetType().
    /// </summary>
    internal class DependencyBag : IDependencyInjectable
    {
        public DependencyBag()
        {
            // Injection runs inside the constructor, so it happens once, on the first read of
            // s_bag.Value.
            ComponentModel.Singleton.InjectDependencies(this, GetType());
        }

        /// <summary>
        /// The IDependencyInjectable callback has nothing to do here: the bag keeps no state
        /// besides the injected providers, and those are only read later through APEnvironment.
        /// </summary>
        public void InjectionComplete()
        {
        }

        /// <summary>
        /// Providers marked Shared expose a Value that APEnvironment reads on each access; the same
        /// attribute pattern repeats for most services below.
        /// </summary>
        [InjectSingleInstance(Shared = true)]
        public ISharedSingleInstanceProvider<IDeviceManager> DeviceMgrProvider { get; private set; }

        [InjectSingleInstance(Shared = true)]
        public ISharedSingleInstanceProvider<IObjectManager8> ObjectMgrProvider { get; private set; }

        [InjectSingleInstance(Shared = true)]
        public ISharedSingleInstanceProvider<IOnlineManager15> OnlineMgrProvider { get; private set; }

        [InjectSingleInstance(Optional = true)]
        public ISingleInstanceProvider<IStandardCommand> ReplaceDeviceCmdProvider { get; private set; }

        [InjectSingleInstance(Shared = true)]
        public ISharedSingleInstanceProvider<IEngine8> EngineProvider { get; private set; }

        [InjectSingleInstance(Shared = true)]
        public ISharedSingleInstanceProvider<ILanguageModelManager30> LanguageModelMgrProvider { get; private set; }

        [InjectSingleInstance(Shared = true)]
        public ISharedSingleInstanceProvider<ICompilerVersionManager6> CompilerVersionMgrProvider { get; private set; }

        [InjectSingleInstance(Shared = true)]
        public ISharedSingleInstanceProvider<IMessageServiceWithKeys> MessageServiceProvider { get; private set; }

        [InjectSingleInstance(Shared = true)]
        public ISharedSingleInstanceProvider<IMessageStorage> MessageStorageProvider { get; private set; }

        [InjectMultipleInstances(Shared = true, Optional = true)]
        public ISharedMultipleInstancesProvider<IHiddenObjectAdorner> HiddenObjectAdornersProvider { get; private set; }

        /// <summary>
        /// InjectFrameForm supplies a proxy rather than a provider; APEnvironment.FrameForm reads
        /// the form through it.
        /// </summary>
        [InjectFrameForm()]
        public IWinFormWrapperProxy FrameFormProxy { get; private set; }

        [InjectSingleInstance(Shared = true)]
        public ISharedSingleInstanceProvider<ILMServiceProvider> LMServiceProviderProvider { get; private set; }

        [InjectSingleInstance(Shared = true)]
        public ISharedSingleInstanceProvider<IManagedLibraryManager> ManagedLibraryMgrProvider { get; private set; }

        [InjectSingleInstance(Shared = true)]
        public ISharedSingleInstanceProvider<ILibraryLoader12> LibraryLoaderProvider { get; private set; }

        [InjectSingleInstance(Shared = true)]
        public ISharedSingleInstanceProvider<ILanguageModelUtilities> LanguageModelUtilitiesProvider { get; private set; }

        [InjectSingleInstance(Shared = true)]
        public ISharedSingleInstanceProvider<IDeviceRepository7> DeviceRepositoryProvider { get; private set; }


        /// <summary>
        /// Neither Shared nor single-instance, and Optional, so APEnvironment reaches it only
        /// through Create.
        /// </summary>
        [InjectMultipleInstances(Optional = true)]
        public IMultipleInstancesProvider<IOfflineBootApplicationFilesProvider> OfflineBootApplicationFilesProvidersProvider { get; private set; }

        [InjectSingleInstance(Shared = true)]
        public ISharedSingleInstanceProvider<ISecurityManager2> SecurityMgrProvider { get; private set; }

        /// <summary>
        /// Without Shared, this provider and the others like it are used only through Create in
        /// APEnvironment.
        /// </summary>
        [InjectSingleInstance]
        public ISingleInstanceProvider<IGVLObject> GVLObjectProvider { get; private set; }

        [InjectSingleInstance]
        public ISingleInstanceProvider<ISTImplementationObject> STImplementationObjectProvider { get; private set; }

        [InjectSingleInstance]
        public ISingleInstanceProvider<IPOUObject> PouObjectProvider { get; private set; }

        [InjectSingleInstance]
        public ISingleInstanceProvider<IBuildProperty> BuildPropertyProvider { get; private set; }

        [InjectSingleInstance(Shared = true)]
        public ISharedSingleInstanceProvider<IOptionStorage> OptionStorageProvider { get; private set; }

        [InjectSingleInstance(Shared = true)]
        public ISharedSingleInstanceProvider<ICrossReferenceService3> CrossReferenceServiceProvider { get; private set; }

        [InjectSingleInstance]
        public ISingleInstanceProvider<ILoginService3> LoginServiceWrapperProvider { get; private set; }

        [InjectSingleInstance(Shared = true)]
        public ISharedSingleInstanceProvider<ITargetSettingsManager> TargetSettingsMgrProvider { get; private set; }

        [InjectSingleInstance(Shared = true)]
        public ISharedSingleInstanceProvider<ITargetSettingsProvider> TargetSettingsProviderProvider { get; private set; }

        [InjectSingleInstance(Shared = true)]
        public ISharedSingleInstanceProvider<ITaskConfigUtilities3> TaskConfigUtilitiesProvider { get; private set; }

        [InjectSingleInstance]
        public ISingleInstanceProvider<IObjectManagerUtilities> ObjectMgrUtilitiesProvider { get; private set; }
    };
}
