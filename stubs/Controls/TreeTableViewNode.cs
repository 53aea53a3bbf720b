// Stand-in for the host IDE's API: declared from the plug-in's calls.
// A row of a TreeTableView: mirrors one model node, with its expanded and selected state.
using System.Collections.Generic;
using System.Drawing;

namespace _3S.CoDeSys.Controls.Controls
{
    public enum CellBoundsPortion
    {
        Bounds,
        Label
    }

    public class TreeTableViewNode
    {
        internal TreeTableViewNode(TreeTableView view, TreeTableViewNode parent, ITreeTableNode modelNode)
        {
            View = view;
            Parent = parent;
            ModelNode = modelNode;
            Level = parent != null ? parent.Level + 1 : 0;
            for (int i = 0; i < modelNode.ChildCount; i++)
            {
                Children.Add(new TreeTableViewNode(view, this, modelNode.GetChild(i)));
            }
        }

        public TreeTableView View { get; }

        public TreeTableViewNode Parent { get; }

        public bool Expanded { get; internal set; }

        public bool Selected { get; internal set; }

        public object[] CellValues
        {
            get
            {
                object[] values = new object[View.Columns.Count];
                for (int i = 0; i < values.Length; i++)
                {
                    values[i] = ModelNode.GetValue(i);
                }
                return values;
            }
        }

        internal ITreeTableNode ModelNode { get; }

        internal List<TreeTableViewNode> Children { get; } = new List<TreeTableViewNode>();

        internal int Level { get; }

        public void Expand()
        {
            if (Children.Count > 0 && !Expanded)
            {
                Expanded = true;
                View.RefreshView();
            }
        }

        public Rectangle GetBounds(int nColumnIndex, CellBoundsPortion portion)
        {
            return View.GetCellBounds(this, nColumnIndex);
        }
    }
}
