/*
 * Supplies shared UI helpers and a row type for cross-reference results. Common holds a
 * case-insensitive string comparer and picks checkbox and variable-direction images by state.
 * CrossRefNode wraps an ICrossReferenceNode and serves it both as a leaf row of a tree table and
 * as an IMessage: GetValue and GetStringValue map the column indices to the wrapped node's texts,
 * the IMessage members expose its source position, and Print draws it as a printed row. Whether
 * the access info carries a non-empty MessageGuid changes the POU column text, blanks the comment
 * column and decides which guid PositionGuid reports.
 */
using _3S.CoDeSys.Core;
using _3S.CoDeSys.Core.LanguageModel;
using _3S.CoDeSys.Core.Messages;
using _3S.CoDeSys.Core.Objects;
using _3S.CoDeSys.Controls.Controls;
using _3S.CoDeSys.LanguageModelUtilities;
using _3S.CoDeSys.Utilities;
using System;
using System.Drawing;
using System.Windows.Forms;
using VeldaTra.Properties;

namespace VeldaTra.GDS_Object
{
    /// <summary>
    /// Static holder for the comparer, the images and the image lookups; the images are loaded once
    /// from the resources when the class is first used.
    /// </summary>
    internal static class Common
    {
        /// <summary>
        /// Text of the possble main function of a POU
        /// </summary>
        internal const string MAIN_NAME = "__Main()";
        /// <summary>
        /// StringComparer used for any string comparison
        /// </summary>
        internal static StringComparer CommonStringComparer
        {
            // Ordinal and case-insensitive, so "Main" and "MAIN" compare equal and no culture
            // rules apply.
            get { return StringComparer.OrdinalIgnoreCase; }
        }

        #region Images
        /// <summary>
        /// Image used for checkbox checked
        /// </summary>
        internal static readonly Image Checkbox_Checked = Resources.checkbox_checked;
        /// <summary>
        /// Image used for checkbox wildcard
        /// </summary>
        internal static readonly Image Checkbox_Wildcard = Resources.Checkbox_Wildcard;
        /// <summary>
        /// Image used for checkbox unchecked
        /// </summary>
        internal static readonly Image Checkbox_Unchecked = Resources.checkbox_unchecked;
        /// <summary>
        /// Image used for checkbox indeterminate
        /// </summary>
        internal static readonly Image Checkbox_Indeterminate = Resources.checkbox_indeterminate;
        
        /// <summary>
        /// Image used for checkbox checked disabled
        /// </summary>
        internal static readonly Image Checkbox_Disabled_Checked = Resources.checkbox_disabled_checked;
        /// <summary>
        /// Image used for checkbox wildcard disabled
        /// </summary>
        internal static readonly Image Checkbox_Disabled_Wildcard = Resources.Checkbox_Disabled_Wildcard;
        /// <summary>
        /// Image used for checkbox unchecked disabled
        /// </summary>
        internal static readonly Image Checkbox_Disabled_Unchecked = Resources.checkbox_disabled_unchecked;
        /// <summary>
        /// Image used for checkbox indetermined disabled
        /// </summary>
        internal static readonly Image Checkbox_Disabled_Indeterminate = Resources.checkbox_disabled_indeterminate;

        /// <summary>
        /// Image used for VarInput
        /// </summary>
        internal static readonly Image VarDirection_Input = Resources.VarInputSmall.ToBitmap();
        /// <summary>
        /// Image used for VarOutput
        /// </summary>
        internal static readonly Image VarDirection_Output = Resources.VarOutputSmall.ToBitmap();

        /// <summary>
        /// Returns the appropriate image for a CheckState
        /// </summary>
        /// <param name="checkState">The <see cref="CheckState"/> to show an image for</param>
        /// <param name="bEnabled">Distinction if the image should be an active one or a disabled on version</param>
        /// <returns>The <see cref="Image"/>, that goes with the <paramref name="checkState"/></returns>
        internal static Image ImageForCheckState(CheckState checkState, bool bEnabled)
        {
            // Only the three CheckState values map to an image; any other value, such as an
            // out-of-range cast, gives null. bEnabled chooses between the normal and the disabled
            // image of the same state.
            switch (checkState)
            {
                case CheckState.Checked:
                    return bEnabled ? Checkbox_Checked : Checkbox_Disabled_Checked;
                case CheckState.Unchecked:
                    return bEnabled ? Checkbox_Unchecked : Checkbox_Disabled_Unchecked;
                case CheckState.Indeterminate:
                    return bEnabled ? Checkbox_Indeterminate : Checkbox_Disabled_Indeterminate;
                default:
                    return null;
            }
        }

