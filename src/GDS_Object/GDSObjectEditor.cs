/*
 * Provides the editor view for a GDSObject in the host IDE. The first tab is a tree table: each
 * root row is an entry of the object's TreeTableParentChildrenList, and its child rows are the
 * entry's GDSIOObject children. On those rows the user toggles checkboxes and sets each variable's
 * direction. The second tab holds the TicExportPath folder and the ExportTicOnBuild flag.
 * SetObject loads the settings and calls GenerateListForTreeTableView, which regenerates the list,
 * commits it and rebuilds the tree. Most edit handlers take a writable copy through
 * GetObjectToModify, change the stored data and the matching view item together, and commit in a
 * finally block through ObjectMgr.SetObject. Compile and signature events keep
 * LanguageModelUpToDate and the refresh hint current, and tree edits are refused while it is false
 * or an application is online.
 */
#region Using directives

using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.IO;
using System.IO.Compression;
using System.Runtime.Serialization.Json;
using System.Text;
using System.Windows.Forms;
using System.Linq;

using _3S.CoDeSys;
using _3S.CoDeSys.ApplicationObject;
using _3S.CoDeSys.Core;
using _3S.CoDeSys.Core.Components;
using _3S.CoDeSys.Core.LanguageModel;
using _3S.CoDeSys.Core.Objects;
using _3S.CoDeSys.Core.Online;
using _3S.CoDeSys.Core.Views;
using _3S.CoDeSys.Engine;
using _3S.CoDeSys.OnlineUI;
using _3S.CoDeSys.POUObject;
using _3S.CoDeSys.Utilities;
using _3S.CoDeSys.Controls.Controls;
using _3S.CoDeSys.Controls.Collections;
using VeldaTra;
using System.ComponentModel;

#endregion

namespace VeldaTra.GDS_Object
{
    /// <summary>
    /// The TypeGuid identifies this editor type to the host; STATE_GUID below holds the same value.
    /// </summary>
    [TypeGuid("{527F70C5-029C-47D2-98BA-8BF76683C90B}")]
    public class GDSObjectEditor : UserControl, IEditor, IEditorView, IView, IHasOnlineMode
    {
        #region Fields

        /// <summary>
        /// Same GUID value as the TypeGuid attribute on the class.
        /// </summary>
        private static readonly Guid STATE_GUID = new Guid("{527F70C5-029C-47D2-98BA-8BF76683C90B}");

        /// <summary>
        /// Icons for the root rows (iconSTSmall) and the child rows (iconVarSmall) built in
        /// UpdateTreeTableView; being static, they are loaded once and shared by all editor
        /// instances.
        /// </summary>
        internal static Icon iconSTSmall = VeldaTra.Properties.Resources.STSmall;
        internal static Icon iconVarSmall = VeldaTra.Properties.Resources.VarSmall;

        /// <summary>
        /// Last value assigned through OnlineState. The mouse and double-click handlers compare its
        /// OnlineApplication with Guid.Empty and refuse edits when it is set.
        /// </summary>
        private OnlineState _onlineState;

        /// <summary>
        /// Together with _objectGuid this identifies the edited object; both are set only in
        /// SetObject and feed every ObjectMgr lookup, Equals and GetHashCode.
        /// </summary>
        int _nProjectHandle;
        Guid _objectGuid;
        /// <summary>
        /// Cache shared by GetObjectToRead and GetObjectToModify, so at any moment it may hold a
        /// read copy or a writable copy. For that reason each handler tests IsToModify in its
        /// finally block before committing. Reload and SetObject reset it to null.
        /// </summary>
        IMetaObject _metaObject;
        /// <summary>
        /// Set by OnAfterCompile and consumed by UpdateTreeTableViewIfNeeded when the control is
        /// entered, so a rebuild after a compile waits until the user returns to the editor.
        /// </summary>
        Boolean ListNeedsUpdate;
        /// <summary>
        /// Model behind _treeTableView; UpdateTreeTableView empties it and adds fresh root nodes on
        /// every rebuild.
        /// </summary>
        TreeTableModel _model;
        /// <summary>
        /// Raised by signature and library events; the idle handler runs CheckLanguageModelUpToDate
        /// once while the model is up to date and then clears it.
        /// </summary>
        bool _languageModelUpToDateCheckNeeded;
        /// <summary>
        /// OnAfterCompile returns early while this is true; it is protected so a subclass can set
        /// it around its own compile.
        /// </summary>
        protected bool _bDuringForcedCompile;
        /// <summary>
        /// Armed by OnLoad and cleared by the first SizeChanged of the tree, so stored widths are
        /// applied once per load.
        /// </summary>
        protected bool _restoreColumnWidths;
        /// <summary>
        /// Set in ColumnWidthChanging and read in ColumnWidthChanged, so only width changes that
        /// passed through ColumnWidthChanging are saved.
        /// </summary>
        Boolean _columnWidthChangedByUserInteraction;
        /// <summary>
        /// The two filters exclude each other: each menu handler clears the other flag when it sets
        /// its own. With both false every child is shown.
        /// </summary>
        bool ShowOnlyUnconfigured;
        bool ShowOnlyConfigured;
        /// <summary>
        /// Passed to ItemComparer on the next column click and flipped after each sort, so clicks
        /// alternate. It starts false.
        /// </summary>
        bool _bSortAscending;
        #endregion

        #region Controls

        /// <summary>
        /// Container for designer components; Dispose releases it.
        /// </summary>
        private IContainer components;
        private FolderBrowserDialog folderBrowserDialog1;
        private TabPage tabPage2;
        private GroupBox groupBox1;
        private TableLayoutPanel tableLayoutPanel1;
        private TextBox tbFolderPath;
        private Button btnSelectFolder;
        private Label label1;
        private CheckBox cbAutoExportOnBuild;
        private ToolStrip miniToolStrip;
        private TabControl tabControl1;
        private TabPage tabPage1;
        private TreeTableView _treeTableView;
        private TableLayoutPanel _FiltersActiveHint;
        private Button _btnFilterUnconfiguredRefresh;
        private Button _FiltersActiveMessage;
        private TableLayoutPanel _lblGDSObjectNotWriteable;
        private Button _lblGDSObjectObjectNotWriteableButton;
        private Button _lblGDSObjectNotWriteableText;
        private TableLayoutPanel _lblRefreshHint;
        private Button _lblRefreshHintBuildButton;
        private Button _lblRefreshHintText;
        private Button _lblRefreshHintDetailsButton;
        private ToolStrip _topToolStrip;
        private ToolStripDropDownButton _viewToolStripButton;
        private ToolStripMenuItem _showUnconfiguredFromProjectToolStripButton;
        private ToolStripSeparator toolStripSeparator1;
        private ToolStripButton _BuildToolStripButton;
        private ToolStripSeparator toolStripSeparator2;
        private ToolStripButton _btnExport;
        private ToolStripSeparator toolStripSeparator4;
        private ToolStripDropDownButton _toolsToolStripDropDownButton1;
        private ToolStripMenuItem collapsAllToolStripMenuItem;
        private ToolStripMenuItem expandAllToolStripMenuItem;
        private ToolStripSeparator toolStripSeparator3;
        private ToolStripButton _btnHelp;
        private ToolStripButton _btnTest;
        private ToolStripMenuItem showOnlyConfiguredToolStripMenuItem;
        private Button btnResetPathToDefault;

        #endregion

        /// <summary>
        /// Raised by the LanguageModelUpToDate setter, only when the value actually changes, with
        /// the new value.
        /// </summary>
        internal event Action<bool> UpToDateChanged;
        /// <summary>
        /// Raised with the combined compile-context message, only when it differs from the last
        /// text sent.
        /// </summary>
        internal event Action<string> CompileContextErrorMessageChanged;

        /// <summary>
        /// Starts false, so a first assignment of false raises no UpToDateChanged. The getter maps
        /// null to false.
        /// </summary>
        private bool? _upToDate = false;

        /// <summary>
        /// Parts of the combined compile-context message. The third field caches the last combined
        /// text that was sent, so repeats are suppressed.
        /// </summary>
        private string _stCompileContextUpToDateErrorMessage = "";
        private string _stCompileContextParsingErrorMessage = "";
        private string _stCompileContextCachedCombinedErrorMessage = "";

        /// <summary>
        /// The build state is queried before SetObject has run, so it reflects the primary
        /// project's active application rather than this object. The check flag is set so that the
        /// first idle pass re-checks once the state is known to be up to date.
        /// </summary>
        public GDSObjectEditor()
        {
            InitializeComponent();

            _model = new TreeTableModel();
            _treeTableView.Model = _model;
            // IsBuildUpToDate writes LanguageModelUpToDate as a side effect and returns it. If the
            // query throws, the previous value (false at first) stays in place.
            _lblRefreshHint.Visible = !IsBuildUpToDate();
            _languageModelUpToDateCheckNeeded = true;
            LanguageModelUpToDate = IsBuildUpToDate();

        }

        /// <summary>
        /// Subscriptions are tied to the window handle: they are added here and removed in
        /// OnHandleDestroyed, so the view gets host events only while it has a handle. Idle is
        /// hooked for the deferred up-to-date check.
        /// </summary>
        protected override void OnHandleCreated(EventArgs e)
        {
            base.OnHandleCreated(e);

            // With two OnSignatureChanged overloads, C# binds each SignatureChangedEventHandler to
            // the overload whose parameter types match the delegate most closely.
            APEnvironment.LanguageModelMgr.AfterCompile +=
                new CompileEventHandler(OnAfterCompile);
            APEnvironment.LanguageModelMgr.SignatureChanged +=
                new SignatureChangedEventHandler(OnSignatureChanged);
            APEnvironment.LanguageModelMgr.SignatureDeleted +=
                new SignatureChangedEventHandler(OnSignatureChanged);
            APEnvironment.LanguageModelMgr.SignatureInserted +=
                new SignatureChangedEventHandler(OnSignatureChanged);
            APEnvironment.LanguageModelMgr.LibraryContextDeleted +=
                new EventHandler<LibraryContextDeletedEventArgs>(OnLibraryContextDeleted);
            APEnvironment.ObjectMgr.ProjectSaved += OnProjectSaved;

            Application.Idle += CheckLanguageModelUpToDateWhileIdle;
        }

        /// <summary>
        /// Removes the handlers with new delegate instances. Delegate equality compares target and
        /// method, so these match the ones added in OnHandleCreated.
        /// </summary>
        protected override void OnHandleDestroyed(EventArgs e)
        {
            base.OnHandleDestroyed(e);

            APEnvironment.LanguageModelMgr.AfterCompile -=
                new CompileEventHandler(OnAfterCompile);
            APEnvironment.LanguageModelMgr.SignatureChanged -=
                new SignatureChangedEventHandler(OnSignatureChanged);
            APEnvironment.LanguageModelMgr.SignatureDeleted -=
                new SignatureChangedEventHandler(OnSignatureChanged);
            APEnvironment.LanguageModelMgr.SignatureInserted -=
                new SignatureChangedEventHandler(OnSignatureChanged);
            APEnvironment.LanguageModelMgr.LibraryContextDeleted -=
                new EventHandler<LibraryContextDeletedEventArgs>(OnLibraryContextDeleted);
            APEnvironment.ObjectMgr.ProjectSaved -= OnProjectSaved;

            Application.Idle -= CheckLanguageModelUpToDateWhileIdle;
        }

