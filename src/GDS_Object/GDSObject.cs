using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using _3S.CoDeSys.Core.Components;
using _3S.CoDeSys.Core.LanguageModel;
using _3S.CoDeSys.Core.Objects;
using _3S.CoDeSys.LanguageModel;
using _3S.CoDeSys.Utilities;
using VeldaTra.GDS_Object.Download;
using VeldaTra.Properties;
using VeldaTra.Tic_Export;

namespace VeldaTra.GDS_Object
{
    /// <summary>
    /// The GDS object of an application: its variable tree with the selected ports and the export
    /// settings. The type GUID identifies this object in stored projects, so it must not change.
    /// </summary>
    [TypeGuid("{B94FAFDE-2DED-45A6-AE73-B7F18C85BAB3}")]
    [StorageVersion("0.0.0.3")]
    public class GDSObject : GenericObject2, IObject
    {
        #region Fields

        /// <summary>
        /// Export folder of the TIC files; an empty string means the default folder beside the
        /// project.
        /// </summary>
        [StorageVersion("0.0.0.3")]
        [DefaultSerialization("TicExportPath")]
        [DefaultDuplication(DuplicationMethod.Deep)]
        [StorageDefaultValue("")]
        private string _ticExportPath = string.Empty;

        [StorageVersion("0.0.0.3")]
        [DefaultSerialization("ExportTicOnBuild")]
        [DefaultDuplication(DuplicationMethod.Deep)]
        [StorageDefaultValue("")]
        private bool _exportTicOnBuild = false;

        /// <summary>
        /// One entry per program or global variable list, each with its variables as children.
        /// </summary>
        [StorageVersion("0.0.0.3")]
        [DefaultSerialization("TreeTableParentChildrenList")]
        [DefaultDuplication(DuplicationMethod.Deep)]
        [StorageDefaultValue("")]
        private List<TreeTableParentChilds> _treeTableParentChildrenList = new List<TreeTableParentChilds>();

        /// <summary>
        /// Not stored: cleared by GenerateGDSList when a download must be refused.
        /// </summary>
        private bool _downloadPossible = true;

        #endregion

        #region Properties

        public string TicExportPath
        {
            get { return _ticExportPath; }
            set { _ticExportPath = value; }
        }

        public bool ExportTicOnBuild
        {
            get { return _exportTicOnBuild; }
            set { _exportTicOnBuild = value; }
        }

        public List<TreeTableParentChilds> TreeTableParentChildrenList
        {
            get { return _treeTableParentChildrenList; }
            set { _treeTableParentChildrenList = value; }
        }

        public bool DownloadPossible
        {
            get { return _downloadPossible; }
            set { _downloadPossible = value; }
        }

        public IMetaObject MetaObject { get; set; }

        public Guid Namespace
        {
            get { return Guid.Empty; }
        }

        #endregion

        /// <summary>
        /// The GDS object among the children of the given object (the application), read-only;
        /// null when there is none.
        /// </summary>
        public static GDSObject GetGDSObject(Guid guidParent, int nProjectHandle)
        {
            if (!APEnvironment.ObjectMgr.ExistsObject(nProjectHandle, guidParent))
            {
                return null;
            }
            ISVNode gdsNode = FindNode(APEnvironment.ObjectMgr.GetStructuredView(nProjectHandle, guidParent), guidParent)?.Children
                .FirstOrDefault(node => typeof(GDSObject).IsAssignableFrom(node.ObjectType));
            return gdsNode == null ? null : APEnvironment.ObjectMgr.GetObjectToRead(nProjectHandle, gdsNode.ObjectGuid).Object as GDSObject;
        }

        private static ISVNode FindNode(ISVNode node, Guid objectGuid)
        {
            return node.ObjectGuid == objectGuid ? node : node.Children.Select(child => FindNode(child, objectGuid)).FirstOrDefault(found => found != null);
        }

        /// <summary>
        /// Rebuilds the list from the compile context of the application, keeping the selection,
        /// then writes the download files (bDownload) or the export files (bExport, or
        /// bExportOnBuild while ExportTicOnBuild is set).
        /// </summary>
        public void GenerateGDSList(bool bDownload, bool bExport, bool bExportOnBuild)
        {
            int nProjectHandle = MetaObject.ProjectHandle;
            IPreCompileContext14 compileContext = APEnvironment.LanguageModelMgr.GetCompileContext(MetaObject.ParentObjectGuid) as IPreCompileContext14;
            if (compileContext == null)
            {
                Messages.WriteError(Resources.ErrorNoCompileContext, nProjectHandle);
                _downloadPossible = false;
                return;
            }

            List<TreeTableParentChilds> list = new List<TreeTableParentChilds>();
            foreach (ISignature signature in compileContext.AllSignatures)
            {
                bool bProgram = signature.POUType == Operator.Program;
                if ((bProgram || signature.POUType == Operator.GlobalVariables) && string.IsNullOrEmpty(signature.LibraryPath) &&
                    !APEnvironment.HiddenObjectAdorners.Any(adorner => adorner.ShouldBeHidden(nProjectHandle, signature.ObjectGuid)))
                {
                    list.Add(CreateParent(signature, bProgram ? IECObjectType.POU : IECObjectType.GVL, list.Count, nProjectHandle));
                }
            }
            _treeTableParentChildrenList = list;
            SetOffsets(VarDirection.Input);
            SetOffsets(VarDirection.Output);

            if (bDownload)
            {
                WriteFiles(Path.GetDirectoryName(ProjectFileHelper.GetParameterFilePathOfLinksXML()), false);
            }
            if (bExport || (bExportOnBuild && _exportTicOnBuild))
            {
                string stProjectPath = APEnvironment.Engine.Projects.PrimaryProject.Path;
                WriteFiles(_ticExportPath != string.Empty ? _ticExportPath : Path.GetDirectoryName(stProjectPath) + "\\" + Path.GetFileNameWithoutExtension(stProjectPath), true);
            }
        }

