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
        private int _nIdx;

        /// <summary>
        /// nIdx is the tree table column this cell serves; only 2, 3 and 4 give text.
        /// </summary>
        public LabelColorData(TreeTableStructure item, int nIdx)
        {
            _item = item;
            _nIdx = nIdx;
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
                if (_nIdx == 2)
                {
                    // VarType, Comment and GDS can be null if set so after construction, so Text
                    // can return null.
                    stText = _item.VarType;
                }
                // Comment
                else if (_nIdx == 3)
                {
                    stText = _item.Comment;
                }
                // Variable.Port
                else if (_nIdx == 4)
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
