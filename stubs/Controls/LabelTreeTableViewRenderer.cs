// Stand-in for the host IDE's API: declared from the plug-in's calls.
// Draws a cell as one line of text: the value through ConvertToString, in GetForeColorBrush.
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace _3S.CoDeSys.Controls.Controls
{
    public class LabelTreeTableViewRenderer : ITreeTableViewRenderer3
    {
        private readonly bool _bPathEllipses;

        public LabelTreeTableViewRenderer(bool bPathEllipses)
        {
            _bPathEllipses = bPathEllipses;
        }

        public string RendererType => "Label";

        public int GetPreferredWidth(TreeTableViewNode node, int nColumnIndex, Graphics g)
        {
            return TextRenderer.MeasureText(g, GetStringRepresentation(node, nColumnIndex), node.View.Font).Width + 4;
        }

        public Rectangle GetEditableArea(TreeTableViewNode node, int nColumnIndex, Graphics g)
        {
            return node.GetBounds(nColumnIndex, CellBoundsPortion.Label);
        }

        public void DrawCell(TreeTableViewNode node, int nColumnIndex, Graphics g)
        {
            Rectangle r = node.GetBounds(nColumnIndex, CellBoundsPortion.Label);
            using (StringFormat format = new StringFormat(StringFormatFlags.NoWrap))
            using (Brush brush = GetForeColorBrush(node, nColumnIndex))
            {
                format.LineAlignment = StringAlignment.Center;
                format.Trimming = _bPathEllipses ? StringTrimming.EllipsisPath : StringTrimming.EllipsisCharacter;
                g.DrawString(GetStringRepresentation(node, nColumnIndex), node.View.Font, brush, r, format);
            }
        }

        public string GetStringRepresentation(TreeTableViewNode node, int nColumnIndex)
        {
            return ConvertToString(node.CellValues[nColumnIndex]) ?? string.Empty;
        }

        public Dictionary<string, string> GetSerializedRepresentation(TreeTableViewNode node, int nColumnIndex)
        {
            return new Dictionary<string, string> { { "Text", GetStringRepresentation(node, nColumnIndex) } };
        }

        public bool NeedsTooltip(TreeTableViewNode node, int nColumnIndex) => false;

        protected virtual Brush GetForeColorBrush(TreeTableViewNode node, int nColumnIndex)
        {
            return new SolidBrush(node.View.ForeColor);
        }

        protected virtual string ConvertToString(object value)
        {
            return value?.ToString();
        }
    }
}