        /// <summary>
        /// None and unknown values give null, so callers must accept a missing image.
        /// </summary>
        internal static Image ImageForDirection(VarDirection direction)
        {
            switch(direction)
            {
                case VarDirection.Input:
                    return VarDirection_Input;
                case VarDirection.Output:
                    return VarDirection_Output;
                case VarDirection.None:
                default:
                    return null;
            }
        }
        #endregion
    }

    /// <summary>
    /// A leaf row for one cross-reference hit: it has no children and no parent, all cells are
    /// read-only, and its message severity is Reference.
    /// </summary>
    internal class CrossRefNode : ITreeTableNode, IMessage
    {
        /// <summary>
        /// Column indices used by GetValue and by Print, whose width list is walked from index 0
        /// upward, so that list may have at most eight entries.
        /// </summary>
        public const int COLIDX_POU = 0;
        public const int COLIDX_NAME = 1;
        public const int COLIDX_ACCESS = 2;
        public const int COLIDX_TYPE = 3;
        public const int COLIDX_SCOPE = 4;
        public const int COLIDX_ADDRESS = 5;
        public const int COLIDX_LOCATION = 6;
        public const int COLIDX_COMMENT = 7;

        /// <summary>
        /// Every private accessor below reads straight through this node, so the values reflect its
        /// current state rather than a copy taken in the constructor.
        /// </summary>
        private readonly ICrossReferenceNode _baseNode;
        /// <summary>
        /// Only stored and returned by Activated; nothing in this class reads it.
        /// </summary>
        private bool _bActivated;
        /// <summary>
        /// Given by the caller and only handed back through SequenceNumber.
        /// </summary>
        private readonly int _nSequenceNumber;

        public CrossRefNode(ICrossReferenceNode baseNode, int nSequenceNumber)
        {
            _baseNode = baseNode;
            _nSequenceNumber = nSequenceNumber;
        }

        /// <summary>
        /// Named like fields but computed on each read from the wrapped node.
        /// </summary>
        private ISignature _signature
        {
            get
            {
                return this._baseNode.Signature;
            }
        }

        private IMetaObject _metaObject
        {
            get
            {
                return this._baseNode.MetaObject;
            }
        }

        private string _stLocation
        {
            get
            {
                return this._baseNode.Location;
            }
        }

        private IAccessInfo _accessInfo
        {
            get
            {
                return this._baseNode.AccessInfo;
            }
        }

        private IIdentifierInfo _identInfo
        {
            get
            {
                return this._baseNode.IdentifierInfo;
            }
        }

        #region Custom
        /// <summary>
        /// Returns the same text as the COLIDX_NAME column.
        /// </summary>
        internal string GetNameText()
        { 
            return this._baseNode.NameText; 
        }
        #endregion

        #region ITreeTableNode Members

        public bool HasChildren
        {
            get { return false; }
        }

        public int ChildCount
        {
            get
            {
                return 0;
            }
        }

        /// <summary>
        /// The POU column returns a cell-data object, while the other columns return strings. For
        /// the POU label, an entry with a signature and no MessageGuid gets the qualified name,
        /// such as "FB_Motor.Start"; an entry tied to a message falls back to the meta object's
        /// name; with neither it shows "???".
        /// </summary>
        public object GetValue(int nColumnIndex)
        {
            switch (nColumnIndex)
            {
                case CrossRefNode.COLIDX_POU:
                    string nodeName;
                    if (this._signature != null && this.MessageGuid == Guid.Empty)
                    {
                        nodeName = this.GetQualifiedName();
                    }
                    else if (this._metaObject != null)
                    {
                        nodeName = this._metaObject.Name;
                    }
                    else
                    {
                        nodeName = "???";
                    }
                    return new CrossRefIconLabelTreeTableViewCellData(this, nodeName);

                case CrossRefNode.COLIDX_NAME:
                    return this._baseNode.NameText;

                case CrossRefNode.COLIDX_ACCESS:
                    return this._baseNode.AccessText;

                case CrossRefNode.COLIDX_TYPE:
                    return this._baseNode.TypeText;

                case CrossRefNode.COLIDX_SCOPE:
                    return this._baseNode.ScopeTypeText;

                case CrossRefNode.COLIDX_ADDRESS:
                    return this._baseNode.AddressText;

                case CrossRefNode.COLIDX_LOCATION:
                    return this._stLocation;

                case CrossRefNode.COLIDX_COMMENT:
                    // Entries tied to a message show an empty comment cell.
                    if (this.MessageGuid == Guid.Empty)
                    {
                        return this._baseNode.CommentText;
                    }
                    else
                    {
                        return string.Empty;
                    }

                default:
                    // Any index outside 0 to 7 throws.
                    throw new ArgumentOutOfRangeException("nColumnIndex");
            }
        }

