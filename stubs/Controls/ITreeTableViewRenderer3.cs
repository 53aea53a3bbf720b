// Stand-in for the host IDE's API: declared from the plug-in's calls.
using System.Collections.Generic;
using System.Drawing;

namespace _3S.CoDeSys.Controls.Controls
{
    public interface ITreeTableViewRenderer3
    {
        string RendererType { get; }

        int GetPreferredWidth(TreeTableViewNode node, int nColumnIndex, Graphics g);

        Rectangle GetEditableArea(TreeTableViewNode node, int nColumnIndex, Graphics g);

        void DrawCell(TreeTableViewNode node, int nColumnIndex, Graphics g);

        string GetStringRepresentation(TreeTableViewNode node, int nColumnIndex);

        Dictionary<string, string> GetSerializedRepresentation(TreeTableViewNode node, int nColumnIndex);

        bool NeedsTooltip(TreeTableViewNode node, int nColumnIndex);
    }
}
