// Stand-in for the host IDE's API: declared from the plug-in's calls.
using System;
using System.Windows.Forms;

namespace _3S.CoDeSys.Controls.Controls
{
    /// <summary>
    /// A change of a model node: the parent, the child index (-1 when not known) and the node.
    /// </summary>
    public class TreeTableModelEventArgs : EventArgs
    {
        public TreeTableModelEventArgs(ITreeTableNode parent, int nIndex, ITreeTableNode node)
        {
            Parent = parent;
            Index = nIndex;
            Node = node;
        }

        internal ITreeTableNode Parent { get; private set; }

        internal int Index { get; private set; }

        internal ITreeTableNode Node { get; private set; }
    }

    /// <summary>
    /// A view node that was expanded or collapsed.
    /// </summary>
    public class TreeTableViewEventArgs : EventArgs
    {
        public TreeTableViewEventArgs(TreeTableViewNode node)
        {
            Node = node;
        }

        internal TreeTableViewNode Node { get; private set; }
    }

    public delegate void TreeTableViewEventHandler(object sender, TreeTableViewEventArgs e);

    /// <summary>
    /// A mouse event on a TreeTableView together with the view node under the mouse (or null).
    /// </summary>
    public class TreeTableViewMouseEventArgs : MouseEventArgs
    {
        public TreeTableViewMouseEventArgs(TreeTableViewNode node, MouseButtons button, int nClicks, int x, int y)
            : base(button, nClicks, x, y, 0)
        {
            Node = node;
        }

        public TreeTableViewNode Node { get; private set; }
    }

    public delegate void TreeTableViewMouseEventHandler(object sender, TreeTableViewMouseEventArgs e);
}
