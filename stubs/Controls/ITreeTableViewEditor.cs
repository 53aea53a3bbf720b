// Stand-in for the host IDE's API: declared from the plug-in's calls.
using System.Windows.Forms;

namespace _3S.CoDeSys.Controls.Controls
{
    public interface ITreeTableViewEditor
    {
        Control BeginEdit(TreeTableViewNode node, int nModelColumnIndex, char cImmediate, ref bool bEditComplete);

        object AcceptEdit(TreeTableViewNode node, Control control);
    }
}
