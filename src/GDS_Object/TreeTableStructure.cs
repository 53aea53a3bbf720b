/*
 * Holds the display data for one tree-table row: name, icon, check state, direction, type,
 * comment, GDS text and text colour, plus flags for a locked direction and an enabled checkbox.
 */
using System.Drawing;
using System.Windows.Forms;
using System.Xml.Serialization;

namespace VeldaTra.GDS_Object
{
    public class TreeTableStructure
    {
        public TreeTableStructure(string stName, Icon icon, VarDirection direction = VarDirection.None, 
            CheckState checkState = CheckState.Unchecked, string stType = "", string stComment = "", string stGDS = "", bool bDirectionLocked= false)
        {
            Name = stName;
            Icon = icon;
            Direction = direction;
            CheckState = checkState;
            VarType = stType;
            Comment = stComment;
            GDS = stGDS;
            // Every new row starts with black text and an enabled checkbox; only the setters
            // change these afterwards.
            TextColor = Color.Black;
            DirectionLocked = bDirectionLocked;
            CheckboxEnabled = true;
        }

        public string Name { get; set; }
        public Icon Icon { get; set; }
        public CheckState CheckState { get; set; }

        public VarDirection Direction { get; set; }
        public string VarType { get; set; }
        public string Comment { get; set; }
        public string GDS { get; set; }

        public Color TextColor { get; set; }

        public bool DirectionLocked { get; set; }
        public bool CheckboxEnabled { get; set; }

        /// <summary>
        /// Returns Name, which is null when the row was built with a null name.
        /// </summary>
        public override string ToString()
        {
            return Name;
        }
    }
}
