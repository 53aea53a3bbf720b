// Stand-in for the host IDE's API: declared from the plug-in's calls.
// A column of a TreeTableView: its width, and the model column it shows.
namespace _3S.CoDeSys.Controls.Controls
{
    public class TreeTableViewColumn
    {
        private int _nWidth;

        internal TreeTableViewColumn(TreeTableView view, TreeTableModelColumn modelColumn, int nWidth)
        {
            View = view;
            ModelColumn = modelColumn;
            _nWidth = nWidth;
        }

        internal TreeTableView View { get; private set; }

        internal TreeTableModelColumn ModelColumn { get; private set; }

        /// <summary>
        /// Setting a new width raises the view's ColumnWidthChanged (not ColumnWidthChanging, which
        /// reports the user dragging a column edge).
        /// </summary>
        public int Width
        {
            get { return _nWidth; }
            set
            {
                int nWidth = value < 0 ? 0 : value;
                if (nWidth != _nWidth)
                {
                    _nWidth = nWidth;
                    if (View != null)
                    {
                        View.ColumnWidthSet();
                    }
                }
            }
        }
    }
}