        /// <summary>
        /// Only arms the width restore; the restore itself waits for the tree's SizeChanged event.
        /// </summary>
        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            _restoreColumnWidths = true;
        }

        // Restore the column widths that were stored in the last session once, when the view is visible
        private void OnTreeTableViewSizeChanged(object sender, EventArgs e)
        {
            if (_restoreColumnWidths)
            {
                Int32[] columnWidths = OptionsHelper.ReadColumnWidths(_objectGuid);
                // Stored widths beyond the current column count are skipped, and columns without a
                // stored width keep their width. Example: 4 stored widths and 3 columns set
                // columns 0 to 2 only.
                for (int i = 0; i < columnWidths.Length; i++)
                {
                    if (i < _treeTableView.Columns.Count)
                    {
                        _treeTableView.Columns[i].Width = columnWidths[i];
                    }
                }
            }
            // Cleared on every call, even when nothing was restored, so later resizes never
            // re-read the options.
            _restoreColumnWidths = false;
        }

        private void OnTreeTableViewColumnWidthChanging(object sender, ColumnWidthChangingEventArgs e)
        {
            // Marks the change that follows as one to be saved by
            // OnTreeTableViewColumnWidthChanged.
            _columnWidthChangedByUserInteraction = true;
        }


        private void OnTreeTableViewColumnWidthChanged(object sender, EventArgs e)
        {
            // Store changed column widths
            if (_columnWidthChangedByUserInteraction)
            {
                // Takes a snapshot of every column width and stores it under _objectGuid, so each
                // edited object keeps its own layout.
                Int32[] columnWidths = new Int32[_treeTableView.Columns.Count];
                for (int i = 0; i < columnWidths.Length; i++)
                {
                    columnWidths[i] = _treeTableView.Columns[i].Width;
                }

                OptionsHelper.SaveColumnWidths(_objectGuid, columnWidths);
            }
            // Reset after each change, so the next change is saved only if ColumnWidthChanging
            // fires again first.
            _columnWidthChangedByUserInteraction = false;
        }

        /// <summary>
        /// After a project save, the stored TicExportPath is emptied and the text box shows the
        /// default path. That default is the project file's folder joined with the project name
        /// without its extension. Example: C:\Proj\Line.project gives C:\Proj\Line. Errors are
        /// ignored; the finally block commits the writable copy whether or not the body threw.
        /// </summary>
        private void OnProjectSaved(object sender, ProjectSavedEventArgs e)
        {
            try
            {
                GDSObject gdsObject = GetObjectToModify().Object as GDSObject;
                gdsObject.TicExportPath = string.Empty;
                tbFolderPath.Text = System.IO.Path.GetDirectoryName(APEnvironment.Engine.Projects.PrimaryProject.Path) + "\\" + System.IO.Path.GetFileNameWithoutExtension(APEnvironment.Engine.Projects.PrimaryProject.Path);
            }
            catch
            {
            }
            finally
            {
                if (_metaObject.IsToModify)
                {
                    APEnvironment.ObjectMgr.SetObject(_metaObject, true, this);
                }
            }
        }

        #region IEditor interface

        public int ProjectHandle
        {
            get { return _nProjectHandle; }
        }

        public Guid ObjectGuid
        {
            get { return _objectGuid; }
        }

        /// <summary>
        /// Reuses _metaObject only if it is already writable; otherwise it replaces the cached
        /// object with a fresh writable copy. On failure it shows the not-writeable banner with the
        /// exception text and returns null. The checkbox handler tests for that null; other callers
        /// rely on their own catch blocks.
        /// </summary>
        public IMetaObject GetObjectToModify()
        {
            try
            {
                if (_metaObject == null || !_metaObject.IsToModify)
                {
                    _metaObject = APEnvironment.ObjectMgr.GetObjectToModify(_nProjectHandle, _objectGuid);
                }
                return _metaObject;
            }
            catch (Exception ex)
            {
                _lblGDSObjectNotWriteableText.Text = string.Format(VeldaTra.Properties.Resources.GDSObjectNotWriteableX0, ex.Message);
                _lblGDSObjectNotWriteable.Visible = true;
                return null;
            }
        }

        /// <summary>
        /// Returns whatever is cached, writable or not, and fetches a read copy only when nothing
        /// is cached. After an edit, reads therefore see the writable copy held in _metaObject.
        /// </summary>
        public IMetaObject GetObjectToRead()
        {
            if (_metaObject == null)
            {
                _metaObject = APEnvironment.ObjectMgr.GetObjectToRead(_nProjectHandle, _objectGuid);
            }
            return _metaObject;
        }

        /// <summary>
        /// Dropping the cache makes the rebuild read fresh data from ObjectMgr.
        /// </summary>
        public void Reload()
        {
            _metaObject = null;
            UpdateTreeTableView();
        }

        /// <summary>
        /// Does nothing; the edit handlers already commit each change through ObjectMgr.SetObject.
        /// </summary>
        public void Save(bool bCommit)
        {
        }

        /// <summary>
        /// The cache is cleared before the identity changes, so no object from the previous project
        /// handle or GUID is reused. Initialize then loads the settings and the list.
        /// </summary>
        public void SetObject(int nProjectHandle, Guid objectGuid)
        {
            _metaObject = null;
            _nProjectHandle = nProjectHandle;
            _objectGuid = objectGuid;
            Initialize();
        }

        /// <summary>
        /// An empty TicExportPath means the derived default is shown while the stored value stays
        /// empty. If reading fails, the settings tab keeps its previous contents.
        /// </summary>
        private void Initialize()
        {
            try
            {
                GDSObject gdsObject = GetObjectToRead().Object as GDSObject;
                if (gdsObject.TicExportPath == string.Empty)
                {
                    tbFolderPath.Text = System.IO.Path.GetDirectoryName(APEnvironment.Engine.Projects.PrimaryProject.Path) + "\\" + System.IO.Path.GetFileNameWithoutExtension(APEnvironment.Engine.Projects.PrimaryProject.Path);
                }
                else
                {
                    tbFolderPath.Text = gdsObject.TicExportPath;
                }
                // This assignment raises CheckedChanged when the value differs. That handler finds
                // the stored flag already equal and writes nothing.
                cbAutoExportOnBuild.Checked = gdsObject.ExportTicOnBuild;
            }
            catch
            {
            }
            // Runs outside the try block, so the list is generated and the tree built even when
            // reading the settings failed.
            GenerateListForTreeTableView();
        }

        /// <summary>
        /// Two editors are equal when they show the same object of the same project; GetHashCode
        /// combines the same two fields, so equal editors hash alike.
        /// </summary>
        public override bool Equals(object obj)
        {
            GDSObjectEditor otherEditor = obj as GDSObjectEditor;
            return otherEditor != null && _nProjectHandle == otherEditor._nProjectHandle && _objectGuid == otherEditor._objectGuid;
        }

        public override int GetHashCode()
        {
            return _nProjectHandle.GetHashCode() ^ _objectGuid.GetHashCode();
        }

        #endregion

        #region Online mode

        /// <summary>
        /// Returns true and fills appState only for a logged-in online application; on every false
        /// path appState is left untouched. The object lookup always uses the primary project's
        /// handle.
        /// </summary>
        public static bool IsApplicationOnline(Guid appguid, ref ApplicationState appState)
        {
            if (appguid == Guid.Empty)
            {
                return false;
            }
            IApplicationObject applicationObject = APEnvironment.ObjectMgr.GetObjectToRead(APEnvironment.Engine.Projects.PrimaryProject.Handle, appguid).Object as IApplicationObject;
            if (applicationObject != null)
            {
                IOnlineApplication onlineApplication = APEnvironment.OnlineMgr.GetApplication(applicationObject.MetaObject.ObjectGuid);
                if (onlineApplication != null && onlineApplication.IsLoggedIn)
                {
                    appState = onlineApplication.ApplicationState;
                    return true;
                }
                return false;
            }
            return false;
        }

        /// <summary>
        /// Walks up from this object through parent stubs until one whose ObjectType implements
        /// IApplicationObject; such an ancestor is a precondition of the loop. The state names that
        /// application only if it is online and this editor belongs to the primary project.
        /// Otherwise OnlineApplication is Guid.Empty, meaning offline. The method returns true in
        /// both cases.
        /// </summary>
        public bool SelectOnlineState(IOnlineUIServices uiServices, out OnlineState onlineState)
        {
            if (uiServices == null)
            {
                throw new ArgumentNullException("uiServices");
            }
            // -1 when no primary project is open.
            int nPrimaryProjectHandle = APEnvironment.Engine.Projects.PrimaryProject != null ? APEnvironment.Engine.Projects.PrimaryProject.Handle : -1;
            IMetaObjectStub metaObjectStub = APEnvironment.ObjectMgr.GetMetaObjectStub(nPrimaryProjectHandle, ObjectGuid);
            while (!typeof(IApplicationObject).IsAssignableFrom(metaObjectStub.ObjectType))
            {
                metaObjectStub = APEnvironment.ObjectMgr.GetMetaObjectStub(metaObjectStub.ProjectHandle, metaObjectStub.ParentObjectGuid);
            }
            ApplicationState appState = default(ApplicationState);
            Guid applicationGuid = metaObjectStub.ObjectGuid;
            if (applicationGuid != Guid.Empty && ProjectHandle == nPrimaryProjectHandle && IsApplicationOnline(applicationGuid, ref appState))
            {
                onlineState = default(OnlineState);
                onlineState.OnlineApplication = applicationGuid;
                onlineState.InstancePath = null;
            }
            else
            {
                onlineState = default(OnlineState);
                onlineState.OnlineApplication = Guid.Empty;
                onlineState.InstancePath = null;
            }
            return true;
        }

        public OnlineState OnlineState
        {
            get { return _onlineState; }
            set
            {
                // Any non-empty application GUID counts as online. It disables the toolbar, the
                // folder row and the auto-export checkbox; Guid.Empty enables them again.
                bool bOnline = value.OnlineApplication != Guid.Empty;
                _topToolStrip.Enabled = !bOnline;
                tableLayoutPanel1.Enabled = !bOnline;
                cbAutoExportOnBuild.Enabled = !bOnline;
                _onlineState = value;
            }
        }

        #endregion

        #region IEditorView interface

        public IEditor Editor
        {
            get { return this; }
        }

        /// <summary>
        /// Position-based marking and selection have no meaning for this tree editor, so these
        /// members do nothing and GetSelection reports position 0 and length 0.
        /// </summary>
        public void Mark(long nPosition, int nLength, object tag)
        {
        }

        public void UnmarkAll(object tag)
        {
        }

        public void Select(long nPosition, int nLength)
        {
        }

        public void GetSelection(out long nPosition, out int nLength)
        {
            nPosition = 0L;
            nLength = 0;
        }

        public int ComparePositions(long nPosition1, long nPosition2)
        {
            return 0;
        }

        #endregion

        #region IView interface

        public Control Control
        {
            get { return this; }
        }

        public Control[] Panes
        {
            // No extra panes are provided.
            get { return null; }
        }

