// Stand-in for the host IDE's API: declared from the plug-in's calls.
// Edits a cell in a TextBox: the value through ConvertToString in, the text out.
using System;
using System.ComponentModel;
using System.Windows.Forms;

namespace _3S.CoDeSys.Controls.Controls
{
    public class TextBoxTreeTableViewEditor : ITreeTableViewEditor
    {
        public static ITreeTableViewEditor TextBox { get; } = new TextBoxTreeTableViewEditor();

        public virtual Control BeginEdit(TreeTableViewNode node, int nModelColumnIndex, char cImmediate, ref bool bEditComplete)
        {
            TextBox textBox = new TextBox { BorderStyle = BorderStyle.None };
            textBox.Text = cImmediate != '\0' ? cImmediate.ToString() : ConvertToString(node.CellValues[nModelColumnIndex]);
            bEditComplete = false;
            return textBox;
        }

        public virtual object AcceptEdit(TreeTableViewNode node, Control control)
        {
            return control.Text;
        }

        protected virtual string ConvertToString(object value)
        {
            return value?.ToString() ?? string.Empty;
        }

        protected object ConvertFromString(string stText, Type type)
        {
            return TypeDescriptor.GetConverter(type).ConvertFromString(stText);
        }
    }

    public class IconTextBoxTreeTableViewEditor : TextBoxTreeTableViewEditor
    {
    }
}
