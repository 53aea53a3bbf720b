// Stand-in for the host IDE's API: declared from the plug-in's calls.
// The host's plain editor of a program or variable list: declaration pane (and ST code), stored when a pane loses focus.
namespace HostStandIn
{
    using System;
    using System.Drawing;
    using System.Linq;
    using System.Windows.Forms;
    using _3S.CoDeSys.Core.Objects;
    using _3S.CoDeSys.Core.Views;
    using _3S.CoDeSys.GVLObject;
    using _3S.CoDeSys.ImplementationObject;
    using _3S.CoDeSys.POUObject;
    using _3S.CoDeSys.STObject;
    using _3S.CoDeSys.TabularDeclarationEditor;
    using _3S.CoDeSys.VarDeclObject;

    public class DeclarationPane : TextBox, ISwitchableDeclarationEditor2
    {
    }

    public class DeclarationEditorView : Panel, IEditorView, IEditor
    {
        private TextBox[] _panes = new TextBox[0];

        public IEditor Editor
        {
            get { return this; }
        }

        public Control Control
        {
            get { return this; }
        }

        public Control[] Panes
        {
            get { return _panes; }
        }

        public string Caption
        {
            get { return GetObjectToRead().Name; }
        }

        public string Description
        {
            get { return Caption; }
        }

        public Icon SmallIcon
        {
            get { return null; }
        }

        public Icon LargeIcon
        {
            get { return null; }
        }

        public DockingPosition DefaultDockingPosition
        {
            get { return DockingPosition.Float; }
        }

        public DockingPosition PossibleDockingPositions
        {
            get { return DockingPosition.Float; }
        }

        public int ProjectHandle { get; private set; }

        public Guid ObjectGuid { get; private set; }

        public void SetObject(int nProjectHandle, Guid objectGuid)
        {
            ProjectHandle = nProjectHandle;
            ObjectGuid = objectGuid;
            _panes = new TextBox[] { new DeclarationPane(), new TextBox() }.Take(GetObjectToRead().Object is IPOUObject ? 2 : 1).ToArray();
            Controls.Clear();
            foreach (TextBox pane in Enumerable.Reverse(_panes))
            {
                pane.Multiline = true;
                pane.ScrollBars = ScrollBars.Both;
                pane.Font = new Font(FontFamily.GenericMonospace, 10);
                pane.Dock = pane == _panes.Last() ? DockStyle.Fill : DockStyle.Top;
                pane.Height = 260;
                pane.Leave += (s, e) => Save(true);
                Controls.Add(pane);
            }
            Reload();
        }

        public IMetaObject GetObjectToRead()
        {
            return Host.Get<IObjectManager8>().GetObjectToRead(ProjectHandle, ObjectGuid);
        }

        public IMetaObject GetObjectToModify()
        {
            return Host.Get<IObjectManager8>().GetObjectToModify(ProjectHandle, ObjectGuid);
        }

        public void Reload()
        {
            for (int i = 0; i < _panes.Length; i++)
            {
                _panes[i].Text = Document(GetObjectToRead().Object, i).Text.Replace("\r\n", "\n").Replace("\n", Environment.NewLine);
                _panes[i].Modified = false;
            }
        }

        /// <summary>Stores the panes' texts if any was edited.</summary>
        public void Save(bool bCommit)
        {
            if (!_panes.Any(p => p.Modified))
            {
                return;
            }
            IMetaObject metaObject = GetObjectToModify();
            for (int i = 0; i < _panes.Length; i++)
            {
                Document(metaObject.Object, i).Text = _panes[i].Text.Replace("\r\n", "\n");
                _panes[i].Modified = false;
            }
            Host.Get<IObjectManager8>().SetObject(metaObject, bCommit, this);
        }

        private static ITextDocument Document(IObject obj, int nPane)
        {
            var pou = obj as IPOUObject;
            if (nPane == 1)
            {
                return ((ISTImplementationObject)pou.Implementation).TextDocument;
            }
            return ((ITextVarDeclObject)(pou?.Interface ?? ((IGVLObject)obj).Interface)).TextDocument;
        }

        public bool CanExecuteStandardCommand(Guid commandGuid)
        {
            return false;
        }

        public void ExecuteStandardCommand(Guid commandGuid)
        {
        }

        /// <summary>
        /// Marking and selecting do nothing in this stub, whereas the host's editor view marks or
        /// selects text at the given position. Below, GetSelection always reports position 0 with
        /// length 0, and ComparePositions calls any two positions equal.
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
    }
}