        public string Caption
        {
            get
            {
                // The designer gets a fixed caption, so it never reaches ObjectMgr.
                if (DesignMode)
                {
                    return "GDSObject";
                }
                // Prefers the localized display name when the object offers one; otherwise, or
                // with an empty GUID, it falls back to the stub name.
                if (_objectGuid != Guid.Empty)
                {
                    IHasLocalizedDisplayName localizedObject = GetObjectToRead().Object as IHasLocalizedDisplayName;
                    if (localizedObject != null)
                    {
                        return localizedObject.LocalizedDisplayName;
                    }
                }
                return APEnvironment.ObjectMgr.GetMetaObjectStub(_nProjectHandle, _objectGuid).Name;
            }
        }

        public string Description
        {
            get { return "Description"; }
        }

        public Icon SmallIcon
        {
            get { return VeldaTra.Properties.Resources.GDSObjectIcon; }
        }

        public Icon LargeIcon
        {
            get { return SmallIcon; }
        }

        public bool CanExecuteStandardCommand(Guid commandGuid)
        {
            return false;
        }

        public void ExecuteStandardCommand(Guid commandGuid)
        {
        }

        public DockingPosition DefaultDockingPosition
        {
            // Float is both the default and the only allowed docking position.
            get { return DockingPosition.Float; }
        }

        public DockingPosition PossibleDockingPositions
        {
            get { return DockingPosition.Float; }
        }

        #endregion

        private void btnSelectFolder_Click(object sender, EventArgs e)
        {
            try
            {
                GDSObject gdsObject = GetObjectToModify().Object as GDSObject;
                // The dialog opens at the stored path, which is empty while the default path is in
                // use. Only OK writes the new path to the object and the text box; on Cancel the
                // finally block still commits the writable copy.
                folderBrowserDialog1.SelectedPath = gdsObject.TicExportPath;
                if (folderBrowserDialog1.ShowDialog() == DialogResult.OK)
                {
                    gdsObject.TicExportPath = folderBrowserDialog1.SelectedPath;
                    tbFolderPath.Text = gdsObject.TicExportPath;
                }
            }
            catch
            {
            }
            finally
            {
                if (_metaObject.IsToModify)
                {
                    APEnvironment.ObjectMgr.SetObject(_metaObject, true, this);
                }
            }
        }

        #region Language model events

        /// <summary>
        /// Each of these handlers re-queries the active application's build state and shows the
        /// refresh hint when it is not up to date.
        /// </summary>
        private void OnCodeChanged(object sender, CompileEventArgs e)
        {
            _lblRefreshHint.Visible = !IsBuildUpToDate();
        }

        private void OnCleanAll(object sender, EventArgs args)
        {
            _lblRefreshHint.Visible = !IsBuildUpToDate();
        }

        private void OnAfterCompile(object sender, CompileEventArgs e)
        {
            // Reacts only to compiles of the application that owns this object (its
            // ParentObjectGuid), only when an object is cached and only when no forced compile
            // runs.
            if (_bDuringForcedCompile || _metaObject == null || e.ApplicationGuid != _metaObject.ParentObjectGuid)
            {
                return;
            }
            // Refreshes the up-to-date state through the compiler-signature path.
            TryReload(SignatureType.FromCompiler, false);
            _lblRefreshHint.Visible = !IsBuildUpToDate();
            // The tree rebuild is deferred to GDSObjectEditor_Enter.
            ListNeedsUpdate = true;
        }

        private void OnCompiledPOUChanged(object sender, EventArgs args)
        {
            _lblRefreshHint.Visible = !IsBuildUpToDate();
        }

        private void OnObjectRenamed(object sender, EventArgs args)
        {
            _lblRefreshHint.Visible = !IsBuildUpToDate();
        }

        private void OnObjectRemoved(object sender, EventArgs args)
        {
            _lblRefreshHint.Visible = !IsBuildUpToDate();
        }

        private void OnObjectModified(object sender, EventArgs args)
        {
            _lblRefreshHint.Visible = !IsBuildUpToDate();
        }

        private void OnSignatureChanged(object sender, EventArgs args)
        {
            _lblRefreshHint.Visible = !IsBuildUpToDate();
        }

        public bool LanguageModelUpToDate
        {
            get { return _upToDate.GetValueOrDefault(); }
            protected set
            {
                // Assignments of the value already held raise no event.
                if (_upToDate != value)
                {
                    _upToDate = value;
                    if (UpToDateChanged != null)
                    {
                        UpToDateChanged(value);
                    }
                }
            }
        }

        /// <summary>
        /// With no cached object the model counts as out of date. Only compiler signatures trigger
        /// the up-to-date check. Any failure sets the state to false and is reported through
        /// MessageService.
        /// </summary>
        private void TryReload(SignatureType sigType, bool bForceCompile = false)
        {
            try
            {
                if (_metaObject == null)
                {
                    LanguageModelUpToDate = false;
                    return;
                }
                if (sigType == SignatureType.FromCompiler)
                {
                    CheckLanguageModelUpToDate();
                }
            }
            catch (Exception ex)
            {
                LanguageModelUpToDate = false;
                APEnvironment.MessageService.Error(ex.Message, "GDSObjectEditorExceptionDuringUpdate", ex);
            }
        }

        /// <summary>
        /// Any removal of a library context forces a re-check on the next idle pass.
        /// </summary>
        private void OnLibraryContextDeleted(object sender, LibraryContextDeletedEventArgs e)
        {
            _languageModelUpToDateCheckNeeded = true;
        }

        /// <summary>
        /// Decides whether a signature change can affect this object and so needs an idle re-check.
        /// It returns at once when the model is already stale and a check is pending. Two fixed
        /// message GUIDs clear the flag. Library signatures, changes with no application, and
        /// changes in this object's own or any ancestor application set it. Any other change leaves
        /// the flag as it was.
        /// </summary>
        private void OnSignatureChanged(object sender, SignatureChangedEventArgs e)
        {
            // While the model is stale and a check is pending, nothing here could change the
            // outcome.
            if (!LanguageModelUpToDate && _languageModelUpToDateCheckNeeded)
            {
                return;
            }
            try
            {
                if (e.NewSignature.MessageGuid == new Guid("{5267DE39-7727-4EF9-82E6-73E62D597A9B}"))
                {
                    _languageModelUpToDateCheckNeeded = false;
                    return;
                }
                if (e.NewSignature.MessageGuid == new Guid("{158F9237-07D7-4D1C-AE52-A796B527D1BD}"))
                {
                    _languageModelUpToDateCheckNeeded = false;
                    return;
                }
                // A library path on either the new or the old signature is enough to require a
                // re-check.
                if (e.NewSignature != null && !string.IsNullOrEmpty(e.NewSignature.LibraryPath))
                {
                    _languageModelUpToDateCheckNeeded = true;
                    return;
                }
                if (e.OldSignature != null && !string.IsNullOrEmpty(e.OldSignature.LibraryPath))
                {
                    _languageModelUpToDateCheckNeeded = true;
                    return;
                }
                if (e.ApplicationGuid == Guid.Empty)
                {
                    _languageModelUpToDateCheckNeeded = true;
                    return;
                }
                APEnvironment.LanguageModelMgr.GetApplicationNameByGuid(e.ApplicationGuid);
                // The object's own GUID and its owning application's GUID are matched before the
                // parent chain is walked.
                if (e.ApplicationGuid == _metaObject.ObjectGuid || e.ApplicationGuid == _metaObject.ParentObjectGuid)
                {
                    _languageModelUpToDateCheckNeeded = true;
                    return;
                }
                // Follows GetParentApplicationGuid upward until it yields Guid.Empty. A match
                // anywhere in the chain means the change reaches this object's application.
                for (Guid parentApplicationGuid = APEnvironment.LanguageModelMgr.GetParentApplicationGuid(_metaObject.ParentObjectGuid);
                     parentApplicationGuid != Guid.Empty;
                     parentApplicationGuid = APEnvironment.LanguageModelMgr.GetParentApplicationGuid(parentApplicationGuid))
                {
                    if (e.ApplicationGuid == parentApplicationGuid)
                    {
                        _languageModelUpToDateCheckNeeded = true;
                        return;
                    }
                }
            }
            catch
            {
                // Any exception sets the flag, so a failed evaluation leads to a re-check.
                _languageModelUpToDateCheckNeeded = true;
            }
        }

        /// <summary>
        /// Runs on every idle message but works only when a check is pending or the model is stale.
        /// When stale, it only shows the hint and keeps the flag. It stays that way until another
        /// path, such as OnAfterCompile or IsBuildUpToDate, sets the state back to true. When up to
        /// date with a check pending, it checks once, ignores errors, updates the hint and clears
        /// the flag.
        /// </summary>
        private void CheckLanguageModelUpToDateWhileIdle(object sender, EventArgs e)
        {
            if (_languageModelUpToDateCheckNeeded || !LanguageModelUpToDate)
            {
                if (!LanguageModelUpToDate)
                {
                    _lblRefreshHint.Visible = !LanguageModelUpToDate;
                    return;
                }
                try
                {
                    CheckLanguageModelUpToDate();
                }
                catch
                {
                }
                _lblRefreshHint.Visible = !LanguageModelUpToDate;
                _languageModelUpToDateCheckNeeded = false;
            }
        }

        public string CompileContextUpToDateErrorMessage
        {
            get { return _stCompileContextUpToDateErrorMessage; }
            protected set
            {
                // null is stored as empty, and the change event fires only when the normalized
                // text differs from the current one.
                if (_stCompileContextUpToDateErrorMessage != (value ?? ""))
                {
                    _stCompileContextUpToDateErrorMessage = value ?? "";
                    RaiseCompileContextErrorMessageChanged();
                }
            }
        }

        /// <summary>
        /// Joins the two messages with a newline when both are set; otherwise it uses whichever one
        /// is non-empty. Example: A with empty gives A, and A with B gives A, a newline, then B.
        /// The cache is updated only while someone listens, so a listener that subscribes later
        /// gets the next differing text.
        /// </summary>
        private void RaiseCompileContextErrorMessageChanged()
        {
            if (CompileContextErrorMessageChanged != null)
            {
                string stCombinedMessage;
                if (string.IsNullOrEmpty(_stCompileContextParsingErrorMessage))
                {
                    stCombinedMessage = _stCompileContextUpToDateErrorMessage;
                }
                else if (string.IsNullOrEmpty(_stCompileContextUpToDateErrorMessage))
                {
                    stCombinedMessage = _stCompileContextParsingErrorMessage;
                }
                else
                {
                    stCombinedMessage = _stCompileContextUpToDateErrorMessage + Environment.NewLine + _stCompileContextParsingErrorMessage;
                }
                if (stCombinedMessage != _stCompileContextCachedCombinedErrorMessage)
                {
                    _stCompileContextCachedCombinedErrorMessage = stCombinedMessage;
                    CompileContextErrorMessageChanged(stCombinedMessage);
                }
            }
        }

