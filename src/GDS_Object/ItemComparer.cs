using System.Collections;

namespace VeldaTra.GDS_Object
{
    /// <summary>
    /// Used by the ListView to sort items
    /// </summary>
    class ItemComparer : IComparer
    {
        /// <summary>
        /// Only the column index and direction drive the sort; the model is kept but never read
        /// here.
        /// </summary>
        private TreeTableModel _model;
        private bool _bAscending = true;    // Sort ascending (or descending)
        private int _nColumnIndex = -1;      // Column to sort

        public ItemComparer(TreeTableModel model, int nColumnIndex, bool bAscending)
        {
            _model = model;                 // model of type TreeTableModel
            _bAscending = bAscending;       // Sort ascending (or descending)
            _nColumnIndex = nColumnIndex;      // Column to sort
        }

        /// <summary>
        /// Perform the comparison
        /// </summary>
        /// <param name="o1">Item on left to compare</param>
        /// <param name="o2">Item on right to compare</param>
        /// <returns></returns>
        public int Compare(object o1, object o2)
        {
            TreeTableNode node1 = o1 as TreeTableNode;
            TreeTableNode node2 = o2 as TreeTableNode;
            // Anything that is not a TreeTableNode compares as equal, so foreign items keep their
            // relative order rather than throwing.
            if (node1 == null || node2 == null)
            {
                return 0;
            }
            // Column 0 of a node holds the whole TreeTableStructure, which carries every field the
            // sort can use.
            TreeTableStructure item1 = node1.GetValue(TreeTableViewIndex.INDEX_NAME) as TreeTableStructure;
            TreeTableStructure item2 = node2.GetValue(TreeTableViewIndex.INDEX_NAME) as TreeTableStructure;
            if (item1 == null || item2 == null)
            {
                return 0;
            }

            string x = string.Empty;
            string y = string.Empty;
            // Any column index other than 0 or 1 leaves both strings empty, so every pair compares
            // equal and the order is unchanged.
            switch (_nColumnIndex)
            {
                // Name
                case TreeTableViewIndex.INDEX_NAME:
                    x = item1.Name;
                    y = item2.Name;
                    break;

                // The direction column sorts by comment
                case TreeTableViewIndex.INDEX_DIRECTION:
                    // An empty or null comment stays as the empty string, so rows without a
                    // comment sort before rows that have one when ascending.
                    if (!string.IsNullOrEmpty(item1.Comment))
                    {
                        x = item1.Comment;
                    }

                    if (!string.IsNullOrEmpty(item2.Comment))
                    {
                        y = item2.Comment;
                    }

                    break;
            }
            // Uh oh, no string (may well be null)
            if (x == null)
            {
                x = string.Empty;
            }
            if (y == null)
            {
                y = string.Empty;
            }

            // Get result
            if (_bAscending)
            {
                // string.CompareTo is culture-sensitive, so "a" and "B" sort case-insensitively
                // under most cultures.
                return x.CompareTo(y);
            }
            else
            {
                return y.CompareTo(x);
            }
        }
    }
}
