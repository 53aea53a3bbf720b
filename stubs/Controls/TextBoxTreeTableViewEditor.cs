// Stand-in for the host IDE's API: declared from the plug-in's calls.
// Edits a cell in a TextBox: the cell value through ConvertToString in, the text out.
using System;
using System.ComponentModel;
using System.Windows.Forms;

namespace _3S.CoDeSys.Controls.Controls
{
    public class TextBoxTreeTableViewEditor : ITreeTableViewEditor
    {
        private static readonly ITreeTableViewEditor s_textBox = new TextBoxTreeTableViewEditor();

        /// <summary>
        /// A shared plain text box editor.
        /// </summary>
        public static ITreeTableViewEditor TextBox
        {
            get { return s_textBox; }
        }

        /// <summary>
        /// Hands out a TextBox holding the cell's text; a typed character that started the edit
        /// (cImmediate other than '\0') replaces that text.
        /// </summary>
        public virtual Control BeginEdit(TreeTableViewNode node, int nModelColumnIndex, char cImmediate, ref bool bEditComplete)
        {
            if (node == null)
            {
                throw new ArgumentNullException("node");
            }
            TextBox textBox = new TextBox();
            textBox.BorderStyle = BorderStyle.None;
            if (cImmediate != '\0')
            {
                textBox.Text = cImmediate.ToString();
                textBox.SelectionStart = textBox.Text.Length;
            }
            else
            {
                textBox.Text = ConvertToString(node.CellValues[nModelColumnIndex]);
                textBox.SelectAll();
            }
            bEditComplete = false;
            return textBox;
        }

        /// <summary>
        /// The edited text, as the value for the model node's SetValue.
        /// </summary>
        public virtual object AcceptEdit(TreeTableViewNode node, Control control)
        {
            if (control == null)
            {
                throw new ArgumentNullException("control");
            }
            return control.Text;
        }

        protected virtual string ConvertToString(object value)
        {
            return value != null ? value.ToString() : string.Empty;
        }

        /// <summary>
        /// Converts the text to the given type with its type converter.
        /// </summary>
        protected object ConvertFromString(string stText, Type type)
        {
            if (type == null || type == typeof(string))
            {
                return stText;
            }
            return TypeDescriptor.GetConverter(type).ConvertFromString(stText);
        }
    }

    /// <summary>
    /// The text box editor for cells that show an icon before their text.
    /// </summary>
    public class IconTextBoxTreeTableViewEditor : TextBoxTreeTableViewEditor
    {
    }
}
