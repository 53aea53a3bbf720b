// Stand-in for the host IDE's API: declared from the plug-in's calls.
using System.Collections.Generic;
using _3S.CoDeSys.Controls.Controls;

namespace _3S.CoDeSys.Controls.Collections
{
    public class TreeTableViewColumnCollection
    {
        internal List<TreeTableViewColumn> List { get; } = new List<TreeTableViewColumn>();

        public int Count => List.Count;

        public TreeTableViewColumn this[int nIndex] => List[nIndex];
    }
}
