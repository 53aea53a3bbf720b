// Stand-in for the host IDE's API: declared from the plug-in's calls.
// Renders a cell as one line of text: the cell value through ConvertToString, in GetForeColorBrush.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace _3S.CoDeSys.Controls.Controls
{
    public class LabelTreeTableViewRenderer : ITreeTableViewRenderer3
    {
        private readonly bool _bPathEllipses;

        /// <summary>
        /// bPathEllipses: text too long for the cell is shortened in its middle (as paths are)
        /// rather than at its end.
        /// </summary>
        public LabelTreeTableViewRenderer(bool bPathEllipses)
        {
            _bPathEllipses = bPathEllipses;
        }

        public string RendererType
        {
            get { return "Label"; }
        }

        public int GetPreferredWidth(TreeTableViewNode node, int nColumnIndex, Graphics g)
        {
            if (node == null)
            {
                throw new ArgumentNullException("node");
            }
            Font font = node.View != null ? node.View.Font : Control.DefaultFont;
            return TextRenderer.MeasureText(g, GetStringRepresentation(node, nColumnIndex), font).Width + 4;
        }

        public Rectangle GetEditableArea(TreeTableViewNode node, int nColumnIndex, Graphics g)
        {
            if (node == null)
            {
                throw new ArgumentNullException("node");
            }
            return node.GetBounds(nColumnIndex, CellBoundsPortion.Label);
        }

        public void DrawCell(TreeTableViewNode node, int nColumnIndex, Graphics g)
        {
            if (node == null)
            {
                throw new ArgumentNullException("node");
            }
            if (g == null)
            {
                throw new ArgumentNullException("g");
            }
            TreeTableView view = node.View;
            if (view == null)
            {
                return;
            }
            Rectangle r = node.GetBounds(nColumnIndex, CellBoundsPortion.Label);
            using (StringFormat format = new StringFormat(StringFormatFlags.NoWrap))
            using (Brush brush = GetForeColorBrush(node, nColumnIndex))
            {
                format.LineAlignment = StringAlignment.Center;
                format.Trimming = _bPathEllipses ? StringTrimming.EllipsisPath : StringTrimming.EllipsisCharacter;
                g.DrawString(GetStringRepresentation(node, nColumnIndex), view.Font, brush, r, format);
            }
        }

        public string GetStringRepresentation(TreeTableViewNode node, int nColumnIndex)
        {
            if (node == null)
            {
                throw new ArgumentNullException("node");
            }
            return ConvertToString(node.CellValues[nColumnIndex]) ?? string.Empty;
        }

        Dictionary<string, string> ITreeTableViewRenderer3.GetSerializedRepresentation(TreeTableViewNode node, int nColumnIndex)
        {
            Dictionary<string, string> dic = new Dictionary<string, string>();
            dic["Text"] = GetStringRepresentation(node, nColumnIndex);
            return dic;
        }

        bool ITreeTableViewRenderer3.NeedsTooltip(TreeTableViewNode node, int nColumnIndex)
        {
            return false;
        }

        /// <summary>
        /// The brush the text is drawn with; the caller disposes it.
        /// </summary>
        protected virtual Brush GetForeColorBrush(TreeTableViewNode node, int nColumnIndex)
        {
            Color color = node != null && node.View != null ? node.View.ForeColor : SystemColors.WindowText;
            return new SolidBrush(color);
        }

        protected virtual string ConvertToString(object value)
        {
            return value != null ? value.ToString() : string.Empty;
        }
    }
}