        /// <summary>
        /// The POU column is answered from POUName because GetValue returns a cell-data object
        /// there, not a string; so a message-bound row sorts or searches by its qualified name even
        /// when its label shows the meta object name. Other columns take GetValue's string,
        /// uppercased with the invariant culture when asked.
        /// </summary>
        public string GetStringValue(int nColumnIndex, bool bUppercase)
        {
            if (nColumnIndex == CrossRefNode.COLIDX_POU)
            {
                if (bUppercase)
                {
                    return this.POUName.ToUpperInvariant();
                }
                else
                {
                    return this.POUName;
                }
            }
            else
            {
                string val = this.GetValue(nColumnIndex) as string;
                if (bUppercase)
                {
                    val = val.ToUpperInvariant();
                }
                return val;
            }
        }

        public void SetValue(int nColumnIndex, object value)
        {
            // Matches IsEditable, which reports every column as not editable.
            throw new InvalidOperationException("This cell is read-only.");
        }

        /// <summary>
        /// -1 because this node never has children to find.
        /// </summary>
        public int GetIndex(ITreeTableNode node)
        {
            return -1;
        }

        public void SwapChildren(int nIndex1, int nIndex2)
        {
        }

        /// <summary>
        /// A leaf has no valid child index, so every call throws.
        /// </summary>
        public ITreeTableNode GetChild(int nIndex)
        {
            throw new ArgumentOutOfRangeException("nIndex");
        }

        public bool IsEditable(int nColumnIndex)
        {
            return false;
        }

        public ITreeTableNode Parent
        {
            get { return null; }
        }

        #endregion

        #region IMessage Members

        public IMetaObject MetaObject
        {
            get { return this._metaObject; }
        }

        public ISourcePosition SourcePosition
        {
            get
            {
                if (this._accessInfo != null)
                {
                    return this._accessInfo.Position;
                }
                return null;
            }
        }

        public bool Activated
        {
            get
            {
                return _bActivated;
            }
            set
            {
                _bActivated = value;
            }
        }

        public IAccessInfo AccessInfo
        {
            get { return this._accessInfo; }
        }

        /// <summary>
        /// Looks up where the referenced identifier is declared. The signature's library path is
        /// matched case-insensitively against the open projects' Ids, and the primary project is
        /// used when none matches. moStub is set whenever the object exists, even if the result is
        /// null because there is no variable; on the early returns it stays null.
        /// </summary>
        public ISourcePosition GetDeclarationPosition(out IMetaObjectStub moStub)
        {
            moStub = null;
            if (this._identInfo == null || this._identInfo.Signature == null)
            {
                return null;
            }

            IProject proj = GetProjectByLibraryId(this._identInfo.Signature.LibraryPath);
            int nProjectHandle = APEnvironment.Engine.Projects.PrimaryProject.Handle;
            if (proj != null)
            {
                nProjectHandle = proj.Handle;
            }

            if (APEnvironment.ObjectMgr.ExistsObject(nProjectHandle, this._identInfo.Signature.ObjectGuid))
            {
                moStub = APEnvironment.ObjectMgr.GetMetaObjectStub(nProjectHandle, this._identInfo.Signature.ObjectGuid);

                if (moStub != null && this._identInfo.Variable != null)
                {
                    return this._identInfo.Variable.SourcePosition;
                }
            }
            return null;
        }

        /// <summary>
        /// Linear search returning the first project whose Id matches, or null.
        /// </summary>
        static IProject GetProjectByLibraryId(string stLibraryId)
        {
            foreach (IProject proj in APEnvironment.Engine.Projects.Projects)
            {
                if (string.Compare(proj.Id, stLibraryId, StringComparison.OrdinalIgnoreCase) == 0)
                {
                    return proj;
                }
            }
            return null;
        }

