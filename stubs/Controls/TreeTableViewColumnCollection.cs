// Stand-in for the host IDE's API: declared from the plug-in's calls.
using System.Collections.Generic;
using _3S.CoDeSys.Controls.Controls;

namespace _3S.CoDeSys.Controls.Collections
{
    /// <summary>
    /// The columns of a TreeTableView, in display order.
    /// </summary>
    public class TreeTableViewColumnCollection
    {
        private readonly List<TreeTableViewColumn> _columns = new List<TreeTableViewColumn>();

        internal TreeTableViewColumnCollection()
        {
        }

        public int Count
        {
            get { return _columns.Count; }
        }

        public TreeTableViewColumn this[int nIndex]
        {
            get { return _columns[nIndex]; }
        }

        internal void Add(TreeTableViewColumn column)
        {
            _columns.Add(column);
        }

        internal void Clear()
        {
            _columns.Clear();
        }
    }
}
