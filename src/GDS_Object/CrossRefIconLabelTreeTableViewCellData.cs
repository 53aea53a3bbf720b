/*
 * Wraps a cross-reference node and a text label as one table cell. The cell shows a shared icon
 * only while its node is activated, and cells sort by comparing their labels.
 */
using _3S.CoDeSys.Core;
using System;
using System.Drawing;

namespace VeldaTra.GDS_Object
{
    internal class CrossRefIconLabelTreeTableViewCellData : IComparable
    {
        /// <summary>
        /// Static, so the icon is loaded from the resource manager and turned into a bitmap once,
        /// when the type is first used. Every activated cell then returns this same Image instance.
        /// </summary>
        private static readonly Image IMAGE_ACTIVATED = Bitmap.FromHicon(APEnvironment.Engine.ResourceManager.GetIcon(typeof(CrossRefNode), "_3S.CoDeSys.CrossReferenceView.Resources.CurrentCrossRefSmall.ico").Handle);

        private CrossRefNode _crNode;

        private string _stLabel;

        public Image Image
        {
            get
            {
                if (_crNode.Activated)
                {
                    return IMAGE_ACTIVATED;
                }

                return null;
            }
        }

        public string Label
        {
            get
            {
                return _stLabel;
            }
        }

        public CrossRefIconLabelTreeTableViewCellData(CrossRefNode crNode, string stLabel)
        {
            _crNode = crNode;
            _stLabel = stLabel;
        }

        /// <summary>
        /// The argument is cast without a check, so comparing with an object of any other type
        /// throws. String labels go through the IComparable branch. A null label on this side is
        /// not IComparable, so it reaches the ToString fallback.
        /// </summary>
        public int CompareTo(object obj)
        {
            object firstObj = _stLabel;
            object secondObj = ((CrossRefIconLabelTreeTableViewCellData)obj)._stLabel;

            if (firstObj is IComparable && secondObj is IComparable)
            {
                return ((IComparable)firstObj).CompareTo(secondObj);
            }

            return firstObj.ToString().CompareTo(secondObj.ToString());
        }
    }
}
