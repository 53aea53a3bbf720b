// Stand-in for the host IDE's API: declared from the plug-in's calls.
// The language model: signatures and accesses read from the project's texts, compile events, up-to-date state, download ids.
namespace HostStandIn
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Text;
    using _3S.CoDeSys.ApplicationObject;
    using _3S.CoDeSys.Core;
    using _3S.CoDeSys.Core.LanguageModel;
    using _3S.CoDeSys.Core.Objects;
    using _3S.CoDeSys.Core.Online;
    using _3S.CoDeSys.GVLObject;
    using _3S.CoDeSys.POUObject;

    public class LanguageModelManager : ILanguageModelManager30
    {
        private readonly Dictionary<Guid, AppState> _apps = new Dictionary<Guid, AppState>();
        private readonly Dictionary<Guid, Tuple<Guid, string>> _objects = new Dictionary<Guid, Tuple<Guid, string>>();
        private readonly Dictionary<Guid, Signature> _signatures = new Dictionary<Guid, Signature>();

        public LanguageModelManager()
        {
            Host.ObjectChanged += OnObjectChanged;
        }

        public event CompileEventHandler BeforeCompile;

        public event CompileEventHandler BeforeGenerateCompiledCode;

        public event CompileEventHandler AfterCompile;

        public event SignatureChangedEventHandler SignatureChanged;

        public event SignatureChangedEventHandler SignatureDeleted;

        public event SignatureChangedEventHandler SignatureInserted;

        public event EventHandler<LibraryContextDeletedEventArgs> LibraryContextDeleted
        {
            add { }
            remove { }
        }

        internal static IObjectManager8 ObjectMgr
        {
            get { return Host.Get<IObjectManager8>(); }
        }

        internal static IProject Project
        {
            get { return Host.Get<IEngine8>().Projects.PrimaryProject; }
        }

        /// <summary>Compiles the application: the Build messages cleared, the three compile events, new download ids when it changed, the compile info file.</summary>
        public void Compile(Guid applicationGuid)
        {
            // The stub only clears the Build category and never adds a message, so every compile
            // here succeeds, unlike the host compiler, which reports the errors it finds in the
            // code.
            Host.Get<MessageStorage>().ClearMessages(new BuildMessageCategory());
            var e = new CompileEventArgs(applicationGuid);
            BeforeCompile?.Invoke(this, e);
            // Only the declaration texts are read, with Parser's regular expressions;
            // implementations are not checked and no code is generated, unlike the host compiler.
            ISignature[] signatures = ParseAll(Project.Handle, applicationGuid).ToArray();
            BeforeGenerateCompiledCode?.Invoke(this, e);
            AppState state = StateOf(applicationGuid);
            if (!state.Compiled || state.Changed.Count > 0)
            {
                state.LastCodeId = state.CodeId;
                state.LastDataId = state.DataId;
                state.CodeId = Guid.NewGuid();
                state.DataId = Guid.NewGuid();
            }
            state.Compiled = true;
            state.Changed.Clear();
            state.Signatures = signatures;
            foreach (ISVNode node in Below(Project.Handle, applicationGuid).Where(n => IsCompiled(n.ObjectType)))
            {
                _objects[node.ObjectGuid] = Tuple.Create(applicationGuid, node.GetMetaObjectStub().Name);
            }
            var text = new StringBuilder($"CodeId {state.CodeId}\r\nDataId {state.DataId}\r\n");
            foreach (ISignature signature in signatures)
            {
                text.AppendLine(signature.OrgName);
                foreach (IVariable variable in signature.All)
                {
                    text.AppendLine($"\t{variable.OrgName} : {variable.Type}");
                }
            }
            string stProject = Project.Path;
            File.WriteAllText(Path.Combine(Path.GetDirectoryName(stProject),
                $"{Path.GetFileNameWithoutExtension(stProject)}.{GetApplicationNameByGuid(applicationGuid)}.{applicationGuid}.compileinfo"), text.ToString());
            AfterCompile?.Invoke(this, e);
        }

        public ICompileContext GetCompileContext(Guid applicationGuid)
        {
            return IsApplication(applicationGuid) && StateOf(applicationGuid).Compiled ? new CompileContext(this, applicationGuid, StateOf(applicationGuid).Signatures) : null;
        }

        public IPreCompileContext GetPrecompileContext(Guid applicationGuid)
        {
            return IsApplication(applicationGuid) ? new CompileContext(this, applicationGuid, ParseAll(Project.Handle, applicationGuid).ToArray()) : null;
        }

        public void ProcessQueuedLibraryPreCompileContexts(bool bFlag)
        {
        }

        /// <summary>Uses of the variable in every ST implementation of the primary project; `name :=` is a write.</summary>
        public IAccessInfo[] GetVariableAccess(string stVariableName, bool bFlag)
        {
            int nHandle = Project.Handle;
            var accesses = new List<IAccessInfo>();
            // bFlag is ignored, and the name is matched as a whole word in ST implementation text
            // only. So a variable of the same name in another POU counts too, unlike the host's
            // language model, which resolves each name to its declaration.
            foreach (ISVNode node in Below(nHandle, Guid.Empty).Where(n => typeof(IPOUObject).IsAssignableFrom(n.ObjectType)))
            {
                IMetaObject metaObject = ObjectMgr.GetObjectToRead(nHandle, node.ObjectGuid);
                accesses.AddRange(Parser.FindAccesses(metaObject, stVariableName, ApplicationOf(nHandle, node.ObjectGuid)));
            }
            return accesses.ToArray();
        }

        public IConverterFromIEC GetConverterFromIEC()
        {
            return new IecConverter();
        }

        public string GetApplicationNameByGuid(Guid applicationGuid)
        {
            return ObjectMgr.GetMetaObjectStub(Project.Handle, applicationGuid)?.Name;
        }

        public Guid GetParentApplicationGuid(Guid applicationGuid)
        {
            return (ObjectMgr.GetObjectToRead(Project.Handle, applicationGuid)?.Object as IOnlineApplicationObject)?.ParentApplicationGuid ?? Guid.Empty;
        }

        public bool IsUpToDate(Guid applicationGuid, out bool bOnlineChangePossible)
        {
            AppState state = StateOf(applicationGuid);
            bOnlineChangePossible = state.Compiled;
            return state.Compiled && state.Changed.Count == 0;
        }

        /// <summary>The ids of the code and data of the last compile, the code a download sends.</summary>
        public void GetDownloadIds(Guid applicationGuid, out Guid codeId, out Guid dataId)
        {
            codeId = StateOf(applicationGuid).CodeId;
            dataId = StateOf(applicationGuid).DataId;
        }

        /// <summary>The ids of the compile before the last one that changed the code.</summary>
        public void GetLastDownloadIds(Guid applicationGuid, out Guid codeId, out Guid dataId)
        {
            codeId = StateOf(applicationGuid).LastCodeId;
            dataId = StateOf(applicationGuid).LastDataId;
        }

        internal IList<string> FindChangedObjects(Guid applicationGuid)
        {
            return StateOf(applicationGuid).Changed.ToList();
        }

        /// <summary>The objects below the given one (the whole project for Guid.Empty), not entering nested applications.</summary>
        internal static IEnumerable<ISVNode> Below(int nHandle, Guid objectGuid)
        {
            ISVNode node = Find(ObjectMgr.GetStructuredView(nHandle, objectGuid), objectGuid);
            return node == null ? Enumerable.Empty<ISVNode>() : Flatten(node.Children, objectGuid == Guid.Empty);
        }

        /// <summary>The application the object belongs to, or Guid.Empty.</summary>
        internal static Guid ApplicationOf(int nHandle, Guid objectGuid)
        {
            for (IMetaObjectStub stub = ObjectMgr.GetMetaObjectStub(nHandle, objectGuid); stub != null; stub = ObjectMgr.GetMetaObjectStub(nHandle, stub.ParentObjectGuid))
            {
                if (typeof(IApplicationObject).IsAssignableFrom(stub.ObjectType))
                {
                    return stub.ObjectGuid;
                }
            }
            return Guid.Empty;
        }

        private static ISVNode Find(ISVNode node, Guid objectGuid)
        {
            return node.ObjectGuid == objectGuid ? node : node.Children.Select(child => Find(child, objectGuid)).FirstOrDefault(found => found != null);
        }

        private static IEnumerable<ISVNode> Flatten(IEnumerable<ISVNode> nodes, bool bAll)
        {
            return nodes.SelectMany(n => new[] { n }.Concat(bAll || !typeof(IApplicationObject).IsAssignableFrom(n.ObjectType) ? Flatten(n.Children, bAll) : new ISVNode[0]));
        }

        private static bool IsCompiled(Type type)
        {
            return typeof(IPOUObject).IsAssignableFrom(type) || typeof(IGVLObject).IsAssignableFrom(type) || type == typeof(TaskObject) || type == typeof(TaskConfigObject);
        }

        private static bool IsApplication(Guid objectGuid)
        {
            return typeof(IApplicationObject).IsAssignableFrom(ObjectMgr.GetMetaObjectStub(Project.Handle, objectGuid)?.ObjectType);
        }

        private static IEnumerable<ISignature> ParseAll(int nHandle, Guid applicationGuid)
        {
            return Below(nHandle, applicationGuid).Select(n => Parser.ParseSignature(ObjectMgr.GetObjectToRead(nHandle, n.ObjectGuid))).Where(s => s != null);
        }

        private AppState StateOf(Guid applicationGuid)
        {
            if (!_apps.TryGetValue(applicationGuid, out AppState state))
            {
                _apps[applicationGuid] = state = new AppState();
            }
            return state;
        }

        private void OnObjectChanged(int nHandle, Guid objectGuid)
        {
            Signature signature = null;
            bool bExists = ObjectMgr.ExistsObject(nHandle, objectGuid);
            if (bExists)
            {
                IMetaObject metaObject = ObjectMgr.GetObjectToRead(nHandle, objectGuid);
                if (!IsCompiled(metaObject.Object.GetType()))
                {
                    return;
                }
                _objects[objectGuid] = Tuple.Create(ApplicationOf(nHandle, objectGuid), metaObject.Name);
                signature = Parser.ParseSignature(metaObject);
            }
            if (!_objects.TryGetValue(objectGuid, out Tuple<Guid, string> known) || known.Item1 == Guid.Empty)
            {
                return;
            }
            if (!bExists)
            {
                _objects.Remove(objectGuid);
            }
            List<string> changed = StateOf(known.Item1).Changed;
            if (!changed.Contains(known.Item2))
            {
                changed.Add(known.Item2);
            }
            _signatures.TryGetValue(objectGuid, out Signature old);
            _signatures[objectGuid] = signature;
            SignatureChangedEventHandler handler = old == null ? (signature == null ? null : SignatureInserted)
                : signature == null ? SignatureDeleted : old.Text != signature.Text ? SignatureChanged : null;
            handler?.Invoke(this, new SignatureChangedEventArgs(known.Item1, old, signature));
        }

        private class AppState
        {
            public bool Compiled;
            public List<string> Changed = new List<string>();
            public ISignature[] Signatures = new ISignature[0];
            public Guid CodeId;
            public Guid DataId;
            public Guid LastCodeId;
            public Guid LastDataId;
        }

        private class CompileContext : ICompileContext17, IPreCompileContext14
        {
            private readonly LanguageModelManager _manager;

            public CompileContext(LanguageModelManager manager, Guid applicationGuid, ISignature[] signatures)
            {
                _manager = manager;
                ApplicationGuid = applicationGuid;
                AllSignatures = signatures;
            }

            public Guid ApplicationGuid { get; private set; }

            public ISignature[] AllSignatures { get; private set; }

            public IList<string> FindChangedObjects()
            {
                return _manager.FindChangedObjects(ApplicationGuid);
            }

            public bool IsEmpty()
            {
                return AllSignatures.Length == 0;
            }
        }
    }
}
