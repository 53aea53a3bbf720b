// The host's main window: project tree, view of the selected object, messages and menus.
namespace ExampleHost
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows.Forms;
    using _3S.CoDeSys.Core.Commands;
    using _3S.CoDeSys.Core.Components;
    using _3S.CoDeSys.Core.Objects;
    using _3S.CoDeSys.Core.Online;
    using _3S.CoDeSys.Core.Views;
    using _3S.CoDeSys.GVLObject;
    using _3S.CoDeSys.POUObject;
    using HostStandIn;
    using VeldaTra.GDS_Object;

    /// <summary>
    /// Main window of the example host. Selecting a tree node opens that object's view on the
    /// right. Every menu command first stores the open view's changes, runs, logs its outcome, and
    /// then rebuilds the tree and the message list.
    /// </summary>
    internal class MainForm : Form
    {
        private readonly IObjectManager8 _objectManager = Host.Get<IObjectManager8>();
        private readonly Engine _engine = Host.Get<Engine>();
        private readonly Project _project;
        /// <summary>
        /// Host log rows of three strings (category, severity, text). Entries are only ever
        /// appended, and RefreshMessages lists them after the message storage.
        /// </summary>
        private readonly List<string[]> _log = new List<string[]>();
        private readonly TreeView _tree = new TreeView { Dock = DockStyle.Fill, HideSelection = false };
        private readonly Panel _view = new Panel { Dock = DockStyle.Fill };
        private readonly ListView _messages = new ListView { Dock = DockStyle.Fill, View = View.Details, FullRowSelect = true };
        /// <summary>
        /// View shown on the right, or null. Item saves it before each command, and
        /// SelectOnlineState asks it for an online state.
        /// </summary>
        private IEditorView _openView;

        public MainForm()
        {
            // A direct cast: it throws if the primary project is not a Project.
            _project = (Project)_engine.PrimaryProject;
            Text = "Example host - " + _project.Path;
            Width = 1200;
            Height = 850;
            _messages.Columns.Add("Category", 160);
            _messages.Columns.Add("Severity", 90);
            _messages.Columns.Add("Message", 900);
            var main = new SplitContainer { Dock = DockStyle.Fill, Orientation = Orientation.Horizontal };
            var top = new SplitContainer { Dock = DockStyle.Fill };
            top.Panel1.Controls.Add(_tree);
            top.Panel2.Controls.Add(_view);
            main.Panel1.Controls.Add(top);
            main.Panel2.Controls.Add(_messages);
            Controls.Add(main);
            main.SplitterDistance = 580;
            top.SplitterDistance = 260;
            MainMenuStrip = CreateMenu();
            // Setting MainMenuStrip does not display the strip, so it is also added to Controls.
            Controls.Add(MainMenuStrip);
            // Tag holds the ISVNode set in AddNode. Programmatic selection in FillTree, AddNode,
            // OnShown and DeleteSelected also raises this event and reopens a view.
            _tree.AfterSelect += (s, e) => ShowObject((ISVNode)e.Node.Tag);
            FillTree();
            RefreshMessages();
        }

        protected override void OnShown(EventArgs e)
        {
            base.OnShown(e);
            // StartUI runs once the window is shown. The first GDS node is then selected, which
            // opens its view; if there is none, Find returns null and nothing is selected.
            _engine.StartUI(this);
            _tree.SelectedNode = Find(_tree.Nodes, typeof(GDSObject));
        }

        /// <summary>
        /// Depth-first, parent before children. Returns the first node whose object type equals
        /// objectType exactly (a derived type does not match), or null.
        /// </summary>
        private static TreeNode Find(TreeNodeCollection nodes, Type objectType)
        {
            foreach (TreeNode node in nodes)
            {
                var found = ((ISVNode)node.Tag).ObjectType == objectType ? node : Find(node.Nodes, objectType);
                if (found != null)
                {
                    return found;
                }
            }
            return null;
        }

        private MenuStrip CreateMenu()
        {
            var menu = new MenuStrip();
            // Read at click time, so each command uses the application that is active then.
            Func<Guid> app = () => _project.ActiveApplication;
            // Run turns a void call into true, so Item logs it as done; its exceptions reach
            // Item's catch.
            AddMenu(menu, "Build").DropDownItems.Add(Item("Build", () => Run(() => Host.Get<LanguageModelManager>().Compile(app()))));
            AddMenu(menu, "Online").DropDownItems.AddRange(new ToolStripItem[]
            {
                Item("Login", () => SelectOnlineState(Host.Get<OnlineManager>().Login(app()))),
                Item("Logout", () => SelectOnlineState(Run(() => Host.Get<OnlineManager>().Logout(app())))),
                Item("Download", () => Host.Get<OnlineManager>().Download(app())),
                Item("Create boot application", () => Run(() => Host.Get<OnlineManager>().CreateBootApplication(app())))
            });
            AddMenu(menu, "Project").DropDownItems.AddRange(new ToolStripItem[]
            {
                Item("Save", () => Run(_engine.SaveProject)),
                Item("Delete", () => Run(DeleteSelected))
            });
            // Only commands from the GDS object's assembly are listed. Each goes under the menu
            // whose text is its category's Text, found by matching the category type GUID, or
            // under "Commands" when none matches.
            var categories = Host.GetAll<ICommandCategory>().ToList();
            foreach (var command in Host.GetAll<IStandardCommand>().Where(c => c.GetType().Assembly == typeof(GDSObject).Assembly))
            {
                var category = categories.FirstOrDefault(c => TypeGuidAttribute.FromType(c.GetType())?.Guid == command.Category);
                var menuItem = AddMenu(menu, category?.Text ?? "Commands");
                var item = Item(command.Name, () => Run(() => command.ExecuteBatch(command.CreateBatchArguments())));
                item.ToolTipText = command.ToolTipText;
                // Enabled is re-evaluated each time the menu opens, not once at start-up.
                menuItem.DropDownOpening += (s, e) => item.Enabled = command.Enabled;
                menuItem.DropDownItems.Add(item);
            }
            return menu;
        }

        private static bool Run(Action action)
        {
            action();
            return true;
        }

        /// <summary>Removes the object selected in the project tree; its parent is shown instead.</summary>
        private void DeleteSelected()
        {
            // A null SelectedNode throws here, and Item logs that as an error. Moving the
            // selection to the parent first disposes the view of the object before it is removed.
            Guid objectGuid = ((ISVNode)_tree.SelectedNode.Tag).ObjectGuid;
            _tree.SelectedNode = _tree.SelectedNode.Parent;
            _objectManager.RemoveObject(_project.Handle, objectGuid);
        }

        /// <summary>As the host does for the open view with online mode: it selects its online state.</summary>
        private bool SelectOnlineState(bool bResult)
        {
            // The state is applied only when the view supports online mode and SelectOnlineState
            // returns true. bResult passes through unchanged, so the caller's outcome is kept.
            if (_openView is IHasOnlineMode onlineMode && onlineMode.SelectOnlineState(new OnlineUIServices(), out OnlineState onlineState))
            {
                onlineMode.OnlineState = onlineState;
            }
            return bResult;
        }

        private static ToolStripMenuItem AddMenu(MenuStrip menu, string stText)
        {
            // Matches by exact text, so commands whose category text is "Build" or "Online" join
            // those menus.
            var item = menu.Items.OfType<ToolStripMenuItem>().FirstOrDefault(i => i.Text == stText);
            if (item == null)
            {
                item = new ToolStripMenuItem(stText);
                menu.Items.Add(item);
            }
            return item;
        }

        /// <summary>A menu command; as the host does, the open view's changes are stored before it runs.</summary>
        private ToolStripMenuItem Item(string stText, Func<bool> action)
        {
            return new ToolStripMenuItem(stText, null, (s, e) =>
            {
                try
                {
                    // If saving throws, the action does not run and the error is logged.
                    _openView?.Editor.Save(true);
                    _log.Add(action() ? new[] { "Host", "Information", stText + ": done" } : new[] { "Host", "Warning", stText + ": cancelled" });
                }
                catch (Exception ex)
                {
                    _log.Add(new[] { "Host", "Error", stText + ": " + ex.Message });
                }
                // Rebuilt after every command, failed ones too, so added or removed objects
                // appear.
                FillTree();
                RefreshMessages();
            });
        }

        private void FillTree()
        {
            // Remembered by GUID so the rebuilt tree can reselect it. It is Guid.Empty when
            // nothing is selected.
            Guid selected = (_tree.SelectedNode?.Tag as ISVNode)?.ObjectGuid ?? Guid.Empty;
            var adorners = Host.GetAll<IHiddenObjectAdorner>().ToList();
            _tree.BeginUpdate();
            _tree.Nodes.Clear();
            // Guid.Empty requests the root of the project's structured view; its children are the
            // top-level nodes.
            foreach (var node in _objectManager.GetStructuredView(_project.Handle, Guid.Empty).Children)
            {
                AddNode(_tree.Nodes, node, adorners, selected);
            }
            _tree.ExpandAll();
            _tree.EndUpdate();
        }

        private void AddNode(TreeNodeCollection nodes, ISVNode svNode, List<IHiddenObjectAdorner> adorners, Guid selected)
        {
            IMetaObjectStub stub = svNode.GetMetaObjectStub();
            // A hidden node leaves out its whole subtree.
            if (adorners.Any(a => a.ShouldBeHidden(stub)))
            {
                return;
            }
            var node = nodes.Add(stub.Name);
            node.Tag = svNode;
            foreach (var child in svNode.Children)
            {
                AddNode(node.Nodes, child, adorners, selected);
            }
            // Selecting here raises AfterSelect, which reopens the object's view. If the
            // remembered object no longer exists, nothing is reselected.
            if (stub.ObjectGuid == selected)
            {
                _tree.SelectedNode = node;
            }
        }

        private void ShowObject(ISVNode node)
        {
            // Sets the project's selected nodes to this node.
            _project.SelectedSVNodes = new[] { node };
            // Copied to a list because disposing a control removes it from the collection being
            // walked.
            foreach (Control control in _view.Controls.Cast<Control>().ToList())
            {
                control.Dispose();
            }
            // The first factory that accepts the type wins; an empty array is passed as the second
            // argument.
            IEditorView view = Host.GetAll<IModelessEditorViewFactory>().FirstOrDefault(f => f.AcceptsObjectType(node.ObjectType, new Type[0]))?.Create();
            if (view == null && (typeof(IPOUObject).IsAssignableFrom(node.ObjectType) || typeof(IGVLObject).IsAssignableFrom(node.ObjectType)))
            {
                view = new DeclarationEditorView();
            }
            Control content;
            _openView = view;
            if (view != null)
            {
                // The object is set before the frame opens the view and before the online state is
                // selected.
                view.Editor.SetObject(_project.Handle, node.ObjectGuid);
                (_engine.Frame as Frame)?.OpenView(view);
                SelectOnlineState(true);
                content = view.Control;
            }
            else
            {
                // Without a view, a read-only box shows only the object's type name.
                content = new TextBox { ReadOnly = true, Text = _objectManager.GetObjectToRead(_project.Handle, node.ObjectGuid).Object.GetType().Name };
            }
            content.Dock = DockStyle.Fill;
            _view.Controls.Add(content);
            // Refreshed again because opening a view may add messages.
            RefreshMessages();
        }

        private void RefreshMessages()
        {
            var storage = Host.Get<MessageStorage>();
            _messages.BeginUpdate();
            // Storage messages are listed first, grouped by category, then every host log row.
            _messages.Items.Clear();
            foreach (var category in storage.Categories)
            {
                foreach (var message in storage.GetMessages(category))
                {
                    _messages.Items.Add(new ListViewItem(new[] { category.Text, message.Severity.ToString(), message.Text }));
                }
            }
            _messages.Items.AddRange(_log.Select(row => new ListViewItem(row)).ToArray());
            _messages.EndUpdate();
        }
    }
}