        /// <summary>
        /// The checked variables of the given direction over all parents, in list order.
        /// </summary>
        internal List<GDSIOObject> GetSelectedChannels(VarDirection direction)
        {
            List<GDSIOObject> selectedChannels = new List<GDSIOObject>();
            foreach (TreeTableParentChilds parentChilds in _treeTableParentChildrenList)
            {
                selectedChannels.AddRange(parentChilds.GetSelectedChannels(direction));
            }
            return selectedChannels;
        }

        /// <summary>
        /// Length in bytes of the frame of the given direction: the sum of the data sizes of its
        /// selected variables.
        /// </summary>
        internal int FrameLength(VarDirection direction)
        {
            return GetSelectedChannels(direction).Sum(channel => channel.PortDataSize);
        }

        /// <summary>
        /// One parent with a child per variable; a variable found under the same parent in the old
        /// list keeps its check state and direction. A checked input that the code writes blocks
        /// the download.
        /// </summary>
        private TreeTableParentChilds CreateParent(ISignature signature, IECObjectType objectType, int nIndex, int nProjectHandle)
        {
            TreeTableParentChilds oldParent = _treeTableParentChildrenList.Find(parentChilds => parentChilds.ParentName == signature.OrgName);
            TreeTableParentChilds parent = new TreeTableParentChilds { Index = nIndex, ParentName = signature.OrgName, Expanded = oldParent != null && oldParent.Expanded };
            foreach (IVariable variable in signature.All)
            {
                GDSIOObject child = new GDSIOObject { ParentObjectName = signature.OrgName, ParentObjectType = objectType };
                IECVariable iecVariable = child.Variable;
                iecVariable.OrgName = variable.OrgName;
                iecVariable.Type = variable.Type;
                iecVariable.Comment = variable.Comment;
                iecVariable.TypeClass = variable.CompiledType.Class;
                iecVariable.DataSize = variable.CompiledType.Size;
                GDSIOObject oldChild = oldParent?.Children.Find(ioObject => ioObject.Variable.OrgName == variable.OrgName);
                if (oldChild != null)
                {
                    child.checkState = oldChild.checkState;
                    iecVariable.Direction = oldChild.Variable.Direction;
                }
                if (variable.Scope == DeclarationScope.Input || variable.Scope == DeclarationScope.Output)
                {
                    iecVariable.Direction = variable.Scope == DeclarationScope.Input ? VarDirection.Input : VarDirection.Output;
                    iecVariable.DirectionLocked = true;
                }
                iecVariable.IsUsedInCodesysIECApp = APEnvironment.LanguageModelMgr.GetVariableAccess(variable.OrgName, false)
                    .Any(access => (access.Access & AccessType.Write) == AccessType.Write);
                if (iecVariable.IsUsedInCodesysIECApp && iecVariable.Direction == VarDirection.Input && child.checkState == CheckState.Checked)
                {
                    Messages.WriteError(string.Format(Resources.InputAlreadyUsedInCodesys, variable.OrgName), nProjectHandle);
                    _downloadPossible = false;
                }
                parent.Children.Add(child);
            }
            int nChecked = parent.Children.Count(ioObject => ioObject.checkState == CheckState.Checked);
            parent.checkState = nChecked == 0 ? CheckState.Unchecked : nChecked == parent.Children.Count ? CheckState.Checked : CheckState.Indeterminate;
            return parent;
        }

        /// <summary>
        /// Each checked variable of the direction starts where the one before it ends.
        /// </summary>
        private void SetOffsets(VarDirection direction)
        {
            int nOffset = 0;
            foreach (GDSIOObject channel in GetSelectedChannels(direction))
            {
                channel.Variable.Offset = nOffset;
                nOffset += channel.PortDataSize;
            }
        }

        /// <summary>
        /// The files read the stored object, so a copy being modified is stored first.
        /// </summary>
        private void WriteFiles(string stFolder, bool bCompMeta)
        {
            if (MetaObject.IsToModify)
            {
                APEnvironment.ObjectMgr.SetObject(MetaObject, false, null);
            }
            Directory.CreateDirectory(stFolder);
            LList<string> liFiles = new LList<string>();
            CreateTicConfiguration.CreateLinksXml(liFiles, stFolder, 1);
            CreateTicConfiguration.CreateTicFiles(liFiles, stFolder, MetaObject.ProjectHandle, MetaObject.ParentObjectGuid);
            if (bCompMeta)
            {
                CreateTicConfiguration.CreateCompMetaXml(liFiles, stFolder, MetaObject.ProjectHandle, MetaObject.ParentObjectGuid);
            }
        }
    }
}
