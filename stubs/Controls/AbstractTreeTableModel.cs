// Stand-in for the host IDE's API: declared from the plug-in's calls.
// Keeps the columns and root nodes of a tree table, sorts nodes through ITreeTableNode2.SwapChildren
// and tells the views showing it about changes.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Forms;

namespace _3S.CoDeSys.Controls.Controls
{
    /// <summary>
    /// Base of a tree table model. Derived models describe their columns and root nodes through
    /// UnderlyingModel; the nodes themselves hold the cell values.
    /// </summary>
    public abstract class AbstractTreeTableModel
    {
        private readonly UnderlyingTreeTableModel _underlyingModel;

        protected AbstractTreeTableModel()
        {
            _underlyingModel = new UnderlyingTreeTableModel(this);
        }

        protected UnderlyingTreeTableModel UnderlyingModel
        {
            get { return _underlyingModel; }
        }

        /// <summary>
        /// The invisible node above all root nodes; its children are the root nodes.
        /// </summary>
        public ITreeTableNode Sentinel
        {
            get { return _underlyingModel.SentinelNode; }
        }

        /// <summary>
        /// Raised by RaiseChanged: cell values of a node changed.
        /// </summary>
        internal event EventHandler<TreeTableModelEventArgs> Changed;

        /// <summary>
        /// Raised when nodes were added, removed or reordered.
        /// </summary>
        internal event EventHandler StructureChanged;

        internal IList<TreeTableModelColumn> Columns
        {
            get { return _underlyingModel.ColumnList; }
        }

        internal IList<ITreeTableNode> RootNodes
        {
            get { return _underlyingModel.RootNodeList; }
        }

        public void RaiseChanged(TreeTableModelEventArgs e)
        {
            EventHandler<TreeTableModelEventArgs> handler = Changed;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        /// <summary>
        /// Orders the children of node with the comparer (a stable sort through SwapChildren); with
        /// bRecursive the children's children too. Nodes that are not ITreeTableNode2 keep their order.
        /// </summary>
        public void Sort(ITreeTableNode node, bool bRecursive, IComparer comparer)
        {
            if (node == null)
            {
                throw new ArgumentNullException("node");
            }
            if (comparer == null)
            {
                throw new ArgumentNullException("comparer");
            }
            SortChildren(node, bRecursive, comparer);
            RaiseStructureChanged();
        }

        private static void SortChildren(ITreeTableNode node, bool bRecursive, IComparer comparer)
        {
            ITreeTableNode2 swappable = node as ITreeTableNode2;
            int nCount = node.ChildCount;
            if (swappable != null)
            {
                // Insertion sort with neighbour swaps: equal nodes keep their order.
                for (int i = 1; i < nCount; i++)
                {
                    for (int j = i; j > 0 && comparer.Compare(node.GetChild(j - 1), node.GetChild(j)) > 0; j--)
                    {
                        swappable.SwapChildren(j - 1, j);
                    }
                }
            }
            if (bRecursive)
            {
                for (int i = 0; i < nCount; i++)
                {
                    ITreeTableNode child = node.GetChild(i);
                    if (child != null && child.HasChildren)
                    {
                        SortChildren(child, true, comparer);
                    }
                }
            }
        }

        internal void RaiseStructureChanged()
        {
            EventHandler handler = StructureChanged;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }
    }

    /// <summary>
    /// The column and root node lists behind an AbstractTreeTableModel.
    /// </summary>
    public class UnderlyingTreeTableModel
    {
        private readonly AbstractTreeTableModel _owner;
        private readonly List<TreeTableModelColumn> _columns = new List<TreeTableModelColumn>();
        private readonly List<ITreeTableNode> _rootNodes = new List<ITreeTableNode>();
        private readonly TreeTableSentinelNode _sentinel;

        internal UnderlyingTreeTableModel(AbstractTreeTableModel owner)
        {
            _owner = owner;
            _sentinel = new TreeTableSentinelNode(_rootNodes);
        }

        internal List<TreeTableModelColumn> ColumnList
        {
            get { return _columns; }
        }

        internal List<ITreeTableNode> RootNodeList
        {
            get { return _rootNodes; }
        }

        internal ITreeTableNode SentinelNode
        {
            get { return _sentinel; }
        }

        /// <summary>
        /// Adds a column with its header text, alignment, cell renderer and cell editor. bOption is
        /// kept with the column; nothing depends on it yet.
        /// </summary>
        public void AddColumn(string stText, HorizontalAlignment alignment, ITreeTableViewRenderer3 renderer,
            ITreeTableViewEditor editor, bool bOption)
        {
            _columns.Add(new TreeTableModelColumn(stText, alignment, renderer, editor, bOption));
            _owner.RaiseStructureChanged();
        }

        public void AddRootNode(ITreeTableNode node)
        {
            if (node == null)
            {
                throw new ArgumentNullException("node");
            }
            _rootNodes.Add(node);
            _owner.RaiseStructureChanged();
        }

        public void ClearRootNodes()
        {
            _rootNodes.Clear();
            _owner.RaiseStructureChanged();
        }
    }

    /// <summary>
    /// What AddColumn was given for one column.
    /// </summary>
    internal class TreeTableModelColumn
    {
        internal TreeTableModelColumn(string stText, HorizontalAlignment alignment, ITreeTableViewRenderer3 renderer,
            ITreeTableViewEditor editor, bool bOption)
        {
            Text = stText;
            Alignment = alignment;
            Renderer = renderer;
            Editor = editor;
            Option = bOption;
        }

        internal string Text { get; private set; }

        internal HorizontalAlignment Alignment { get; private set; }

        internal ITreeTableViewRenderer3 Renderer { get; private set; }

        internal ITreeTableViewEditor Editor { get; private set; }

        internal bool Option { get; private set; }
    }

    /// <summary>
    /// The model's invisible top node: its children are the root node list.
    /// </summary>
    internal class TreeTableSentinelNode : ITreeTableNode2
    {
        private readonly List<ITreeTableNode> _children;

        internal TreeTableSentinelNode(List<ITreeTableNode> children)
        {
            _children = children;
        }

        public bool HasChildren
        {
            get { return _children.Count > 0; }
        }

        public int ChildCount
        {
            get { return _children.Count; }
        }

        public ITreeTableNode Parent
        {
            get { return null; }
        }

        public ITreeTableNode GetChild(int nIndex)
        {
            return _children[nIndex];
        }

        public int GetIndex(ITreeTableNode node)
        {
            return _children.IndexOf(node);
        }

        public object GetValue(int nColumnIndex)
        {
            return null;
        }

        public void SetValue(int nColumnIndex, object value)
        {
            throw new InvalidOperationException("The sentinel node has no values.");
        }

        public bool IsEditable(int nColumnIndex)
        {
            return false;
        }

        public void SwapChildren(int nIndex1, int nIndex2)
        {
            ITreeTableNode tmp = _children[nIndex1];
            _children[nIndex1] = _children[nIndex2];
            _children[nIndex2] = tmp;
        }
    }
}
