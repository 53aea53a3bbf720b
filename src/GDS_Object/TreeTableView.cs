/*
 * Defines the tree-table model, its node type and two cell renderers that display
 * TreeTableStructure rows. TreeTableModel builds five columns. Each TreeTableNode wraps one
 * TreeTableStructure: through GetValue it hands the first two columns that structure itself and
 * the last three a fresh LabelColorData. TreeTableViewRenderer draws the checkbox, icon and name,
 * or the direction image and label, from the structure, while LabelTreeTableViewRendererColor
 * draws the LabelColorData text in its colour. Edits go through SetValue, which updates the item
 * and raises a change event on the model.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using _3S.CoDeSys.Controls.Controls;
using _3S.CoDeSys.Core.Objects;
using VeldaTra.Properties;

namespace VeldaTra.GDS_Object
{
    /// <summary>
    /// Fixed text colours by row state or kind, e.g. red for invalid and dark green for input
    /// entries.
    /// </summary>
    internal static class NodeColor
    {
        internal static readonly Color Normal = Color.Black;

        internal static readonly Color Invalid = Color.Red;

        internal static readonly Color Outdated = Color.Goldenrod;

        internal static readonly Color Attribute = Color.Gray;

        internal static readonly Color Input = Color.DarkGreen;

        internal static readonly Color Output = Color.Blue;
    }

    /// <summary>
    /// This is the model class that defines the structure of the
    /// tree table model. It is in control of both the data and also 
    /// of which view renderer and view editor classes
    /// render the UI. 
    /// </summary>
    internal class TreeTableModel : AbstractTreeTableModel
    {
        /// <summary>
        /// Column order matters. The first two columns use TreeTableViewRenderer, which expects a
        /// TreeTableStructure in the cell, and the last three use LabelTreeTableViewRendererColor,
        /// which expects a LabelColorData, matching what TreeTableNode.GetValue returns for each
        /// column.
        /// </summary>
        public TreeTableModel()
        {
            // Add in the various columns needed
            UnderlyingModel.AddColumn(Resources.GDSTTVVariable, HorizontalAlignment.Left,
                new TreeTableViewRenderer(), new IconAndTextEditor(), false);

            UnderlyingModel.AddColumn(Resources.GDSTTVDirection, HorizontalAlignment.Left,
                new TreeTableViewRenderer(), new IconAndTextEditor(), false);

            UnderlyingModel.AddColumn(Resources.GDSTTVType, HorizontalAlignment.Left,
                new LabelTreeTableViewRendererColor(false), TextBoxTreeTableViewEditor.TextBox, false);

            UnderlyingModel.AddColumn(Resources.GDSTTVComment, HorizontalAlignment.Left,
                new LabelTreeTableViewRendererColor(false), TextBoxTreeTableViewEditor.TextBox, false);

            UnderlyingModel.AddColumn(Resources.GDSTTVPort, HorizontalAlignment.Left,
                new LabelTreeTableViewRendererColor(false), TextBoxTreeTableViewEditor.TextBox, false);
        }

        /// <summary>
        /// Removes every root node, and with them their children, from the underlying model.
        /// </summary>
        public void RemoveAllNodes()
        {
            UnderlyingModel.ClearRootNodes();
        }

        public void AddRootNode(TreeTableNode node)
        {
            UnderlyingModel.AddRootNode(node);
        }
    }

    /// <summary>
    /// This is the treetable node that can be added tot he treetable.
    /// The parent and children can also specified here. 
    /// This is linked to the TreeTableModel class.
    /// </summary>
    internal class TreeTableNode : ITreeTableNode2, IComparable
    {
        /// <summary>
        /// The row's data, shared by reference: SetValue's type, comment and GDS edits change this
        /// same object, so any other holder of it sees them.
        /// </summary>
        public TreeTableStructure _item;
        private TreeTableNode _parent;
        private TreeTableModel _model;
        private List<ITreeTableNode> _children = new List<ITreeTableNode>();

        /// <summary>
        /// Builds only one level, because each child node is created with null children. When
        /// children is null, _children keeps its empty initial list and ChildCount is 0.
        /// </summary>
        public TreeTableNode(TreeTableNode parent, TreeTableStructure item, TreeTableModel model,
            IEnumerable<TreeTableStructure> children)
        {
            _item = item;
            _parent = parent;
            _model = model;
            List<ITreeTableNode> list = new List<ITreeTableNode>();
            if (children != null)
            {
                foreach (TreeTableStructure child in children)
                {
                    list.Add(new TreeTableNode(this, child, model, null));
                }
                _children = list;
            }
        }

        public int ChildCount
        {
            get
            {
                return _children.Count();
            }
        }

        public bool HasChildren
        {
            get
            {
                return ChildCount > 0;
            }
        }

        public ITreeTableNode Parent
        {
            get
            {
                return _parent;
            }
        }

        /// <summary>
        /// The list indexer throws ArgumentOutOfRangeException for an index outside
        /// 0..ChildCount-1.
        /// </summary>
        public ITreeTableNode GetChild(int nIndex)
        {
            return _children[nIndex];
        }

        /// <summary>
        /// Returns -1 when the node is not one of this node's direct children.
        /// </summary>
        public int GetIndex(ITreeTableNode node)
        {
            return _children.IndexOf(node);
        }

        public string GetToolTipText(int nColumnIndex)
        {
            return string.Empty;
        }

        /// <summary>
        /// The name and direction columns both get the same TreeTableStructure, and the renderer
        /// chooses what to draw by column index. The other three columns get a new LabelColorData
        /// on every call, which reads the item's current values when asked.
        /// </summary>
        public object GetValue(int nColumnIndex)
        {
            // Name
            if (nColumnIndex == TreeTableViewIndex.INDEX_NAME)
            {
                return _item;
            }
            // Direction
            else if (nColumnIndex == TreeTableViewIndex.INDEX_DIRECTION)
            {
                return _item;
            }
            // Type
            else if (nColumnIndex == TreeTableViewIndex.INDEX_TYPE)
            {
                // For Column which has Editable function, return structure which contain color and Text
                return new LabelColorData(_item, TreeTableViewIndex.INDEX_TYPE);
            }
            // Comment
            else if (nColumnIndex == TreeTableViewIndex.INDEX_COMMENT)
            {
                return new LabelColorData(_item, TreeTableViewIndex.INDEX_COMMENT);
            }
            // Ports
            else if (nColumnIndex == TreeTableViewIndex.INDEX_GDS)
            {
                return new LabelColorData(_item, TreeTableViewIndex.INDEX_GDS);
            }

            // Any index outside the five columns throws.
            throw new ArgumentOutOfRangeException("nColumnIndex");
        }

        /// <summary>
        /// Specify if column is editable. 
        /// </summary>
        public bool IsEditable(int nColumnIndex)
        {
            // Both named cases and the default branch return false, so every column reports not
            // editable.
            switch (nColumnIndex)
            {
                case TreeTableViewIndex.INDEX_NAME:
                case TreeTableViewIndex.INDEX_DIRECTION:
                    return false;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Handles the case where the check box next to the text is clicked.
        /// </summary>
        internal CheckState HandleCheckBoxClick()
        {
            // Computes the toggled state without storing it: Checked gives Unchecked, while
            // Unchecked or Indeterminate gives Checked.
            if (_item.CheckState == CheckState.Checked)
            {
                return CheckState.Unchecked;
            }
            return CheckState.Checked;
        }

        /// <summary>
        /// A value that is not a TreeTableStructure is ignored and raises no event. For name and
        /// direction the whole item is replaced; for type, comment and GDS only that one field is
        /// copied into the existing item. Each accepted change raises a model change event for this
        /// node under its parent, with index -1.
        /// </summary>
        public void SetValue(int nColumnIndex, object value)
        {
            // Name
            if (nColumnIndex == TreeTableViewIndex.INDEX_NAME)
            {
                var newItem = value as TreeTableStructure;
                if (newItem != null)
                {
                    _item = newItem;
                    _model.RaiseChanged(new TreeTableModelEventArgs(_parent, -1, this));
                }
            }
            // Direction
            else if(nColumnIndex == TreeTableViewIndex.INDEX_DIRECTION)
            {
                var newItem = value as TreeTableStructure;
                if (newItem != null)
                {
                    _item = newItem;
                    _model.RaiseChanged(new TreeTableModelEventArgs(_parent, -1, this));
                }
            }
            // Type
            else if (nColumnIndex == TreeTableViewIndex.INDEX_TYPE)
            {
                var newItem = value as TreeTableStructure;
                if (newItem != null)
                {
                    _item.VarType = newItem.VarType;
                    _model.RaiseChanged(new TreeTableModelEventArgs(_parent, -1, this));
                }
            }
            // Comment
            else if (nColumnIndex == TreeTableViewIndex.INDEX_COMMENT)
            {
                var newItem = value as TreeTableStructure;
                if (newItem != null)
                {
                    _item.Comment = newItem.Comment;
                    _model.RaiseChanged(new TreeTableModelEventArgs(_parent, -1, this));
                }
            }
            // Ports
            else if (nColumnIndex == TreeTableViewIndex.INDEX_GDS)
            {
                var newItem = value as TreeTableStructure;
                if (newItem != null)
                {
                    _item.GDS = newItem.GDS;
                    _model.RaiseChanged(new TreeTableModelEventArgs(_parent, -1, this));
                }
            }
            else
            {
                // Unknown columns throw IndexOutOfRangeException here, whereas GetValue throws
                // ArgumentOutOfRangeException.
                throw new IndexOutOfRangeException();
            }
        }

        /// <summary>
        /// Swaps two entries in place without raising a model change event; both indices must be
        /// valid or the list indexer throws.
        /// </summary>
        public void SwapChildren(int nIndex1, int nIndex2)
        {
            ITreeTableNode tmp = _children[nIndex1];
            _children[nIndex1] = _children[nIndex2];
            _children[nIndex2] = tmp;
        }

        /// <summary>
        /// Compares by item name using the culture-sensitive string.CompareTo; obj must be a
        /// TreeTableNode or the cast throws InvalidCastException.
        /// </summary>
        public int CompareTo(object obj)
        {
            string stName = _item.Name;
            // Nodes are compared by the names of their items.
            string stOtherName = ((TreeTableNode)obj)._item.Name;

            return stName.CompareTo(stOtherName);
        }
    }

    /// <summary>
    /// This is the interface that is implemented to determine how
    /// the cell is rendered in the UI. 
    /// </summary>
    internal class TreeTableViewRenderer : ITreeTableViewRenderer3
    {
        /// <summary>
        /// Measuring and drawing share this format so measured widths match drawn text: left
        /// aligned, vertically centred, no wrapping or trimming, trailing spaces counted, and
        /// ampersands shown literally.
        /// </summary>
        private static readonly StringFormat LEFT_FORMAT;
        static TreeTableViewRenderer()
        {
            LEFT_FORMAT = new StringFormat(StringFormat.GenericTypographic);
            LEFT_FORMAT.Alignment = StringAlignment.Near;
            LEFT_FORMAT.FormatFlags = StringFormatFlags.MeasureTrailingSpaces | StringFormatFlags.NoWrap;
            LEFT_FORMAT.HotkeyPrefix = System.Drawing.Text.HotkeyPrefix.None;
            LEFT_FORMAT.LineAlignment = StringAlignment.Center;
            LEFT_FORMAT.Trimming = StringTrimming.None;
        }

        internal TreeTableViewRenderer()
        {
        }

        /// <summary>
        /// Measures the item's name with the view's font and LEFT_FORMAT for whichever column asks.
        /// A cell without a TreeTableStructure still gets the icon slot and the final 2 px, plus
        /// the checkbox in the name column.
        /// </summary>
        public int GetPreferredWidth(TreeTableViewNode node, int nColumnIndex, Graphics g)
        {
            if (node == null)
                throw new ArgumentNullException("node");

            if (g == null)
                throw new ArgumentNullException("g");

            TreeTableView tree = node.View;
            if (tree == null)
                throw new ArgumentException("The node is not associated with a view.");

            TreeTableStructure item = node.CellValues[nColumnIndex] as TreeTableStructure;

            // Width budget is the icon width plus 6 px of padding; e.g. with a 16 px icon and a
            // 100 px name: 16+6+100+12+2 = 136. Column 0 adds the checkbox image drawn before it.
            int nPreferredWidth = SystemInformation.SmallIconSize.Width + 6;
            if (nColumnIndex == TreeTableViewIndex.INDEX_NAME)
            {
                // The checkbox width is added for the name column even when the cell holds no
                // item.
                nPreferredWidth += Common.Checkbox_Checked.Width;
            }
            if (item != null)
            {
                if (item.Name != null)
                {
                    nPreferredWidth += (int)g.MeasureString(item.Name,
                       tree.Font, -1, LEFT_FORMAT).Width;

                    // Allows for the 12 px gap DrawCell leaves after the name.
                    nPreferredWidth += 12;
                }
               
            }
            nPreferredWidth += 2;
            return nPreferredWidth;
        }

        /// <summary>
        /// Shifts the cell bounds right by the checkbox width so the editable area starts beside
        /// the checkbox; e.g. x=40 and width=200 with a 16 px checkbox image give x=56 and
        /// width=184.
        /// </summary>
        public Rectangle GetEditableArea(TreeTableViewNode node, int nColumnIndex, Graphics g)
        {
            if (node == null)
                throw new ArgumentNullException("node");

            TreeTableStructure item = (TreeTableStructure)node.CellValues[nColumnIndex];

            Rectangle r = node.GetBounds(nColumnIndex, CellBoundsPortion.Bounds);
            r.X += Common.Checkbox_Checked.Width;
            r.Width -= Common.Checkbox_Checked.Width;

            return r;
        }

        /// <summary>
        /// Draws only the name and direction columns; any other column index falls through the
        /// switch and the cell stays blank. Here r acts as a cursor consumed left to right, with
        /// each drawn part moving r.X forward and shrinking r.Width.
        /// </summary>
        public void DrawCell(TreeTableViewNode node, int nColumnIndex, Graphics g)
        {
            if (node == null)
                throw new ArgumentNullException("node");

            if (g == null)
                throw new ArgumentNullException("g");

            TreeTableView tree = node.View;
            if (tree == null)
                throw new ArgumentException("The node is not associated with a view.");

            TreeTableStructure item = node.CellValues[nColumnIndex] as TreeTableStructure;

            Rectangle r = node.GetBounds(nColumnIndex, CellBoundsPortion.Bounds);
            switch (nColumnIndex)
            {
                // Variable Name
                // Column 0
                case TreeTableViewIndex.INDEX_NAME:
                    if(item != null)
                    {
                        // Centres the checkbox vertically: in a cell 20 px high, a 16 px image
                        // gets a top offset of (20-16)/2 = 2.
                        Image check = Common.ImageForCheckState(item.CheckState, item.CheckboxEnabled);
                        Rectangle bounds = new Rectangle(r.Left, r.Top + (r.Height - check.Height) / 2, check.Width, check.Height);
                        g.DrawImageUnscaled(check, bounds);
                        r.X += check.Width;
                        r.Width -= check.Width;

                        if (item.Icon != null)
                        {
                            Rectangle iconBounds = new Rectangle(r.Left + 2, r.Top + (r.Height - SystemInformation.SmallIconSize.Height) / 2, 
                                SystemInformation.SmallIconSize.Width, SystemInformation.SmallIconSize.Height);
                            g.DrawIcon(item.Icon, iconBounds);
                        }
                        // The icon slot is skipped even when the item has no icon, which keeps
                        // names in the column aligned.
                        r.X += SystemInformation.SmallIconSize.Width + 6;
                        r.Width -= SystemInformation.SmallIconSize.Width + 6;

                        if (item.Name != null)
                        {
                            int nTextWidth = 0;
                            // The brush and the regular-style copy of the view font are created
                            // for each draw and disposed at the end of the using block.
                            using (Brush colorText = new SolidBrush(item.TextColor))
                            using (Font font = new Font(tree.Font, FontStyle.Regular))
                            {
                                g.DrawString(item.Name, font, colorText, r, LEFT_FORMAT);

                                nTextWidth = (int)g.MeasureString(item.Name, font, -1, LEFT_FORMAT).Width;
                            }
                            r.X += nTextWidth + 12;
                            r.Width -= nTextWidth + 12;
                        }
                    }
                    break;

                //Direction
                //Column 1
                case TreeTableViewIndex.INDEX_DIRECTION:
                    if (item != null)
                    {
                        // When no direction image comes back, only the text label is drawn,
                        // starting at the cell's left edge.
                        Image imageDirection = Common.ImageForDirection(item.Direction);
                        if (item.DirectionLocked && imageDirection != null)
                        {
                            // A locked direction is drawn with a grey copy of its image; the
                            // temporary Bitmap copy is disposed once ToGrayScale has produced the
                            // new bitmap.
                            using (Bitmap original = new Bitmap(imageDirection))
                            {
                                imageDirection = ToGrayScale(original);
                            }
                        }
                        
                        if (imageDirection != null)
                        {
                            Rectangle bounds = new Rectangle(r.Left, r.Top + (r.Height - imageDirection.Height) / 2, imageDirection.Width, imageDirection.Height);
                            g.DrawImageUnscaled(imageDirection, bounds);
                            r.X += imageDirection.Width;
                            r.Width -= imageDirection.Width;

                            r.X += SystemInformation.SmallIconSize.Width + 6;
                            r.Width -= SystemInformation.SmallIconSize.Width + 2;
                        }
                        
                        int nTextWidth = 0;
                        string direction = "";
                        // Any direction other than Input or Output draws an empty label.
                        switch (item.Direction)
                        {
                            case VarDirection.Input:
                                direction = "Input";
                                break;
                            case VarDirection.Output:
                                direction = "Output";
                                break;
                            case VarDirection.None:
                                direction = "";
                                break;
                        }
                        Brush directionColor;
                        // A locked direction draws its label in gray; otherwise the item's own
                        // text colour is used.
                        if (item.DirectionLocked)
                            directionColor = new SolidBrush(Color.Gray);
                        else
                            directionColor = new SolidBrush(item.TextColor);

                        g.DrawString(direction, tree.Font, directionColor, r, LEFT_FORMAT);

                        nTextWidth = (int)g.MeasureString(direction, tree.Font, -1, LEFT_FORMAT).Width;
                        r.X += nTextWidth + 12;
                        r.Width -= nTextWidth + 12;
                        // The brush is created on every draw, so it is released here.
                        directionColor.Dispose();
                        // The greyed copy of a locked direction is drawn once and released.
                        if (item.DirectionLocked)
                        {
                            imageDirection?.Dispose();
                        }
                    }

                    break;
            }
        }

        /// <summary>
        /// Identifies this renderer's kind of cell; LabelTreeTableViewRendererColor reports a
        /// different value.
        /// </summary>
        public string RendererType
        {
            get
            {
                return "GDSObjectVariableDirectionColor";
            }
        }

        /// <summary>
        /// Gets Serialized representation for the cell value.  
        /// </summary>
        public Dictionary<string, string> GetSerializedRepresentation(TreeTableViewNode node, int nColumnIndex)
        {
            // Describes the cell as key/value strings: the colour as hex and name, the check state
            // and the direction for both columns, plus DisplayName holding the name in the name
            // column or the Input/Output label in the direction column.
            var dic = new Dictionary<string, string>();

            if (node == null)
                throw new ArgumentNullException("node");

            if (node.View == null)
                throw new ArgumentException("The node is not associated with a view.");

            TreeTableStructure item = node.CellValues[nColumnIndex] as TreeTableStructure;
            Rectangle r = node.GetBounds(nColumnIndex, CellBoundsPortion.Bounds);

            // The alpha byte is masked off, so Color.Blue (ARGB FF0000FF) becomes "#0000FF".
            dic["ColorHex"] = string.Format("#{0:X6}", item.TextColor.ToArgb() & 0x00FFFFFF);
            dic["ColorName"] = item.TextColor.Name;
            dic["CheckState"] = item.CheckState.ToString();
            dic["Direction"] = item.Direction.ToString();

            switch (nColumnIndex)
            {
                case TreeTableViewIndex.INDEX_NAME:
                    if (item != null)
                    {
                        dic["DisplayName"] = item.Name;
                    }
                    break;

                case TreeTableViewIndex.INDEX_DIRECTION:
                    if (item != null)
                    {
                        string direction = "";
                        switch (item.Direction)
                        {
                            case VarDirection.Input:
                                direction = "Input";
                                break;
                            case VarDirection.Output:
                                direction = "Output";
                                break;
                            case VarDirection.None:
                                direction = "";
                                break;
                        }
                        dic["DisplayName"] = direction;
                    }
                    break;
            }
            return dic;
        }
  
        /// <summary>
        /// Tooltips are never requested for these cells.
        /// </summary>
        public bool NeedsTooltip(TreeTableViewNode node, int nColumnIndex)
        {
            return false;
        }

        /// <summary>
        /// Builds a new bitmap of the same size pixel by pixel, with gray = 0.3 R + 0.59 G + 0.11 B
        /// and the alpha kept; e.g. pure red (255,0,0) becomes gray 76. The result is a new bitmap
        /// that the caller disposes.
        /// </summary>
        private Bitmap ToGrayScale(Bitmap bitmap)
        {
            Bitmap grayImage = new Bitmap(bitmap.Width, bitmap.Height);
            for (int i = 0; i < bitmap.Width; i++)
            {
                for (int j = 0; j < bitmap.Height; j++)
                {
                    //Get the pixel from bitmap as Color
                    Color pixel = bitmap.GetPixel(i, j);

                    //Create GreyScale image value from bitmap by sum it as a percentage
                    int grayScale = (int)((pixel.R * 0.3) + (pixel.G * 0.59) + (pixel.B * 0.11));

                    //Store all color element into color
                    grayImage.SetPixel(i, j, Color.FromArgb(pixel.A, grayScale, grayScale, grayScale));
                }
            }
            return grayImage;
        }

        /// <summary>
        /// Returns the item's name for both columns, including the direction column, and an empty
        /// string when the cell holds no TreeTableStructure.
        /// </summary>
        public string GetStringRepresentation(TreeTableViewNode node, int nColumnIndex)
        {
            if (node == null)
                throw new ArgumentNullException("node");

            TreeTableStructure item = node.CellValues[nColumnIndex] as TreeTableStructure;
            if (item == null)
            {
                return string.Empty;
            }

            return item.Name;
        }
    }


    /// <summary>
    /// Label renderer for the type, comment and GDS columns; it takes both text and colour from the
    /// LabelColorData that GetValue puts in each cell.
    /// </summary>
    internal class LabelTreeTableViewRendererColor : LabelTreeTableViewRenderer, ITreeTableViewRenderer3
    {
        public LabelTreeTableViewRendererColor(bool bPathEllipses)
            : base(bPathEllipses)
        {
        }

        /// <summary>
        /// Declared with new. Because the class relists ITreeTableViewRenderer3, calls through that
        /// interface get this value, while calls through a LabelTreeTableViewRenderer reference
        /// still get the base one.
        /// </summary>
        public new string RendererType
        {
            get
            {
                return "GDSObjectTextAndColor";
            }
        }

        /// <summary>
        /// Gets Serialized representation for the cell value.  
        /// </summary>
        public Dictionary<string, string> GetSerializedRepresentation(TreeTableViewNode node, int nColumnIndex)
        {
            // Serializes the cell as the colour hex, the colour name and the text with leading and
            // trailing whitespace trimmed.
            var dic = new Dictionary<string, string>();

            if (node == null)
                throw new ArgumentNullException("node");

            if (node.View == null)
                throw new ArgumentException("The node is not associated with a view.");

            LabelColorData data = node.CellValues[nColumnIndex] as LabelColorData;
            Rectangle r = node.GetBounds(nColumnIndex, CellBoundsPortion.Bounds);

            dic["ColorHex"] = string.Format("#{0:X6}", data.ColorText.ToArgb() & 0x00FFFFFF);
            dic["ColorName"] = data.ColorText.Name;
            dic["Text"] = data.Text.Trim();

            return dic;
        }

        public bool NeedsTooltip(TreeTableViewNode node, int nColumnIndex)
        {
            return false;
        }

        /// <summary>
        /// Returns a new brush in the item's current text colour on each call; the cell must hold a
        /// LabelColorData.
        /// </summary>
        protected override Brush GetForeColorBrush(TreeTableViewNode node, int nColumnIndex)
        {
            return new SolidBrush((node.CellValues[nColumnIndex] as LabelColorData).ColorText);
        }

        /// <summary>
        /// Converts the cell value through LabelColorData.Text, so the label shows the type,
        /// comment or GDS string that matches its column.
        /// </summary>
        protected override string ConvertToString(object value)
        {
            return (value as LabelColorData).Text;
        }
    }
}
