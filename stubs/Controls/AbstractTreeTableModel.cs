// Stand-in for the host IDE's API: declared from the plug-in's calls.
// Keeps the columns and root nodes of a tree table, sorts through ITreeTableNode2.SwapChildren, tells its views.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Forms;

namespace _3S.CoDeSys.Controls.Controls
{
    public abstract class AbstractTreeTableModel
    {
        protected AbstractTreeTableModel()
        {
            UnderlyingModel = new UnderlyingTreeTableModel(this);
        }

        protected UnderlyingTreeTableModel UnderlyingModel { get; }

        public ITreeTableNode Sentinel => UnderlyingModel.Sentinel;

        internal List<TreeTableModelColumn> Columns => UnderlyingModel.Columns;

        internal List<ITreeTableNode> RootNodes => UnderlyingModel.Sentinel.Children;

        internal event EventHandler Changed;

        internal event EventHandler StructureChanged;

        public void RaiseChanged(TreeTableModelEventArgs e)
        {
            Changed?.Invoke(this, e);
        }

        public void Sort(ITreeTableNode node, bool bRecursive, IComparer comparer)
        {
            SortChildren(node, bRecursive, comparer);
            RaiseStructureChanged();
        }

        private static void SortChildren(ITreeTableNode node, bool bRecursive, IComparer comparer)
        {
            ITreeTableNode2 swappable = node as ITreeTableNode2;
            for (int i = 1; swappable != null && i < node.ChildCount; i++)
            {
                for (int j = i; j > 0 && comparer.Compare(node.GetChild(j - 1), node.GetChild(j)) > 0; j--)
                {
                    swappable.SwapChildren(j - 1, j);
                }
            }
            for (int i = 0; bRecursive && i < node.ChildCount; i++)
            {
                SortChildren(node.GetChild(i), true, comparer);
            }
        }

        internal void RaiseStructureChanged()
        {
            StructureChanged?.Invoke(this, EventArgs.Empty);
        }
    }

    public class UnderlyingTreeTableModel
    {
        private readonly AbstractTreeTableModel _owner;

        internal UnderlyingTreeTableModel(AbstractTreeTableModel owner)
        {
            _owner = owner;
        }

        internal List<TreeTableModelColumn> Columns { get; } = new List<TreeTableModelColumn>();

        internal TreeTableSentinelNode Sentinel { get; } = new TreeTableSentinelNode();

        public void AddColumn(string stText, HorizontalAlignment alignment, ITreeTableViewRenderer3 renderer,
            ITreeTableViewEditor editor, bool bOption)
        {
            Columns.Add(new TreeTableModelColumn { Text = stText, Alignment = alignment, Renderer = renderer });
            _owner.RaiseStructureChanged();
        }

        public void AddRootNode(ITreeTableNode node)
        {
            Sentinel.Children.Add(node);
            _owner.RaiseStructureChanged();
        }

        public void ClearRootNodes()
        {
            Sentinel.Children.Clear();
            _owner.RaiseStructureChanged();
        }
    }

    internal class TreeTableModelColumn
    {
        internal string Text;
        internal HorizontalAlignment Alignment;
        internal ITreeTableViewRenderer3 Renderer;
    }

    internal class TreeTableSentinelNode : ITreeTableNode2
    {
        internal List<ITreeTableNode> Children { get; } = new List<ITreeTableNode>();

        public bool HasChildren => Children.Count > 0;

        public int ChildCount => Children.Count;

        public ITreeTableNode Parent => null;

        public ITreeTableNode GetChild(int nIndex) => Children[nIndex];

        public int GetIndex(ITreeTableNode node) => Children.IndexOf(node);

        public object GetValue(int nColumnIndex) => null;

        public void SetValue(int nColumnIndex, object value)
        {
        }

        public bool IsEditable(int nColumnIndex) => false;

        public void SwapChildren(int nIndex1, int nIndex2)
        {
            ITreeTableNode tmp = Children[nIndex1];
            Children[nIndex1] = Children[nIndex2];
            Children[nIndex2] = tmp;
        }
    }
}
