using System.Drawing;

namespace VeldaTra.GDS_Object
{
    /// <summary>
    /// This is the object that will be returned in the TreeTableNode.GetValue method 
    /// when specifying columns 2 and onwards to display the editable text cell. 
    /// </summary>
    public class LabelColorData
    {
        private TreeTableStructure _item;
        private int _nColumnIndex;

        /// <summary>
        /// nColumnIndex is the tree table column this cell serves; only 2, 3 and 4 give text.
        /// </summary>
        public LabelColorData(TreeTableStructure item, int nColumnIndex)
        {
            _item = item;
            _nColumnIndex = nColumnIndex;
        }

        /// <summary>
        /// Get color of text
        /// </summary>
        public Color ColorText
        {
            get
            {
                return _item.TextColor;
            }
        }

        /// <summary>
        /// Get text of Column
        /// </summary>
        public string Text
        {
            get
            {
                // Any other index yields the empty string.
                string stText = string.Empty;
                // Type
                if (_nColumnIndex == TreeTableViewIndex.INDEX_TYPE)
                {
                    // VarType, Comment and GDS can be null if set so after construction, so Text
                    // can return null.
                    stText = _item.VarType;
                }
                // Comment
                else if (_nColumnIndex == TreeTableViewIndex.INDEX_COMMENT)
                {
                    stText = _item.Comment;
                }
                // Variable.Port
                else if (_nColumnIndex == TreeTableViewIndex.INDEX_GDS)
                {
                    stText = _item.GDS;
                }
                return stText;
            }
        }

        /// <summary>
        /// Must override!! Since we are inheriting strategy for renderer.
        /// </summary>
        public override string ToString()
        {
            return Text;
        }
    }
}
