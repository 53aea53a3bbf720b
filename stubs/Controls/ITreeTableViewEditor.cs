// Stand-in for the host IDE's API: declared from the plug-in's calls.
using System.Windows.Forms;

namespace _3S.CoDeSys.Controls.Controls
{
    /// <summary>
    /// Edits one cell of a TreeTableView in place: BeginEdit hands out the editing control,
    /// AcceptEdit turns it back into the value for the model node's SetValue.
    /// </summary>
    public interface ITreeTableViewEditor
    {
        Control BeginEdit(TreeTableViewNode node, int nModelColumnIndex, char cImmediate, ref bool bEditComplete);

        object AcceptEdit(TreeTableViewNode node, Control control);
    }
}
