// Stand-in for the host IDE's API: declared from the plug-in's calls.
using System;
using System.Windows.Forms;

namespace _3S.CoDeSys.Controls.Controls
{
    public class TreeTableModelEventArgs : EventArgs
    {
        public TreeTableModelEventArgs(ITreeTableNode parent, int nIndex, ITreeTableNode node)
        {
        }
    }

    public class TreeTableViewEventArgs : EventArgs
    {
        public TreeTableViewEventArgs(TreeTableViewNode node)
        {
            Node = node;
        }

        public TreeTableViewNode Node { get; }
    }

    public delegate void TreeTableViewEventHandler(object sender, TreeTableViewEventArgs e);

    public class TreeTableViewMouseEventArgs : MouseEventArgs
    {
        public TreeTableViewMouseEventArgs(TreeTableViewNode node, MouseButtons button, int nClicks, int x, int y)
            : base(button, nClicks, x, y, 0)
        {
            Node = node;
        }

        public TreeTableViewNode Node { get; }
    }

    public delegate void TreeTableViewMouseEventHandler(object sender, TreeTableViewMouseEventArgs e);
}