        public string POUName
        {
            get
            {
                return this.GetQualifiedName();
            }
        }

        /// <summary>
        /// Builds the name shown for the POU. Actions, methods and method declarations are prefixed
        /// with their parent's name when the parent exists in the project of the access position.
        /// For a property accessor, "__getSpeed" becomes "Speed.Get", giving "FB_Motor.Speed.Get";
        /// with the transition attribute the suffix is left off, giving "FB_Motor.Speed". Replace
        /// removes every occurrence of the marker, not just the leading one.
        /// </summary>
        private string GetQualifiedName()
        {
            if (this._signature == null)
            {
                return "???";
            }

            if (this._signature.POUType == Operator.Action ||
                this._signature.POUType == Operator.Method ||
                this._signature.POUType == Operator.MethodDecl)
            {
                // If any of these checks fails, the plain OrgName is returned below without a
                // parent prefix.
                if (this._signature.ParentObjectGuid != Guid.Empty &&
                    this._accessInfo != null && this._accessInfo.Position != null &&
                    APEnvironment.ObjectMgr.ExistsObject(this._accessInfo.Position.ProjectHandle, this._signature.ParentObjectGuid))
                {
                    string parentName = APEnvironment.ObjectMgr.GetMetaObjectStub(
                        this._accessInfo.Position.ProjectHandle, this._signature.ParentObjectGuid).Name;
                    string thisName = this._signature.OrgName;
                    if (this._signature.HasAttribute(CompileAttributes.ATTRIBUTE_PROPERTY))
                    {
                        if (thisName.StartsWith("__get"))
                        {
                            thisName = thisName.Replace("__get", "");
                            if (!this._signature.HasAttribute(CompileAttributes.ATTRIBUTE_TRANSITION))
                            {
                                thisName += ".Get";
                            }
                        }
                        if (thisName.StartsWith("__set"))
                        {
                            thisName = thisName.Replace("__set", "");
                            if (!this._signature.HasAttribute(CompileAttributes.ATTRIBUTE_TRANSITION))
                            {
                                thisName += ".Set";
                            }
                        }
                    }
                    return parentName + "." + thisName;
                }
            }
            return this._signature.OrgName;
        }

        public string Location
        {
            get
            {
                return this._stLocation;
            }
        }

        public int SequenceNumber
        {
            get
            {
                return this._nSequenceNumber;
            }
        }

        /// <summary>
        /// Prints the row in two passes so that nothing is drawn unless it fits. The first pass
        /// measures the tallest cell among the columns with a non-zero width, adds the height of
        /// the comment line, then a 12-pixel margin. If that total exceeds outRect.Height it
        /// returns -1 and draws nothing; otherwise it draws and returns the height used. Example: a
        /// tallest cell of 14 and a comment of 14 give 40, with the dotted separator drawn at Y +
        /// 34. alColumnWidths must have at least one entry, since index 0 is read for the comment
        /// indent.
        /// </summary>
        public int Print(Graphics g, Rectangle outRect, Font font, Brush brush, Pen pen, LList<int> alColumnWidths)
        {
            int nRow = 0,
                nCurColX = 0;

            for (int i = 0; i < alColumnWidths.Count; i++)
            {
                int nWidth = alColumnWidths[i];
                if (nWidth != 0)
                {
                    // Zero-width columns count as hidden and are neither measured nor drawn; the
                    // POU column prints its qualified name through GetStringValue.
                    Size size = g.MeasureString(GetStringValue(i, false), font, nWidth).ToSize();
                    if (size.Height > nRow)
                        nRow = size.Height;
                }
            }

            // 2. row for comment
            string strComment = this._baseNode.CommentText;
            // The comment line sits below the tallest cell, indented by the first column's width,
            // and may wrap across the rest of the row's width.
            Rectangle commentOutRect = new Rectangle(outRect.X + alColumnWidths[0], outRect.Y + nRow, outRect.Width - alColumnWidths[0], outRect.Height);
            if (strComment != String.Empty)
            {
                Size size = g.MeasureString("(*" + strComment + "*)", font, commentOutRect.Width).ToSize();
                nRow += size.Height;
            }

            nRow += 12; // margin

            if (nRow > outRect.Height)
            {
                return -1;
            }
            else
            {
                nCurColX = outRect.X;
                for (int i = 0; i < alColumnWidths.Count; i++)
                {
                    int nWidth = alColumnWidths[i];
                    if (nWidth != 0)
                    {
                        // Each cell starts at the row's top and may use the full remaining height
                        // for wrapping.
                        Rectangle rect = new Rectangle(nCurColX, outRect.Y, nWidth, outRect.Height);
                        g.DrawString(GetStringValue(i, false), font, brush, rect);
                        nCurColX += nWidth;
                    }
                }
                if (strComment != String.Empty)
                {
                    g.DrawString("(*" + strComment + "*)", font, brush, commentOutRect);
                }

                // The separator runs through the middle of the 12-pixel margin; the caller's pen
                // is left Solid afterwards, whatever style it had before.
                pen.DashStyle = System.Drawing.Drawing2D.DashStyle.Dot;
                g.DrawLine(pen, outRect.X, outRect.Y + nRow - 6, outRect.X + outRect.Width, outRect.Y + nRow - 6);
                pen.DashStyle = System.Drawing.Drawing2D.DashStyle.Solid;

                return nRow;
            }
        }