        /// <summary>
        /// Needs a cached _metaObject; its callers catch the failure otherwise. It clears the
        /// message first. A missing compile context means out of date. A context without
        /// ICompileContext10 also means out of date, with a message naming its actual type and the
        /// expected interface. Otherwise CompileService.IsUpToDate decides.
        /// </summary>
        protected virtual void CheckLanguageModelUpToDate()
        {
            ICompileContext compileContext = APEnvironment.LanguageModelMgr.GetCompileContext(_metaObject.ParentObjectGuid);
            ICompileContext10 compileContext10 = compileContext as ICompileContext10;
            CompileContextUpToDateErrorMessage = "";
            if (compileContext == null)
            {
                LanguageModelUpToDate = false;
                return;
            }
            if (compileContext10 == null)
            {
                LanguageModelUpToDate = false;
                CompileContextUpToDateErrorMessage = string.Format(VeldaTra.Properties.Resources.CompileContextOutdatedMessage, compileContext.GetType().AssemblyQualifiedName, typeof(ICompileContext10).FullName);
                return;
            }
            LanguageModelUpToDate = APEnvironment.LMServiceProvider.CompileService.IsUpToDate(compileContext.ApplicationGuid);
            if (!LanguageModelUpToDate)
            {
                // A negative answer can be overridden when the context also implements
                // ICompileContext12.
                ICompileContext12 compileContext12 = compileContext10 as ICompileContext12;
                if (compileContext12 != null)
                {
                    IList<string> changedObjects = compileContext12.FindChangedObjects();
                    // Example: with the object named X, exactly two changed entries are needed.
                    // The first must start with X and contain __AR534GSDT, and the second must
                    // start with X; then the model counts as up to date. Three entries, or a first
                    // entry without that substring, leave it stale. Comparisons are ordinal, so
                    // case matters.
                    if (changedObjects != null && changedObjects.Count == 2
                        && changedObjects[0] != null && changedObjects[0].StartsWith(_metaObject.Name, StringComparison.Ordinal) && changedObjects[0].Contains("__AR534GSDT")
                        && changedObjects[1] != null && changedObjects[1].StartsWith(_metaObject.Name, StringComparison.Ordinal))
                    {
                        LanguageModelUpToDate = true;
                    }
                }
            }
        }

        private bool IsBuildUpToDate()
        {
            try
            {
                bool bUpToDateInfo;
                // Queries the primary project's active application, not necessarily the
                // application owning this object.
                if (APEnvironment.LMServiceProvider.CompileService.IsUpToDate(APEnvironment.Engine.Projects.PrimaryProject.ActiveApplication, out bUpToDateInfo))
                {
                    LanguageModelUpToDate = true;
                }
                else
                {
                    LanguageModelUpToDate = false;
                }
            }
            catch
            {
            }
            // If the query threw, this is the value held before the call.
            return LanguageModelUpToDate;
        }

        #endregion

        /// <summary>
        /// Runs the host command registered under this fixed GUID with no arguments. Both the
        /// toolbar button and the refresh hint's build button use this handler.
        /// </summary>
        private void _BuildToolStripButton_Click(object sender, EventArgs e)
        {
            Guid buildCommandGuid = new Guid("{a0da4287-64ed-459e-81f0-98ab3667a58f}");
            ICommandManager3 commandManager = APEnvironment.Engine.CommandManager as ICommandManager3;
            commandManager.ExecuteCommand(buildCommandGuid, new string[0]);
        }

        /// <summary>
        /// Explains why the refresh hint is shown. A context that is missing or lacks
        /// ICompileContext17 gives the not-compiled text; a context without signatures gives the
        /// no-signatures text. Otherwise it lists the count of changed objects followed by at most
        /// the first ten names. Any exception is shown with a details action that displays the full
        /// exception text.
        /// </summary>
        private void _lblRefreshHintDetailsButton_Click(object sender, EventArgs e)
        {
            try
            {
                string stMessage;
                ICompileContext17 compileContext = APEnvironment.LanguageModelMgr.GetCompileContext(_metaObject.ParentObjectGuid) as ICompileContext17;
                // The conditional access gives null when the context does not implement
                // IPreCompileContext14, which is then reported like having no signatures.
                ISignature signature = (compileContext as IPreCompileContext14)?.AllSignatures.FirstOrDefault();
                if (compileContext == null)
                {
                    stMessage = VeldaTra.Properties.Resources.RefreshHintNotCompiled;
                }
                else if (signature == null)
                {
                    stMessage = VeldaTra.Properties.Resources.RefreshHintNoSignaturesFound;
                }
                else
                {
                    IList<string> changedObjects = compileContext.FindChangedObjects();
                    if (changedObjects == null || changedObjects.Count == 0)
                    {
                        stMessage = "Internal error - no changes found - please file a bug report.";
                    }
                    else
                    {
                        StringBuilder sb = new StringBuilder();
                        sb.AppendLine(string.Format(VeldaTra.Properties.Resources.RefreshHintCompileContextNotUpToDate, changedObjects.Count));
                        // Example: 12 changes list 10 names followed by [...]; exactly 10 also get
                        // [...]; 3 list all three.
                        for (int i = 0; i < Math.Min(10, changedObjects.Count); i++)
                        {
                            sb.AppendLine(changedObjects[i]);
                        }
                        if (changedObjects.Count >= 10)
                        {
                            sb.AppendLine("[...]");
                        }
                        stMessage = sb.ToString();
                    }
                }
                APEnvironment.MessageService.Information(stMessage, "GDSObjectEditor.RefreshHintDetailsButtonClick", this, sender, e);
            }
            catch (Exception ex)
            {
                APEnvironment.MessageService.ErrorWithDetails(ex.Message,
                    new EventHandler((object detailsSender, EventArgs detailsArgs) =>
                    {
                        APEnvironment.MessageService.Information(ex.ToString(), "GDSObjectEditor.ShowExceptionDetails", this, ex);
                    }),
                    EventArgs.Empty, "GDSObjectEditor.RefreshHintDetailsButtonClick", this, ex, sender, e);
            }
        }

        #region Tree table view

        private void GenerateListForTreeTableView()
        {
            try
            {
                GDSObject gdsObject = GetObjectToModify().Object as GDSObject;
                // The list is regenerated on the writable copy, so the result is committed in the
                // finally block.
                gdsObject.GenerateGDSList(false, false, false);
            }
            catch
            {
            }
            finally
            {
                if (_metaObject.IsToModify)
                {
                    APEnvironment.ObjectMgr.SetObject(_metaObject, true, this);
                }
                // The tree is rebuilt even if generation failed, showing whatever list is stored.
                UpdateTreeTableView();
            }
        }

        /// <summary>
        /// Copies each root row's expanded state into the stored entry with the same ParentName and
        /// commits it. A root without a matching entry ends the loop through the catch, and the
        /// finally block still commits what was set.
        /// </summary>
        private void saveExpandedStates()
        {
            try
            {
                foreach (TreeTableViewNode viewNode in _treeTableView.Nodes)
                {
                    if (viewNode.Parent == null)
                    {
                        GDSObject gdsObject = GetObjectToModify().Object as GDSObject;
                        TreeTableNode modelNode = _treeTableView.GetModelNode(viewNode) as TreeTableNode;
                        gdsObject.TreeTableParentChildrenList.Find(entry => entry.ParentName == modelNode._item.Name).Expanded = viewNode.Expanded;
                    }
                }
            }
            catch
            {
            }
            finally
            {
                if (_metaObject.IsToModify)
                {
                    APEnvironment.ObjectMgr.SetObject(_metaObject, true, this);
                }
            }
        }

        /// <summary>
        /// Expands each root row whose stored entry is marked expanded; rows with no entry or a
        /// collapsed entry stay as built. If a writable copy is cached, it commits with false where
        /// the other handlers pass true.
        /// </summary>
        private void ReloadExpandedStates()
        {
            try
            {
                GDSObject gdsObject = GetObjectToRead().Object as GDSObject;
                foreach (TreeTableViewNode viewNode in _treeTableView.Nodes)
                {
                    if (viewNode.Parent == null)
                    {
                        TreeTableNode modelNode = _treeTableView.GetModelNode(viewNode) as TreeTableNode;
                        TreeTableParentChilds parentChilds = gdsObject.TreeTableParentChildrenList.Find(entry => entry.ParentName == modelNode._item.Name);
                        if (parentChilds != null && parentChilds.Expanded)
                        {
                            viewNode.Expand();
                        }
                    }
                }
            }
            catch
            {
            }
            finally
            {
                if (_metaObject.IsToModify)
                {
                    APEnvironment.ObjectMgr.SetObject(_metaObject, false, this);
                }
            }
        }

        /// <summary>
        /// Rebuilds the whole model from the read object. For each stored entry it keeps the
        /// children that pass the active filter and colours them by direction. A root row is added
        /// only if at least one child survives, so entries whose children are all filtered out
        /// vanish. Any error is reported through MessageService and leaves the rows built so far.
        /// </summary>
        private void UpdateTreeTableView()
        {
            try
            {
                _treeTableView.BeginUpdate();
                _model.RemoveAllNodes();
                GDSObject gdsObject = GetObjectToRead().Object as GDSObject;
                foreach (TreeTableParentChilds parentChilds in gdsObject.TreeTableParentChildrenList)
                {
                    List<TreeTableStructure> children = new List<TreeTableStructure>();
                    foreach (GDSIOObject ioObject in parentChilds.Children)
                    {
                        // The two tests are exact complements. Example: a checked child with
                        // direction None is unconfigured; it shows with no filter or with the
                        // unconfigured filter, never with the configured one.
                        bool bUnconfigured = ioObject.checkState == CheckState.Unchecked || ioObject.Variable.Direction == VarDirection.None;
                        bool bConfigured = ioObject.checkState != CheckState.Unchecked && ioObject.Variable.Direction != VarDirection.None;
                        if ((ShowOnlyUnconfigured && bUnconfigured) || (ShowOnlyConfigured && bConfigured) || (!ShowOnlyUnconfigured && !ShowOnlyConfigured))
                        {
                            // The path text is ParentObjectName and OrgName joined by a dot; a
                            // null comment becomes an empty string.
                            TreeTableStructure child = new TreeTableStructure(ioObject.Variable.OrgName, iconVarSmall, ioObject.Variable.Direction, ioObject.checkState,
                                ioObject.Variable.Type.ToString(), ioObject.Variable.Comment != null ? ioObject.Variable.Comment : "",
                                ioObject.ParentObjectName + "." + ioObject.Variable.OrgName, ioObject.Variable.DirectionLocked);
                            children.Add(child);
                        }
                    }
                    foreach (TreeTableStructure child in children)
                    {
                        child.TextColor = GetTextColorForDirection(child.Direction);
                    }
                    if (children.Count > 0)
                    {
                        // Root rows carry no direction, type, comment or path, and their checkbox
                        // state comes from the stored entry.
                        TreeTableStructure parentItem = new TreeTableStructure(parentChilds.ParentName, iconSTSmall, VarDirection.None, parentChilds.checkState, "", "", "", false);
                        TreeTableNode parentNode = new TreeTableNode(null, parentItem, _model, children);
                        if (ShowOnlyUnconfigured || ShowOnlyConfigured)
                        {
                            parentNode._item.CheckboxEnabled = false;
                        }
                        _model.AddRootNode(parentNode);
                    }
                }
            }
            catch (Exception ex)
            {
                APEnvironment.MessageService.Error(ex.Message, "GDSObjectEditorExceptionDuringTreeBuild", ex);
            }
            finally
            {
                // Expanded states are reapplied inside the update bracket after the model is
                // refilled, whether or not building failed.
                ReloadExpandedStates();
                _treeTableView.EndUpdate();
            }
        }

