// Stand-in for the host IDE's API: declared from the plug-in's calls.
// A column of a TreeTableView: the model column it shows and its width (a change raises ColumnWidthChanged).
namespace _3S.CoDeSys.Controls.Controls
{
    public class TreeTableViewColumn
    {
        private readonly TreeTableView _view;
        private int _nWidth;

        internal TreeTableViewColumn(TreeTableView view, TreeTableModelColumn modelColumn, int nWidth)
        {
            _view = view;
            ModelColumn = modelColumn;
            _nWidth = nWidth;
        }

        internal TreeTableModelColumn ModelColumn { get; }

        public int Width
        {
            get { return _nWidth; }
            set
            {
                if (value >= 0 && value != _nWidth)
                {
                    _nWidth = value;
                    _view.ColumnWidthSet();
                }
            }
        }
    }
}
