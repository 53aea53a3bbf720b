/*
 * A tree-table cell editor for cells holding a TreeTableStructure. Editing shows the structure's
 * Name in a text box and keeps the structure in the control's Tag. On accept it builds a new
 * structure from the typed text and the old icon.
 */
namespace VeldaTra.GDS_Object
{
    using _3S.CoDeSys.Controls.Controls;
    using System.Windows.Forms;

    internal class IconAndTextEditor : TextBoxTreeTableViewEditor
    {
        private static ITreeTableViewEditor s_textBox = new IconTextBoxTreeTableViewEditor();
    
        public override Control BeginEdit(TreeTableViewNode node, int nModelColumnIndex, char cImmediate, ref bool bEditComplete)
        {
            TreeTableStructure structure = node.CellValues[nModelColumnIndex] as TreeTableStructure;
            if (structure != null)
            {
                Control control = base.BeginEdit(node, nModelColumnIndex, cImmediate, ref bEditComplete);
                control.Tag = structure;
                return control;
            }
            return null;
        }
    
        /// <summary>
        /// Only structures with an icon yield a result; the new one keeps the icon but resets the
        /// direction, check state, the three strings and the flag to defaults. Otherwise null is
        /// returned.
        /// </summary>
        public override object AcceptEdit(TreeTableViewNode node, Control control)
        {
            if (control.Tag is TreeTableStructure)
            {
                TreeTableStructure structure = (TreeTableStructure) control.Tag;
                if (structure.Icon != null)
                {
                    return new TreeTableStructure(this.ConvertFromString(control.Text, structure.Name.GetType()).ToString(), structure.Icon, VarDirection.None, CheckState.Unchecked, "", "", "", false);
                }
            }
            return null;
        }
    
        protected override string ConvertToString(object value)
        {
            TreeTableStructure structure = value as TreeTableStructure;
            if (structure == null)
            {
                return string.Empty;
            }
            return structure.Name;
        }
    
        /// <summary>
        /// One editor instance is shared by all callers.
        /// </summary>
        public static ITreeTableViewEditor TextBox
        {
            get
            {
                return s_textBox;
            }
        }
    }
}