        private void _treeTableView_ColumnClick(object sender, ColumnClickEventArgs e)
        {
            // Sorts from the model's sentinel downward using the current direction, then flips the
            // direction, so the first click passes false.
            _treeTableView.Model.Sort(_treeTableView.Model.Sentinel, true, new ItemComparer(_treeTableView.Model as TreeTableModel, e.Column, _bSortAscending));
            _bSortAscending = !_bSortAscending;
        }

        /// <summary>
        /// Runs for every non-left mouse button. It opens the Input/Output/Clear menu only for a
        /// child row, while offline, with an up-to-date model, an unlocked variable and the
        /// direction column focused.
        /// </summary>
        private void RightClickOnColumn(object sender, MouseEventArgs e)
        {
            if (_onlineState.OnlineApplication != Guid.Empty)
            {
                return;
            }
            TreeTableViewNode viewNode = _treeTableView.GetNodeAt(e.X, e.Y);
            TreeTableNode modelNode = _treeTableView.GetModelNode(viewNode) as TreeTableNode;
            if (modelNode == null || viewNode == null)
            {
                return;
            }
            if (modelNode.Parent == null)
            {
                return;
            }
            if (!LanguageModelUpToDate)
            {
                return;
            }
            if (IsDirectionLocked(modelNode))
            {
                return;
            }
            int nColumnIndex;
            // Only the column index from the out parameter is used here.
            _treeTableView.GetFocusedNode(out nColumnIndex);
            // Only the direction column offers the menu.
            if (nColumnIndex == TreeTableViewIndex.INDEX_DIRECTION)
            {
                ContextMenuStrip contextMenu = new ContextMenuStrip();
                ToolStripMenuItem inputItem = new ToolStripMenuItem("Input");
                inputItem.Image = VeldaTra.Properties.Resources.VarInputSmall.ToBitmap();
                ToolStripMenuItem outputItem = new ToolStripMenuItem("Output");
                outputItem.Image = VeldaTra.Properties.Resources.VarOutputSmall.ToBitmap();
                ToolStripMenuItem clearItem = new ToolStripMenuItem("Clear");
                clearItem.Image = VeldaTra.Properties.Resources.delete_1;
                contextMenu.Items.Add(inputItem);
                contextMenu.Items.Add(outputItem);
                contextMenu.Items.Add(clearItem);
                inputItem.Click += ContextMenuDirection_InputClick;
                outputItem.Click += ContextMenuDirection_OutputClick;
                clearItem.Click += ContextMenuDirection_ClearClick;
                // Disposal is deferred with BeginInvoke, so the menu is not disposed while its own
                // Closed event is still running.
                contextMenu.Closed += (s, a) => BeginInvoke(new Action(contextMenu.Dispose));
                // MousePosition is in screen coordinates; PointToClient converts it to this
                // control so the menu opens at the cursor.
                contextMenu.Show(this, PointToClient(MousePosition));
            }
        }

        /// <summary>
        /// Finds the stored variable by the parent row's name and the child's OrgName and returns
        /// its DirectionLocked flag. If any lookup fails, it falls through to false, meaning
        /// unlocked. The finally block commits a writable copy even though nothing was changed.
        /// </summary>
        private bool IsDirectionLocked(TreeTableNode objectNode)
        {
            try
            {
                GDSObject gdsObject = GetObjectToModify().Object as GDSObject;
                return gdsObject.TreeTableParentChildrenList
                    .Find(entry => entry.ParentName == (objectNode.Parent as TreeTableNode)._item.Name)
                    .Children.Find(child => child.Variable.OrgName == objectNode._item.Name)
                    .Variable.DirectionLocked;
            }
            catch
            {
            }
            finally
            {
                if (_metaObject.IsToModify)
                {
                    APEnvironment.ObjectMgr.SetObject(_metaObject, true, this);
                }
            }
            return false;
        }

        /// <summary>
        /// Applies one direction to every selected child row, skipping root rows and locked
        /// variables. The view item and the stored variable change together, so the tree and the
        /// object stay in step.
        /// </summary>
        private void SetMultiselectDirection(VarDirection direction)
        {
            try
            {
                GDSIOObject ioObject = null;
                GDSObject gdsObject = GetObjectToModify().Object as GDSObject;
                _treeTableView.BeginUpdate();
                foreach (TreeTableViewNode viewNode in _treeTableView.SelectedNodes)
                {
                    TreeTableNode node = _treeTableView.GetModelNode(viewNode) as TreeTableNode;
                    if (node.Parent != null)
                    {
                        ioObject = gdsObject.TreeTableParentChildrenList
                            .Find(entry => entry.ParentName == (node.Parent as TreeTableNode)._item.Name)
                            .Children.Find(child => child.Variable.OrgName == node._item.Name);
                        if (!ioObject.Variable.DirectionLocked)
                        {
                            node._item.Direction = direction;
                            node._item.TextColor = GetTextColorForDirection(node._item.Direction);
                            ioObject.Variable.Direction = direction;
                            // Clearing to None also unchecks the row both in the view and in the
                            // stored object.
                            if (direction == VarDirection.None)
                            {
                                node._item.CheckState = CheckState.Unchecked;
                                ioObject.checkState = CheckState.Unchecked;
                            }
                        }
                    }
                }
            }
            catch
            {
            }
            finally
            {
                if (_metaObject.IsToModify)
                {
                    APEnvironment.ObjectMgr.SetObject(_metaObject, true, this);
                }
                _treeTableView.EndUpdate();
            }
        }

        private void ContextMenuDirection_InputClick(object sender, EventArgs e)
        {
            SetMultiselectDirection(VarDirection.Input);
        }

        private void ContextMenuDirection_OutputClick(object sender, EventArgs e)
        {
            SetMultiselectDirection(VarDirection.Output);
        }

        private void ContextMenuDirection_ClearClick(object sender, EventArgs e)
        {
            SetMultiselectDirection(VarDirection.None);
        }

        /// <summary>
        /// Handles a left click in the checkbox area of the name column. If the clicked row is
        /// selected, every selected row is toggled; otherwise only the clicked row is. Each child
        /// first takes the clicked row's state before setCheckedStateSync flips it, so a mixed
        /// selection ends uniform. Example: clicking an unchecked row checks all selected children.
        /// Root rows toggle their whole group, but only while no filter is active.
        /// </summary>
        private void _treeTableView_MouseDown(object sender, MouseEventArgs e)
        {
            // Non-left clicks only open the direction menu; the checkbox hit test below is for
            // left clicks.
            if (e.Button != MouseButtons.Left)
            {
                RightClickOnColumn(sender, e);
                return;
            }
            if (!LanguageModelUpToDate)
            {
                return;
            }
            if (_onlineState.OnlineApplication != Guid.Empty)
            {
                return;
            }
            TreeTableViewNode viewNode = _treeTableView.GetNodeAt(e.X, e.Y);
            TreeTableNode clickedNode = _treeTableView.GetModelNode(viewNode) as TreeTableNode;
            if (clickedNode == null)
            {
                return;
            }
            Rectangle cellBounds = viewNode.GetBounds(TreeTableViewIndex.INDEX_NAME, CellBoundsPortion.Label);
            // The hit area is the first 20 pixels of the label across the full row height.
            // Example: a label starting at x=40 accepts clicks from x=40 through x=59.
            Rectangle checkboxBounds = new Rectangle(cellBounds.X, cellBounds.Y, 20, cellBounds.Height);
            if (checkboxBounds.Contains(e.X, e.Y))
            {
                try
                {
                    _treeTableView.BeginUpdate();
                    Cursor = Cursors.WaitCursor;
                    // If no writable copy can be had, it stops before any change;
                    // GetObjectToModify has already shown the banner, and the finally block still
                    // restores the cursor.
                    if (GetObjectToModify() == null)
                    {
                        return;
                    }
                    LList<TreeTableNode> nodes = new LList<TreeTableNode>();
                    if (viewNode.Selected)
                    {
                        foreach (TreeTableViewNode selectedViewNode in _treeTableView.SelectedNodes)
                        {
                            TreeTableNode selectedNode = _treeTableView.GetModelNode(selectedViewNode) as TreeTableNode;
                            if (selectedNode != null)
                            {
                                nodes.Add(selectedNode);
                            }
                        }
                    }
                    else
                    {
                        nodes.Add(clickedNode);
                    }
                    GDSIOObject ioObject = null;
                    TreeTableParentChilds parentChilds = null;
                    GDSObject gdsObject = GetObjectToModify().Object as GDSObject;
                    // Captured once before the loop, because setCheckedStateSync changes the
                    // clicked node's own state while the loop runs.
                    CheckState clickedCheckState = clickedNode._item.CheckState;
                    foreach (TreeTableNode objNode in nodes)
                    {
                        if (objNode.Parent != null)
                        {
                            parentChilds = gdsObject.TreeTableParentChildrenList.Find(entry => entry.ParentName == (objNode.Parent as TreeTableNode)._item.Name);
                            ioObject = parentChilds.Children.Find(child => child.Variable.OrgName == objNode._item.Name);
                            ioObject.checkState = clickedCheckState;
                            setCheckedStateSync(false, parentChilds, objNode, ioObject);
                            // A checked child without a direction becomes Input, just as when its
                            // whole group is checked in setCheckedStateSync.
                            if (ioObject.Variable.Direction == VarDirection.None && ioObject.checkState == CheckState.Checked)
                            {
                                ioObject.Variable.Direction = VarDirection.Input;
                                objNode._item.Direction = VarDirection.Input;
                                objNode._item.TextColor = GetTextColorForDirection(VarDirection.Input);
                            }
                        }
                        else if (!ShowOnlyUnconfigured && !ShowOnlyConfigured)
                        {
                            // Root rows toggle their whole group through the bParent path.
                            parentChilds = gdsObject.TreeTableParentChildrenList.Find(entry => entry.ParentName == objNode._item.Name);
                            setCheckedStateSync(true, parentChilds, objNode, null);
                        }
                    }
                }
                catch (Exception ex)
                {
                    APEnvironment.MessageService.Error(ex.Message, "GDSObjectEditorExceptionDuringTTVMouseDown", ex);
                }
                finally
                {
                    if (_metaObject.IsToModify)
                    {
                        APEnvironment.ObjectMgr.SetObject(_metaObject, true, this);
                    }
                    Cursor = Cursors.Default;
                    _treeTableView.EndUpdate();
                }
            }
        }

