// Stand-in for the host IDE's API: declared from the plug-in's calls.
// A row of a TreeTableView: mirrors one model node, with its expanded and selected state.
using System.Collections.Generic;
using System.Drawing;

namespace _3S.CoDeSys.Controls.Controls
{
    /// <summary>
    /// Which part of a cell GetBounds returns: the whole cell, or the part the label is drawn in.
    /// </summary>
    public enum CellBoundsPortion
    {
        Bounds,
        Label
    }

    public class TreeTableViewNode
    {
        private readonly List<TreeTableViewNode> _children = new List<TreeTableViewNode>();

        internal TreeTableViewNode(TreeTableView view, TreeTableViewNode parent, ITreeTableNode modelNode)
        {
            View = view;
            Parent = parent;
            ModelNode = modelNode;
        }

        public TreeTableView View { get; private set; }

        /// <summary>
        /// The view node above this one; null for the rows of the model's root nodes.
        /// </summary>
        public TreeTableViewNode Parent { get; private set; }

        public bool Expanded { get; internal set; }

        public bool Selected { get; internal set; }

        /// <summary>
        /// The model node's current values, one per column of the view.
        /// </summary>
        public object[] CellValues
        {
            get
            {
                int nCount = View != null ? View.Columns.Count : 0;
                object[] values = new object[nCount];
                for (int i = 0; i < nCount; i++)
                {
                    values[i] = ModelNode.GetValue(i);
                }
                return values;
            }
        }

        internal ITreeTableNode ModelNode { get; private set; }

        internal List<TreeTableViewNode> Children
        {
            get { return _children; }
        }

        /// <summary>
        /// Depth below the root rows: 0 for a root row.
        /// </summary>
        internal int Level
        {
            get
            {
                int nLevel = 0;
                for (TreeTableViewNode node = Parent; node != null; node = node.Parent)
                {
                    nLevel++;
                }
                return nLevel;
            }
        }

        /// <summary>
        /// Expands the row when it has children. Raises no AfterExpand: that event reports the
        /// user's clicks.
        /// </summary>
        public void Expand()
        {
            if (_children.Count > 0 && !Expanded)
            {
                Expanded = true;
                if (View != null)
                {
                    View.RefreshView();
                }
            }
        }

        /// <summary>
        /// Bounds of a cell in view coordinates; Rectangle.Empty while the row is hidden under a
        /// collapsed parent.
        /// </summary>
        public Rectangle GetBounds(int nColumnIndex, CellBoundsPortion portion)
        {
            if (View == null)
            {
                return Rectangle.Empty;
            }
            return View.GetCellBounds(this, nColumnIndex, portion);
        }
    }
}
