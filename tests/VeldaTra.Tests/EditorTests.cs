namespace VeldaTra.Tests
{
    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using System.Linq;
    using System.Reflection;
    using System.Windows.Forms;
    using _3S.CoDeSys.Controls.Controls;
    using _3S.CoDeSys.Core.Objects;
    using _3S.CoDeSys.Core.Online;
    using _3S.CoDeSys.GVLObject;
    using _3S.CoDeSys.VarDeclObject;
    using HostStandIn;
    using VeldaTra.GDS_Object;
    using Xunit;

    /// <summary>
    /// The GDS editor in a window, driven through its tree table with the mouse and through its menu items.
    /// </summary>
    public class EditorTests : IDisposable
    {
        /// <summary>
        /// Used both for the editor's private fields and handlers and for Control's protected
        /// OnMouse methods, which reflection also counts as non-public.
        /// </summary>
        private const BindingFlags Private = BindingFlags.NonPublic | BindingFlags.Instance;
        private readonly SampleProject _sample = TestHost.NewProject();
        private readonly Guid _gdsGuid;
        /// <summary>
        /// Replaced by each call to Open; Dispose releases the last one.
        /// </summary>
        private Form _form;
        private GDSObjectEditor _editor;

        public EditorTests()
        {
            _gdsGuid = APEnvironment.ObjectMgr.AddObject(_sample.Handle, _sample.ApplicationGuid, Guid.Empty, new GDSObject(), "GDS", -1);
            ((LanguageModelManager)APEnvironment.LanguageModelMgr).Compile(_sample.ApplicationGuid);
            Open();
        }

        public void Dispose()
        {
            // Disposing the form also disposes the editor it contains.
            _form.Dispose();
        }

        private TreeTableView View => Field<TreeTableView>("_treeTableView");

        /// <summary>
        /// GetField gives null for an unknown name, so a misspelt name ends in a
        /// NullReferenceException at GetValue.
        /// </summary>
        private T Field<T>(string stName) => (T)typeof(GDSObjectEditor).GetField(stName, Private).GetValue(_editor);

        /// <summary>As the example opens it: the factory's view, set to the object, announced to a frame without a window.</summary>
        private void Open()
        {
            // Needed when a test calls Open a second time; on the first call there is no form yet.
            _form?.Dispose();
            ((Engine)APEnvironment.Engine).StartUI(null);
            _editor = (GDSObjectEditor)new GDSObjectEditorFactory().Create();
            _editor.Dock = DockStyle.Fill;
            // The object is set before the view is announced to the frame.
            _editor.SetObject(_sample.Handle, _gdsGuid);
            ((HostStandIn.Frame)APEnvironment.Engine.Frame).OpenView(_editor);
            _form = new Form { Width = 1000, Height = 800 };
            _form.Show();
            _form.Controls.Add(_editor);
            // Processes the pending window messages so the view is laid out and its rows have
            // bounds before any test reads them.
            Application.DoEvents();
            // Expanding every parent makes all variable rows visible, which Rows depends on.
            Menu("expandAllToolStripMenuItem");
        }

        private void Handler(string stName)
        {
            // Suits only handlers of the form (object, EventArgs); they receive a null sender.
            typeof(GDSObjectEditor).GetMethod(stName, Private).Invoke(_editor, new object[] { null, EventArgs.Empty });
        }

        private void Menu(string stItem)
        {
            Field<ToolStripItem>(stItem).PerformClick();
            Application.DoEvents();
        }

        private TreeTableParentChilds StoredParent(string stName)
        {
            // Reads the stored object, not the editor's copy, so assertions see only what the
            // editor actually saved.
            GDSObject gds = (GDSObject)APEnvironment.ObjectMgr.GetObjectToRead(_sample.Handle, _gdsGuid).Object;
            return gds.TreeTableParentChildrenList.Single(parent => parent.ParentName == stName);
        }

        /// <summary>
        /// The parent is the text before the first dot: "GVL.bEnable" gives parent "GVL" and child
        /// port "GVL.bEnable".
        /// </summary>
        private GDSIOObject Stored(string stPort) => StoredParent(stPort.Split('.')[0]).Children.Single(child => child.PortName == stPort);

        private List<TreeTableViewNode> Rows()
        {
            var rows = new List<TreeTableViewNode>();
            // Probes every pixel row at x = 5 and keeps each node once, in top-to-bottom order.
            // Rows outside the visible height are missed, and GetNodeAt gives null where no row is
            // drawn.
            for (int y = 0; y < View.Height; y++)
            {
                TreeTableViewNode node = View.GetNodeAt(5, y);
                if (node != null && !rows.Contains(node))
                {
                    rows.Add(node);
                }
            }
            return rows;
        }

        private static TreeTableStructure Item(TreeTableViewNode node) => (TreeTableStructure)node.CellValues[0];

        /// <summary>
        /// Single throws when no visible row, or more than one visible row, has this name.
        /// </summary>
        private TreeTableViewNode Row(string stName) => Rows().Single(node => Item(node).Name == stName);

        private void Mouse(string stEvent, MouseButtons button, int nClicks, Point p)
        {
            // Calls the view's handler directly, bypassing window messages and the mouse's real
            // position.
            typeof(Control).GetMethod("OnMouse" + stEvent, Private).Invoke(View, new object[] { new MouseEventArgs(button, nClicks, p.X, p.Y, 0) });
        }

        private void Click(string stRow, int nColumn, MouseButtons button = MouseButtons.Left, int nClicks = 1)
        {
            // The point lies 5 pixels inside the cell's left edge, halfway down. A cell at (100,
            // 40) that is 18 high gives (105, 49).
            Rectangle cell = Row(stRow).GetBounds(nColumn, CellBoundsPortion.Bounds);
            Point p = new Point(cell.X + 5, cell.Y + cell.Height / 2);
            // Sends a down and an up for each click with click counts 1, 2 and so on. A
            // DoubleClick follows only when nClicks is 2.
            for (int i = 1; i <= nClicks; i++)
            {
                Mouse("Down", button, i, p);
                Mouse("Up", button, i, p);
            }
            if (nClicks == 2)
            {
                Mouse("DoubleClick", button, 2, p);
            }
            Application.DoEvents();
        }

        /// <summary>Replaces nSpeed's declaration in GVL, stores it for another party and lets the editor see it is outdated.</summary>
        private void ChangeGvl(string stDeclaration)
        {
            IMetaObject gvl = APEnvironment.ObjectMgr.GetObjectToModify(_sample.Handle, _sample.GvlGuid);
            ITextVarDeclObject declaration = (ITextVarDeclObject)((IGVLObject)gvl.Object).Interface;
            declaration.TextDocument.Text = declaration.TextDocument.Text.Replace("nSpeed : INT;", stDeclaration);
            APEnvironment.ObjectMgr.SetObject(gvl, true, null);
            // Runs the idle check at once so the editor marks itself outdated without waiting for
            // the application to go idle.
            Handler("CheckLanguageModelUpToDateWhileIdle");
        }

        [Fact]
        public void CheckingChildren_MakesTheParentIndeterminateThenChecked()
        {
            string[] astChildren = StoredParent("GVL").Children.Select(child => child.Variable.OrgName).ToArray();
            // Checking the first child gives an indeterminate parent only while GVL has at least
            // two children.
            Click(astChildren[0], 0);
            Assert.Equal(CheckState.Indeterminate, StoredParent("GVL").checkState);
            Assert.Equal(CheckState.Indeterminate, Item(Row("GVL")).CheckState);
            foreach (string stChild in astChildren.Skip(1))
            {
                Click(stChild, 0);
            }
            // After all children are checked, the parent is checked both in the stored object and
            // in the row.
            Assert.Equal(CheckState.Checked, StoredParent("GVL").checkState);
            Assert.Equal(CheckState.Checked, Item(Row("GVL")).CheckState);
        }

        [Fact]
        public void CheckingAVariableOrASortedParent_GivesThoseWithoutDirectionInput()
        {
            Click("bEnable", 0);
            // A newly checked variable that had no direction is stored as Input.
            Assert.Equal(new object[] { CheckState.Checked, VarDirection.Input }, new object[] { Stored("GVL.bEnable").checkState, Stored("GVL.bEnable").Variable.Direction });
            Assert.Equal(VarDirection.Input, Item(Row("bEnable")).Direction);

            // Two double clicks on nSpeed's direction cell give it a direction other than None
            // before the parent is checked.
            Click("nSpeed", 1, MouseButtons.Left, 2);
            Click("nSpeed", 1, MouseButtons.Left, 2);
            Mouse("Down", MouseButtons.Left, 1, new Point(20, 2));
            Mouse("Up", MouseButtons.Left, 1, new Point(20, 2));
            Click("GVL", 0);
            // The assertions compare name-prefixed strings, so a failure names the child whose
            // stored and shown directions differ.
            Assert.All(StoredParent("GVL").Children, child => Assert.Equal(child.Variable.OrgName + ":" + child.Variable.Direction, child.Variable.OrgName + ":" + Item(Row(child.Variable.OrgName)).Direction));
        }

        [Fact]
        public void DoubleClickOnDirection_CyclesNoneInputOutputInput()
        {
            // Starts from the stored direction; each double click adds the next one. The expected
            // list shows that Output goes back to Input, not to None.
            var directions = new List<VarDirection> { Stored("GVL.nSpeed").Variable.Direction };
            for (int i = 0; i < 3; i++)
            {
                Click("nSpeed", 1, MouseButtons.Left, 2);
                directions.Add(Stored("GVL.nSpeed").Variable.Direction);
            }
            Assert.Equal(new[] { VarDirection.None, VarDirection.Input, VarDirection.Output, VarDirection.Input }, directions.ToArray());
            Assert.Equal(VarDirection.Input, Item(Row("nSpeed")).Direction);
        }

        [Fact]
        public void ClearFromTheDirectionMenu_UnchecksTheSelection()
        {
            Click("bEnable", 0);
            // The right click selects the row that the clear handler then acts on.
            Click("bEnable", 1, MouseButtons.Right);
            Handler("ContextMenuDirection_ClearClick");
            Assert.Equal(new object[] { CheckState.Unchecked, VarDirection.None }, new object[] { Stored("GVL.bEnable").checkState, Stored("GVL.bEnable").Variable.Direction });
            Assert.Equal(CheckState.Unchecked, Item(Row("bEnable")).CheckState);
        }

        [Fact]
        public void LockedRow_KeepsItsDirection()
        {
            Click("bStart", 1, MouseButtons.Left, 2);
            Handler("ContextMenuDirection_ClearClick");
            // After the double click and the clear, bStart's direction stays Input, both stored
            // and shown.
            Assert.Equal(VarDirection.Input, Stored("PLC_PRG.bStart").Variable.Direction);
            Assert.Equal(VarDirection.Input, Item(Row("bStart")).Direction);
        }

        [Fact]
        public void Filters_ShowTheirRowsAndDisableTheParentCheckbox()
        {
            Click("bEnable", 0);
            // This filter hides the checked bEnable and shows the unchecked nSpeed and bStart.
            Menu("_showUnconfiguredFromProjectToolStripButton");
            List<string> shown = Rows().Select(node => Item(node).Name).ToList();
            Assert.DoesNotContain("bEnable", shown);
            Assert.Contains("nSpeed", shown);
            Assert.Contains("bStart", shown);
            Assert.False(Item(Row("GVL")).CheckboxEnabled);
            Assert.True(Field<Control>("_FiltersActiveHint").Visible);
            // While a filter is on, clicking the disabled parent checkbox leaves the children
            // unchanged.
            Click("GVL", 0);
            Assert.Equal(CheckState.Unchecked, Stored("GVL.nSpeed").checkState);

            // This filter shows only the checked rows: bEnable stays and nSpeed disappears.
            Menu("showOnlyConfiguredToolStripMenuItem");
            shown = Rows().Select(node => Item(node).Name).ToList();
            Assert.Contains("bEnable", shown);
            Assert.DoesNotContain("nSpeed", shown);
            Assert.False(Item(Row("GVL")).CheckboxEnabled);
            Click("GVL", 0);
            Assert.Equal(CheckState.Unchecked, Stored("GVL.nSpeed").checkState);
            Assert.Equal(CheckState.Checked, Stored("GVL.bEnable").checkState);
        }

        [Fact]
        public void ColumnWidthDraggedByTheUser_ComesBackInANewEditor()
        {
            // Column 0's right border lies at its width, measured from the view's left edge.
            int nBorder = View.Columns[0].Width;
            Mouse("Down", MouseButtons.Left, 1, new Point(nBorder, 5));
            Mouse("Move", MouseButtons.Left, 0, new Point(nBorder + 60, 5));
            // Dragging the border 60 pixels to the right widens the column by exactly 60.
            Mouse("Up", MouseButtons.Left, 1, new Point(nBorder + 60, 5));
            Assert.Equal(nBorder + 60, View.Columns[0].Width);
            // A new editor is opened on the same object and comes up with the dragged width.
            Open();
            Assert.Equal(nBorder + 60, View.Columns[0].Width);
        }

        [Fact]
        public void WhileOutdated_EditsAreRefused()
        {
            // Changing nSpeed's type leaves the editor's compiled state behind the project, so the
            // clicks below are refused.
            ChangeGvl("nSpeed : DINT;");
            Click("bEnable", 0);
            Click("nSpeed", 1, MouseButtons.Left, 2);
            Assert.Equal(CheckState.Unchecked, Stored("GVL.bEnable").checkState);
            Assert.Equal(VarDirection.None, Stored("GVL.nSpeed").Variable.Direction);
            Assert.True(Field<Control>("_lblRefreshHint").Visible);
            Handler("_lblRefreshHintDetailsButton_Click");
            // The details list the outdated object, ending with "GVL" and a line break.
            Assert.EndsWith("GVL" + Environment.NewLine, ((MessageService)APEnvironment.Engine.MessageService).Shown.Last());
        }

        [Fact]
        public void HintBuild_ListsAVariableAddedToTheListAtOnce()
        {
            // Adds tRun with a trailing comment; after the build button, its row appears and shows
            // the comment text.
            ChangeGvl("nSpeed : INT;\n    tRun : TIME; // run time");
            Field<Button>("_lblRefreshHintBuildButton").PerformClick();
            Application.DoEvents();
            Assert.Equal("run time", Item(Row("tRun")).Comment);
        }

        [Fact]
        public void WhileOnline_EditsAreRefusedUntilLogout()
        {
            var online = (OnlineManager)APEnvironment.OnlineMgr;
            Assert.True(online.Login(_sample.ApplicationGuid));
            // The editor only refuses edits once it has been given the online state for the
            // logged-in application.
            SelectOnlineState();
            Click("bEnable", 0);
            Assert.Equal(CheckState.Unchecked, Stored("GVL.bEnable").checkState);
            Assert.False(Field<Control>("_topToolStrip").Enabled);
            online.Logout(_sample.ApplicationGuid);
            // After logout, the editor gets the new state again and accepts the click.
            SelectOnlineState();
            Click("bEnable", 0);
            Assert.Equal(CheckState.Checked, Stored("GVL.bEnable").checkState);
        }

        /// <summary>As the host does for the open view when its application logs in or out.</summary>
        private void SelectOnlineState()
        {
            // The state the editor reports is assigned back to it, as the host would do.
            Assert.True(_editor.SelectOnlineState(new OnlineUIServices(), out OnlineState onlineState));
            _editor.OnlineState = onlineState;
        }
    }
}