        /// <summary>
        /// Toggles one row and keeps the stored entry, its children and the view items consistent.
        /// For a root: Unchecked or Indeterminate becomes Checked, and Checked becomes Unchecked,
        /// with every child following. For a child: its state flips, the parent takes the child's
        /// new state, then becomes Indeterminate if any sibling differs. Example: three children
        /// with one checked; checking a second sets the parent to Checked, then the third, still
        /// unchecked, turns it Indeterminate.
        /// </summary>
        private void setCheckedStateSync(bool bParent = false, TreeTableParentChilds parentChilds = null, TreeTableNode treeTableNode = null, GDSIOObject child = null)
        {
            if (parentChilds == null)
            {
                // Without a matching stored entry nothing changes.
                return;
            }
            if (bParent)
            {
                int nChildIndex;
                if (parentChilds.checkState == CheckState.Unchecked || parentChilds.checkState == CheckState.Indeterminate)
                {
                    parentChilds.checkState = CheckState.Checked;
                    treeTableNode._item.CheckState = parentChilds.checkState;
                    foreach (GDSIOObject ioObject in parentChilds.Children)
                    {
                        ioObject.checkState = CheckState.Checked;
                        // View children are looked up by name, as a column sort may have put them
                        // in another order. Every child must be shown, which is why the parent
                        // checkbox is disabled while a filter is active.
                        TreeTableNode childNode = Enumerable.Range(0, treeTableNode.ChildCount).Select(i => treeTableNode.GetChild(i) as TreeTableNode).First(node => node._item.Name == ioObject.Variable.OrgName);
                        // Children checked through their group with no direction become Input.
                        if (ioObject.Variable.Direction == VarDirection.None && ioObject.checkState == CheckState.Checked)
                        {
                            ioObject.Variable.Direction = VarDirection.Input;
                            childNode._item.Direction = VarDirection.Input;
                            childNode._item.TextColor = GetTextColorForDirection(VarDirection.Input);
                        }
                        childNode._item.CheckState = ioObject.checkState;
                    }
                }
                else if (parentChilds.checkState == CheckState.Checked)
                {
                    nChildIndex = 0;
                    parentChilds.checkState = CheckState.Unchecked;
                    treeTableNode._item.CheckState = parentChilds.checkState;
                    foreach (GDSIOObject ioObject in parentChilds.Children)
                    {
                        ioObject.checkState = CheckState.Unchecked;
                        (treeTableNode.GetChild(nChildIndex) as TreeTableNode)._item.CheckState = ioObject.checkState;
                        nChildIndex++;
                    }
                }
            }
            else if (child.checkState == CheckState.Unchecked)
            {
                child.checkState = CheckState.Checked;
                treeTableNode._item.CheckState = child.checkState;
                if (parentChilds.checkState == CheckState.Unchecked || parentChilds.checkState == CheckState.Indeterminate)
                {
                    parentChilds.checkState = CheckState.Checked;
                    (treeTableNode.Parent as TreeTableNode)._item.CheckState = parentChilds.checkState;
                }
                foreach (GDSIOObject sibling in parentChilds.Children)
                {
                    if (sibling.checkState == CheckState.Unchecked)
                    {
                        parentChilds.checkState = CheckState.Indeterminate;
                        (treeTableNode.Parent as TreeTableNode)._item.CheckState = parentChilds.checkState;
                    }
                }
            }
            else if (child.checkState == CheckState.Checked)
            {
                child.checkState = CheckState.Unchecked;
                treeTableNode._item.CheckState = child.checkState;
                if (parentChilds.checkState == CheckState.Checked || parentChilds.checkState == CheckState.Indeterminate)
                {
                    parentChilds.checkState = CheckState.Unchecked;
                    (treeTableNode.Parent as TreeTableNode)._item.CheckState = parentChilds.checkState;
                }
                foreach (GDSIOObject sibling in parentChilds.Children)
                {
                    if (sibling.checkState == CheckState.Checked)
                    {
                        parentChilds.checkState = CheckState.Indeterminate;
                        (treeTableNode.Parent as TreeTableNode)._item.CheckState = parentChilds.checkState;
                    }
                }
            }
        }

        private void _showUnconfiguredFromProjectToolStripButton_Click(object sender, EventArgs e)
        {
            // Turning this filter on also turns the configured-only filter off, both its flag and
            // its menu check mark. Turning it off leaves the other filter alone. The hint is
            // updated and the tree rebuilt either way.
            if (ShowOnlyUnconfigured)
            {
                ShowOnlyUnconfigured = false;
                _showUnconfiguredFromProjectToolStripButton.Image = VeldaTra.Properties.Resources.checkbox_unchecked;
            }
            else
            {
                ShowOnlyUnconfigured = true;
                _showUnconfiguredFromProjectToolStripButton.Image = VeldaTra.Properties.Resources.checkbox_checked;
                showOnlyConfiguredToolStripMenuItem.Image = VeldaTra.Properties.Resources.checkbox_unchecked;
                ShowOnlyConfigured = false;
                showOnlyConfiguredToolStripMenuItem.Checked = false;
            }
            CheckActiveFilters();
            UpdateTreeTableView();
        }