        public bool Visible
        {
            get
            {
                return this._baseNode.Visible;
            }
        }

        /// <summary>
        /// Names starting with "%", such as "%IX0.0", are treated as direct IEC addresses.
        /// </summary>
        public bool IsIECAddress()
        {
            if (this._baseNode.Name.StartsWith("%"))
            {
                return true;
            }
            return false;
        }

        #region Position Infos

        /// <summary>
        /// -1 when there is no source position to take a handle from.
        /// </summary>
        public int ProjectHandle
        {
            get
            {
                if (this._accessInfo != null && this._accessInfo.Position != null)
                {
                    return this._accessInfo.Position.ProjectHandle;
                }
                return -1;
            }
        }

        /// <summary>
        /// Prefers the message guid, so a message-bound entry navigates to the message rather than
        /// to the source object.
        /// </summary>
        public Guid PositionGuid
        {
            get
            {
                if (this.MessageGuid != Guid.Empty)
                {
                    return this.MessageGuid;
                }
                else
                {
                    return this.ObjectGuid;
                }
            }
        }

        /// <summary>
        /// Only IAccessInfo2 carries a message guid; any other access info gives Guid.Empty, which
        /// GetValue reads as "not tied to a message".
        /// </summary>
        public Guid MessageGuid
        {
            get
            {
                if (this._accessInfo != null && this._accessInfo is IAccessInfo2)
                {
                    return (this._accessInfo as IAccessInfo2).MessageGuid;
                }
                return Guid.Empty;
            }
        }

        public Guid ObjectGuid
        {
            get
            {
                if (this._accessInfo != null && this._accessInfo.Position != null)
                {
                    return this._accessInfo.Position.ObjectGuid;
                }
                return Guid.Empty;
            }
        }

        /// <summary>
        /// Like MessageGuid, only present when the access info is an IAccessInfo2.
        /// </summary>
        public Guid ApplicationGuid
        {
            get
            {
                if (this._accessInfo != null && this._accessInfo is IAccessInfo2)
                {
                    return (this._accessInfo as IAccessInfo2).ApplicationGuid;
                }
                return Guid.Empty;
            }
        }

        /// <summary>
        /// Position, PositionOffset and Length fall back to 0 when there is no source position.
        /// </summary>
        public long Position
        {
            get
            {
                if (this._accessInfo != null && this._accessInfo.Position != null)
                {
                    return this._accessInfo.Position.Position;
                }
                return 0;
            }
        }

        public short PositionOffset
        {
            get
            {
                if (this._accessInfo != null && this._accessInfo.Position != null)
                {
                    return this._accessInfo.Position.PositionOffset;
                }
                return 0;
            }
        }

        public short Length
        {
            get
            {
                if (this._accessInfo != null && this._accessInfo.Position != null)
                {
                    return this._accessInfo.Position.Length;
                }
                return 0;
            }
        }
        #endregion

        public string Text
        {
            get
            {
                // The cast requires the wrapped node to implement IMessage; if it does not,
                // reading Text throws InvalidCastException.
                return ((IMessage)this._baseNode).Text;
            }
        }

        public Severity Severity
        {
            get
            {
                return Severity.Reference;
            }
        }

        #endregion
    }
}