        private void showOnlyConfiguredToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // Mirrors the unconfigured filter handler with the roles swapped.
            if (ShowOnlyConfigured)
            {
                ShowOnlyConfigured = false;
                showOnlyConfiguredToolStripMenuItem.Image = VeldaTra.Properties.Resources.checkbox_unchecked;
            }
            else
            {
                ShowOnlyConfigured = true;
                showOnlyConfiguredToolStripMenuItem.Image = VeldaTra.Properties.Resources.checkbox_checked;
                _showUnconfiguredFromProjectToolStripButton.Image = VeldaTra.Properties.Resources.checkbox_unchecked;
                ShowOnlyUnconfigured = false;
                _showUnconfiguredFromProjectToolStripButton.Checked = false;
            }
            CheckActiveFilters();
            UpdateTreeTableView();
        }

        private void cbAutoExportOnBuild_CheckedChanged(object sender, EventArgs e)
        {
            try
            {
                GDSObject readObject = GetObjectToRead().Object as GDSObject;
                // Writes only when the checkbox differs from the stored flag. The finally block
                // still commits any writable copy already cached.
                if (readObject.ExportTicOnBuild != cbAutoExportOnBuild.Checked)
                {
                    GDSObject modifyObject = GetObjectToModify().Object as GDSObject;
                    if (cbAutoExportOnBuild.Checked)
                    {
                        modifyObject.ExportTicOnBuild = true;
                    }
                    else
                    {
                        modifyObject.ExportTicOnBuild = false;
                    }
                }
            }
            catch
            {
            }
            finally
            {
                if (_metaObject.IsToModify)
                {
                    APEnvironment.ObjectMgr.SetObject(_metaObject, true, this);
                }
            }
        }

        private void _treeTableView_AfterExpand(object sender, TreeTableViewEventArgs e)
        {
            // Expanded states are stored after every single expand and collapse.
            saveExpandedStates();
        }

        private void _treeTableView_AfterCollapse(object sender, TreeTableViewEventArgs e)
        {
            saveExpandedStates();
        }

        private void expandAllToolStripMenuItem_Click(object sender, EventArgs e)
        {
            _treeTableView.ExpandAll();
            // Stores the new states of all root rows after the bulk change.
            saveExpandedStates();
        }

        private void collapsAllToolStripMenuItem_Click(object sender, EventArgs e)
        {
            _treeTableView.CollapseAll();
            saveExpandedStates();
        }

        /// <summary>
        /// Cycles the direction of a child variable when the direction column is focused: None
        /// becomes Input, Input becomes Output and Output goes back to Input. A double-click
        /// therefore never clears a direction; clearing is done from the context menu. Nothing
        /// happens while the model is stale, while online or for a locked variable.
        /// </summary>
        private void _treeTableView_DoubleClicked(object sender, TreeTableViewMouseEventArgs args)
        {
            try
            {
                if (!LanguageModelUpToDate)
                {
                    return;
                }
                if (_onlineState.OnlineApplication != Guid.Empty)
                {
                    return;
                }
                _treeTableView.BeginUpdate();
                TreeTableNode objectNode = _treeTableView.GetModelNode(args.Node) as TreeTableNode;
                int nColumnIndex;
                _treeTableView.GetFocusedNode(out nColumnIndex);
                // Double-clicks outside the direction column change nothing.
                if (nColumnIndex == TreeTableViewIndex.INDEX_DIRECTION)
                {
                    GDSIOObject ioObject = null;
                    GDSObject gdsObject = GetObjectToModify().Object as GDSObject;
                    if (objectNode.Parent != null)
                    {
                        ioObject = gdsObject.TreeTableParentChildrenList
                            .Find(entry => entry.ParentName == (objectNode.Parent as TreeTableNode)._item.Name)
                            .Children.Find(child => child.Variable.OrgName == objectNode._item.Name);
                    }
                    if (ioObject.Variable.DirectionLocked)
                    {
                        return;
                    }
                    ioObject.Variable.Direction = GetNewDirection(ioObject.Variable.Direction);
                    objectNode._item.Direction = ioObject.Variable.Direction;
                    objectNode._item.TextColor = GetTextColorForDirection(objectNode._item.Direction);
                }
            }
            catch
            {
            }
            finally
            {
                if (_metaObject.IsToModify)
                {
                    APEnvironment.ObjectMgr.SetObject(_metaObject, true, this);
                }
                _treeTableView.EndUpdate();
            }
        }

        /// <summary>
        /// Values other than Input and Output get the normal colour, the same as None.
        /// </summary>
        private Color GetTextColorForDirection(VarDirection currentDirection)
        {
            switch (currentDirection)
            {
                case VarDirection.None:
                    return NodeColor.Normal;
                case VarDirection.Input:
                    return NodeColor.Input;
                case VarDirection.Output:
                    return NodeColor.Output;
                default:
                    return NodeColor.Normal;
            }
        }

        /// <summary>
        /// Any value outside the three handled ones maps to None.
        /// </summary>
        private VarDirection GetNewDirection(VarDirection currentDirection)
        {
            switch (currentDirection)
            {
                case VarDirection.None:
                    return VarDirection.Input;
                case VarDirection.Input:
                    return VarDirection.Output;
                case VarDirection.Output:
                    return VarDirection.Input;
                default:
                    return VarDirection.None;
            }
        }

        #endregion

        private void ShowNotImplementedWindow()
        {
            APEnvironment.MessageService.Information("Noch nicht implementiert", "Info");
        }

        private void _btnExport_Click(object sender, EventArgs e)
        {
            // Only raises the export event with true; the export itself is done by the subscribers
            // of GDSListEventManager.
            GDSListEventManager.RaiseAfterExportButton(true);
        }

        private void _btnTest_Click(object sender, EventArgs e)
        {
            object testObject = GetObjectToRead().Object;
        }

        /// <summary>
        /// The filter hint and its refresh button are shown exactly when either filter is on.
        /// </summary>
        private void CheckActiveFilters()
        {
            if (ShowOnlyUnconfigured || ShowOnlyConfigured)
            {
                _FiltersActiveHint.Visible = true;
            }
            else
            {
                _FiltersActiveHint.Visible = false;
            }
            if (ShowOnlyUnconfigured || ShowOnlyConfigured)
            {
                _btnFilterUnconfiguredRefresh.Visible = true;
                return;
            }
            _btnFilterUnconfiguredRefresh.Visible = false;
        }

        private void _btnHelp_Click(object sender, EventArgs e)
        {
            APEnvironment.MessageService.Information("Selecting and changing Direction only works when there is a valid build!\n\nDoubleclick on Direction to change Direction\n\nRightclick on Direction to change Direction (also works with multiple selection)\n\nSelect multiple rows and click on the checkbox to select/deselect multiple variables.", "Info");
        }

        private void _btnFilterUnconfiguredRefresh_Click(object sender, EventArgs e)
        {
            // Check and direction edits do not rebuild the tree, so rows that no longer match the
            // filter stay visible until this refresh.
            CheckActiveFilters();
            UpdateTreeTableView();
        }

        private void UpdateTreeTableViewIfNeeded()
        {
            // The flag is cleared whether or not a rebuild happened.
            if (ListNeedsUpdate)
            {
                UpdateTreeTableView();
            }
            ListNeedsUpdate = false;
        }

        private void GDSObjectEditor_Enter(object sender, EventArgs e)
        {
            // Deferred rebuilds requested by OnAfterCompile happen when the control is entered.
            UpdateTreeTableViewIfNeeded();
        }

        /// <summary>
        /// Same reset as after a project save: it empties the stored path and shows the default
        /// path derived from the project file.
        /// </summary>
        private void btnResetPathToDefault_Click(object sender, EventArgs e)
        {
            try
            {
                GDSObject gdsObject = GetObjectToModify().Object as GDSObject;
                gdsObject.TicExportPath = string.Empty;
                tbFolderPath.Text = System.IO.Path.GetDirectoryName(APEnvironment.Engine.Projects.PrimaryProject.Path) + "\\" + System.IO.Path.GetFileNameWithoutExtension(APEnvironment.Engine.Projects.PrimaryProject.Path);
            }
            catch
            {
            }
            finally
            {
                if (_metaObject.IsToModify)
                {
                    APEnvironment.ObjectMgr.SetObject(_metaObject, true, this);
                }
            }
        }

        protected override void Dispose(bool disposing)
        {
            // Releases the designer components before the base control disposes itself.
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary>
        /// Designer layout with two tabs: the tree, the three banners and the toolbar on the first,
        /// and the export settings on the second. The folder text box is read-only, so the path
        /// changes only through the folder dialog, the reset button or a project save. The refresh
        /// hint's build button shares the toolbar's build handler.
        /// </summary>
        private void InitializeComponent()
        {
            components = new Container();
            ComponentResourceManager resources = new ComponentResourceManager(typeof(GDSObjectEditor));
            folderBrowserDialog1 = new FolderBrowserDialog();
            tabPage2 = new TabPage();
            groupBox1 = new GroupBox();
            tableLayoutPanel1 = new TableLayoutPanel();
            tbFolderPath = new TextBox();
            btnSelectFolder = new Button();
            btnResetPathToDefault = new Button();
            label1 = new Label();
            cbAutoExportOnBuild = new CheckBox();
            miniToolStrip = new ToolStrip();
            tabControl1 = new TabControl();
            tabPage1 = new TabPage();
            _treeTableView = new TreeTableView();
            _FiltersActiveHint = new TableLayoutPanel();
            _btnFilterUnconfiguredRefresh = new Button();
            _FiltersActiveMessage = new Button();
            _lblGDSObjectNotWriteable = new TableLayoutPanel();
            _lblGDSObjectObjectNotWriteableButton = new Button();
            _lblGDSObjectNotWriteableText = new Button();
            _lblRefreshHint = new TableLayoutPanel();
            _lblRefreshHintBuildButton = new Button();
            _lblRefreshHintText = new Button();
            _lblRefreshHintDetailsButton = new Button();
            _topToolStrip = new ToolStrip();
            _viewToolStripButton = new ToolStripDropDownButton();
            _showUnconfiguredFromProjectToolStripButton = new ToolStripMenuItem();
            showOnlyConfiguredToolStripMenuItem = new ToolStripMenuItem();
            toolStripSeparator1 = new ToolStripSeparator();
            _BuildToolStripButton = new ToolStripButton();
            toolStripSeparator2 = new ToolStripSeparator();
            _btnExport = new ToolStripButton();
            toolStripSeparator4 = new ToolStripSeparator();
            _toolsToolStripDropDownButton1 = new ToolStripDropDownButton();
            collapsAllToolStripMenuItem = new ToolStripMenuItem();
            expandAllToolStripMenuItem = new ToolStripMenuItem();
            toolStripSeparator3 = new ToolStripSeparator();
            _btnHelp = new ToolStripButton();
            _btnTest = new ToolStripButton();
            tabPage2.SuspendLayout();
            groupBox1.SuspendLayout();
            tableLayoutPanel1.SuspendLayout();
            tabControl1.SuspendLayout();
            tabPage1.SuspendLayout();
            _FiltersActiveHint.SuspendLayout();
            _lblGDSObjectNotWriteable.SuspendLayout();
            _lblRefreshHint.SuspendLayout();
            _topToolStrip.SuspendLayout();
            SuspendLayout();
            // 
            // tabPage2
            // 
            tabPage2.Controls.Add(groupBox1);
            resources.ApplyResources(tabPage2, "tabPage2");
            tabPage2.Name = "tabPage2";
            tabPage2.UseVisualStyleBackColor = true;
            // 
            // groupBox1
            // 
            groupBox1.Controls.Add(tableLayoutPanel1);
            groupBox1.Controls.Add(label1);
            groupBox1.Controls.Add(cbAutoExportOnBuild);
            resources.ApplyResources(groupBox1, "groupBox1");
            groupBox1.Name = "groupBox1";
            groupBox1.TabStop = false;
            // 
            // tableLayoutPanel1
            // 
            resources.ApplyResources(tableLayoutPanel1, "tableLayoutPanel1");
            tableLayoutPanel1.Controls.Add(tbFolderPath, 0, 0);
            tableLayoutPanel1.Controls.Add(btnSelectFolder, 1, 0);
            tableLayoutPanel1.Controls.Add(btnResetPathToDefault, 2, 0);
            tableLayoutPanel1.Name = "tableLayoutPanel1";
            // 
            // tbFolderPath
            // 
            resources.ApplyResources(tbFolderPath, "tbFolderPath");
            tbFolderPath.Name = "tbFolderPath";
            tbFolderPath.ReadOnly = true;
            // 
            // btnSelectFolder
            // 
            resources.ApplyResources(btnSelectFolder, "btnSelectFolder");
            btnSelectFolder.Name = "btnSelectFolder";
            btnSelectFolder.UseVisualStyleBackColor = true;
            btnSelectFolder.Click += new EventHandler(btnSelectFolder_Click);
            // 
            // btnResetPathToDefault
            // 
            resources.ApplyResources(btnResetPathToDefault, "btnResetPathToDefault");
            btnResetPathToDefault.Name = "btnResetPathToDefault";
            btnResetPathToDefault.UseVisualStyleBackColor = true;
            btnResetPathToDefault.Click += new EventHandler(btnResetPathToDefault_Click);
            // 
            // label1
            // 
            resources.ApplyResources(label1, "label1");
            label1.Name = "label1";
            // 
            // cbAutoExportOnBuild
            // 
            resources.ApplyResources(cbAutoExportOnBuild, "cbAutoExportOnBuild");
            cbAutoExportOnBuild.Name = "cbAutoExportOnBuild";
            cbAutoExportOnBuild.UseVisualStyleBackColor = true;
            cbAutoExportOnBuild.CheckedChanged += new EventHandler(cbAutoExportOnBuild_CheckedChanged);
            // 
            // miniToolStrip
            // 
            miniToolStrip.AccessibleRole = AccessibleRole.ButtonDropDown;
            miniToolStrip.CanOverflow = false;
            resources.ApplyResources(miniToolStrip, "miniToolStrip");
            miniToolStrip.GripStyle = ToolStripGripStyle.Hidden;
            miniToolStrip.ImageScalingSize = new Size(20, 20);
            miniToolStrip.Name = "miniToolStrip";
            // 
            // tabControl1
            // 
            resources.ApplyResources(tabControl1, "tabControl1");
            tabControl1.Controls.Add(tabPage1);
            tabControl1.Controls.Add(tabPage2);
            tabControl1.Multiline = true;
            tabControl1.Name = "tabControl1";
            tabControl1.SelectedIndex = 0;
            // 
            // tabPage1
            // 
            tabPage1.Controls.Add(_treeTableView);
            tabPage1.Controls.Add(_FiltersActiveHint);
            tabPage1.Controls.Add(_lblGDSObjectNotWriteable);
            tabPage1.Controls.Add(_lblRefreshHint);
            tabPage1.Controls.Add(_topToolStrip);
            resources.ApplyResources(tabPage1, "tabPage1");
            tabPage1.Name = "tabPage1";
            tabPage1.UseVisualStyleBackColor = true;
            // 
            // _treeTableView
            // 
            _treeTableView.AllowColumnReorder = false;
            _treeTableView.AutoRestoreSelection = false;
            _treeTableView.BackColor = SystemColors.Window;
            _treeTableView.BorderStyle = BorderStyle.Fixed3D;
            resources.ApplyResources(_treeTableView, "_treeTableView");
            _treeTableView.DoNotShrinkColumnsAutomatically = true;
            _treeTableView.ForceFocusOnClick = true;
            _treeTableView.GridLines = false;
            _treeTableView.HeaderStyle = ColumnHeaderStyle.Nonclickable;
            _treeTableView.HideSelection = false;
            _treeTableView.ImmediateEdit = true;
            _treeTableView.Indent = 20;
            _treeTableView.KeepColumnWidthsAdjusted = true;
            _treeTableView.Model = null;
            _treeTableView.MultiSelect = true;
            _treeTableView.Name = "_treeTableView";
            _treeTableView.NoSearchStrings = false;
            _treeTableView.OnlyWhenFocused = false;
            _treeTableView.OpenEditOnDblClk = false;
            _treeTableView.ReadOnly = false;
            _treeTableView.Scrollable = true;
            _treeTableView.ShowLines = true;
            _treeTableView.ShowPlusMinus = true;
            _treeTableView.ShowRootLines = true;
            _treeTableView.ToggleOnDblClk = false;
            _treeTableView.AfterCollapse += new TreeTableViewEventHandler(_treeTableView_AfterCollapse);
            _treeTableView.AfterExpand += new TreeTableViewEventHandler(_treeTableView_AfterExpand);
            _treeTableView.ColumnClick += new ColumnClickEventHandler(_treeTableView_ColumnClick);
            _treeTableView.ColumnWidthChanged += new EventHandler(OnTreeTableViewColumnWidthChanged);
            _treeTableView.ColumnWidthChanging += new ColumnWidthChangingEventHandler(OnTreeTableViewColumnWidthChanging);
            _treeTableView.DoubleClicked += new TreeTableViewMouseEventHandler(_treeTableView_DoubleClicked);
            _treeTableView.SizeChanged += new EventHandler(OnTreeTableViewSizeChanged);
            _treeTableView.MouseDown += new MouseEventHandler(_treeTableView_MouseDown);
            // 
            // _FiltersActiveHint
            // 
            resources.ApplyResources(_FiltersActiveHint, "_FiltersActiveHint");
            _FiltersActiveHint.Controls.Add(_btnFilterUnconfiguredRefresh, 0, 0);
            _FiltersActiveHint.Controls.Add(_FiltersActiveMessage, 0, 0);
            _FiltersActiveHint.Name = "_FiltersActiveHint";
            // 
            // _btnFilterUnconfiguredRefresh
            // 
            resources.ApplyResources(_btnFilterUnconfiguredRefresh, "_btnFilterUnconfiguredRefresh");
            _btnFilterUnconfiguredRefresh.Name = "_btnFilterUnconfiguredRefresh";
            _btnFilterUnconfiguredRefresh.UseVisualStyleBackColor = true;
            _btnFilterUnconfiguredRefresh.Click += new EventHandler(_btnFilterUnconfiguredRefresh_Click);
            // 
            // _FiltersActiveMessage
            // 
            resources.ApplyResources(_FiltersActiveMessage, "_FiltersActiveMessage");
            _FiltersActiveMessage.BackColor = SystemColors.Control;
            _FiltersActiveMessage.FlatAppearance.BorderSize = 0;
            _FiltersActiveMessage.Image = VeldaTra.Properties.Resources.info;
            _FiltersActiveMessage.Name = "_FiltersActiveMessage";
            _FiltersActiveMessage.UseVisualStyleBackColor = false;
            // 
            // _lblGDSObjectNotWriteable
            // 
            resources.ApplyResources(_lblGDSObjectNotWriteable, "_lblGDSObjectNotWriteable");
            _lblGDSObjectNotWriteable.Controls.Add(_lblGDSObjectObjectNotWriteableButton, 1, 0);
            _lblGDSObjectNotWriteable.Controls.Add(_lblGDSObjectNotWriteableText, 0, 0);
            _lblGDSObjectNotWriteable.Name = "_lblGDSObjectNotWriteable";
            // 
            // _lblGDSObjectObjectNotWriteableButton
            // 
            resources.ApplyResources(_lblGDSObjectObjectNotWriteableButton, "_lblGDSObjectObjectNotWriteableButton");
            _lblGDSObjectObjectNotWriteableButton.Name = "_lblGDSObjectObjectNotWriteableButton";
            _lblGDSObjectObjectNotWriteableButton.UseVisualStyleBackColor = true;
            // 
            // _lblGDSObjectNotWriteableText
            // 
            resources.ApplyResources(_lblGDSObjectNotWriteableText, "_lblGDSObjectNotWriteableText");
            _lblGDSObjectNotWriteableText.BackColor = SystemColors.Control;
            _lblGDSObjectNotWriteableText.FlatAppearance.BorderSize = 0;
            _lblGDSObjectNotWriteableText.Name = "_lblGDSObjectNotWriteableText";
            _lblGDSObjectNotWriteableText.UseVisualStyleBackColor = false;
            // 
            // _lblRefreshHint
            // 
            resources.ApplyResources(_lblRefreshHint, "_lblRefreshHint");
            _lblRefreshHint.Controls.Add(_lblRefreshHintBuildButton, 0, 0);
            _lblRefreshHint.Controls.Add(_lblRefreshHintText, 0, 0);
            _lblRefreshHint.Controls.Add(_lblRefreshHintDetailsButton, 2, 0);
            _lblRefreshHint.Name = "_lblRefreshHint";
            // 
            // _lblRefreshHintBuildButton
            // 
            resources.ApplyResources(_lblRefreshHintBuildButton, "_lblRefreshHintBuildButton");
            _lblRefreshHintBuildButton.Name = "_lblRefreshHintBuildButton";
            _lblRefreshHintBuildButton.UseVisualStyleBackColor = true;
            _lblRefreshHintBuildButton.Click += new EventHandler(_BuildToolStripButton_Click);
            // 
            // _lblRefreshHintText
            // 
            resources.ApplyResources(_lblRefreshHintText, "_lblRefreshHintText");
            _lblRefreshHintText.BackColor = SystemColors.Control;
            _lblRefreshHintText.FlatAppearance.BorderSize = 0;
            _lblRefreshHintText.Name = "_lblRefreshHintText";
            _lblRefreshHintText.UseVisualStyleBackColor = false;
            // 
            // _lblRefreshHintDetailsButton
            // 
            resources.ApplyResources(_lblRefreshHintDetailsButton, "_lblRefreshHintDetailsButton");
            _lblRefreshHintDetailsButton.Name = "_lblRefreshHintDetailsButton";
            _lblRefreshHintDetailsButton.UseVisualStyleBackColor = true;
            _lblRefreshHintDetailsButton.Click += new EventHandler(_lblRefreshHintDetailsButton_Click);
            // 
            // _topToolStrip
            // 
            resources.ApplyResources(_topToolStrip, "_topToolStrip");
            _topToolStrip.ImageScalingSize = new Size(20, 20);
            _topToolStrip.Items.AddRange(new ToolStripItem[] {
                _viewToolStripButton,
                toolStripSeparator1,
                _BuildToolStripButton,
                toolStripSeparator2,
                _btnExport,
                toolStripSeparator4,
                _toolsToolStripDropDownButton1,
                toolStripSeparator3,
                _btnHelp,
                _btnTest});
            _topToolStrip.Name = "_topToolStrip";
            // 
            // _viewToolStripButton
            // 
            _viewToolStripButton.DropDownItems.AddRange(new ToolStripItem[] {
                _showUnconfiguredFromProjectToolStripButton,
                showOnlyConfiguredToolStripMenuItem});
            _viewToolStripButton.Image = VeldaTra.Properties.Resources.ShowAll;
            resources.ApplyResources(_viewToolStripButton, "_viewToolStripButton");
            _viewToolStripButton.Name = "_viewToolStripButton";
            // 
            // _showUnconfiguredFromProjectToolStripButton
            // 
            _showUnconfiguredFromProjectToolStripButton.CheckOnClick = true;
            _showUnconfiguredFromProjectToolStripButton.Image = VeldaTra.Properties.Resources.checkbox_unchecked;
            _showUnconfiguredFromProjectToolStripButton.Name = "_showUnconfiguredFromProjectToolStripButton";
            resources.ApplyResources(_showUnconfiguredFromProjectToolStripButton, "_showUnconfiguredFromProjectToolStripButton");
            _showUnconfiguredFromProjectToolStripButton.Click += new EventHandler(_showUnconfiguredFromProjectToolStripButton_Click);
            // 
            // showOnlyConfiguredToolStripMenuItem
            // 
            showOnlyConfiguredToolStripMenuItem.CheckOnClick = true;
            showOnlyConfiguredToolStripMenuItem.Image = VeldaTra.Properties.Resources.checkbox_unchecked;
            showOnlyConfiguredToolStripMenuItem.Name = "showOnlyConfiguredToolStripMenuItem";
            resources.ApplyResources(showOnlyConfiguredToolStripMenuItem, "showOnlyConfiguredToolStripMenuItem");
            showOnlyConfiguredToolStripMenuItem.Click += new EventHandler(showOnlyConfiguredToolStripMenuItem_Click);
            // 
            // toolStripSeparator1
            // 
            toolStripSeparator1.Name = "toolStripSeparator1";
            resources.ApplyResources(toolStripSeparator1, "toolStripSeparator1");
            // 
            // _BuildToolStripButton
            // 
            resources.ApplyResources(_BuildToolStripButton, "_BuildToolStripButton");
            _BuildToolStripButton.Name = "_BuildToolStripButton";
            _BuildToolStripButton.Click += new EventHandler(_BuildToolStripButton_Click);
            // 
            // toolStripSeparator2
            // 
            toolStripSeparator2.Name = "toolStripSeparator2";
            resources.ApplyResources(toolStripSeparator2, "toolStripSeparator2");
            // 
            // _btnExport
            // 
            _btnExport.Image = VeldaTra.Properties.Resources.Export;
            resources.ApplyResources(_btnExport, "_btnExport");
            _btnExport.Name = "_btnExport";
            _btnExport.Click += new EventHandler(_btnExport_Click);
            // 
            // toolStripSeparator4
            // 
            toolStripSeparator4.Name = "toolStripSeparator4";
            resources.ApplyResources(toolStripSeparator4, "toolStripSeparator4");
            // 
            // _toolsToolStripDropDownButton1
            // 
            _toolsToolStripDropDownButton1.DisplayStyle = ToolStripItemDisplayStyle.Text;
            _toolsToolStripDropDownButton1.DropDownItems.AddRange(new ToolStripItem[] {
                collapsAllToolStripMenuItem,
                expandAllToolStripMenuItem});
            resources.ApplyResources(_toolsToolStripDropDownButton1, "_toolsToolStripDropDownButton1");
            _toolsToolStripDropDownButton1.Name = "_toolsToolStripDropDownButton1";
            // 
            // collapsAllToolStripMenuItem
            // 
            collapsAllToolStripMenuItem.Image = VeldaTra.Properties.Resources.delete_1;
            collapsAllToolStripMenuItem.Name = "collapsAllToolStripMenuItem";
            resources.ApplyResources(collapsAllToolStripMenuItem, "collapsAllToolStripMenuItem");
            collapsAllToolStripMenuItem.Click += new EventHandler(collapsAllToolStripMenuItem_Click);
            // 
            // expandAllToolStripMenuItem
            // 
            expandAllToolStripMenuItem.Image = VeldaTra.Properties.Resources.Add;
            expandAllToolStripMenuItem.Name = "expandAllToolStripMenuItem";
            resources.ApplyResources(expandAllToolStripMenuItem, "expandAllToolStripMenuItem");
            expandAllToolStripMenuItem.Click += new EventHandler(expandAllToolStripMenuItem_Click);
            // 
            // toolStripSeparator3
            // 
            toolStripSeparator3.Name = "toolStripSeparator3";
            resources.ApplyResources(toolStripSeparator3, "toolStripSeparator3");
            // 
            // _btnHelp
            // 
            _btnHelp.Image = VeldaTra.Properties.Resources.info;
            resources.ApplyResources(_btnHelp, "_btnHelp");
            _btnHelp.Name = "_btnHelp";
            _btnHelp.Click += new EventHandler(_btnHelp_Click);
            // 
            // _btnTest
            // 
            _btnTest.Image = VeldaTra.Properties.Resources.info;
            resources.ApplyResources(_btnTest, "_btnTest");
            _btnTest.Name = "_btnTest";
            _btnTest.Click += new EventHandler(_btnTest_Click);
            // 
            // GDSObjectEditor
            // 
            resources.ApplyResources(this, "$this");
            AutoScaleMode = AutoScaleMode.Font;
            Controls.Add(tabControl1);
            Name = "GDSObjectEditor";
            Enter += new EventHandler(GDSObjectEditor_Enter);
            tabPage2.ResumeLayout(false);
            groupBox1.ResumeLayout(false);
            groupBox1.PerformLayout();
            tableLayoutPanel1.ResumeLayout(false);
            tableLayoutPanel1.PerformLayout();
            tabControl1.ResumeLayout(false);
            tabPage1.ResumeLayout(false);
            tabPage1.PerformLayout();
            _FiltersActiveHint.ResumeLayout(false);
            _FiltersActiveHint.PerformLayout();
            _lblGDSObjectNotWriteable.ResumeLayout(false);
            _lblGDSObjectNotWriteable.PerformLayout();
            _lblRefreshHint.ResumeLayout(false);
            _lblRefreshHint.PerformLayout();
            _topToolStrip.ResumeLayout(false);
            _topToolStrip.PerformLayout();
            ResumeLayout(false);
        }

        #endregion
    }
}
