using System;
using System.Collections.Generic;
using System.Linq;
using _3S.CoDeSys.Core.Components;
using _3S.CoDeSys.Core.Objects;

namespace VeldaTra.GDS_Object
{
    /// <summary>
    /// The GDS object of an application: its variable tree with the selected ports and the export
    /// settings. The type GUID identifies this object in stored projects, so it must not change.
    /// </summary>
    [TypeGuid("{B94FAFDE-2DED-45A6-AE73-B7F18C85BAB3}")]
    [StorageVersion("0.0.0.3")]
    public class GDSObject : GenericObject2
    {
        //Variables
        /// <summary>
        /// Export folder of the TIC files; an empty string means the default folder beside the
        /// project.
        /// </summary>
        [StorageVersion("0.0.0.3")]
        [DefaultSerialization("TicExportPath")]
        [DefaultDuplication(DuplicationMethod.Deep)]
        [StorageDefaultValue("")]
        private string _ticExportPath = string.Empty;

        [StorageVersion("0.0.0.3")]
        [DefaultSerialization("ExportTicOnBuild")]
        [DefaultDuplication(DuplicationMethod.Deep)]
        [StorageDefaultValue("")]
        private bool _exportTicOnBuild = false;

        /// <summary>
        /// One entry per program or global variable list, each with its variables as children.
        /// </summary>
        [StorageVersion("0.0.0.3")]
        [DefaultSerialization("TreeTableParentChildrenList")]
        [DefaultDuplication(DuplicationMethod.Deep)]
        [StorageDefaultValue("")]
        private List<TreeTableParentChilds> _treeTableParentChildrenList = new List<TreeTableParentChilds>();

        /// <summary>
        /// Not stored: cleared by GenerateGDSList when a download must be refused.
        /// </summary>
        private bool _downloadPossible = true;

        //Properties
        public string TicExportPath
        {
            get { return _ticExportPath; }
            set { _ticExportPath = value; }
        }

        public bool ExportTicOnBuild
        {
            get { return _exportTicOnBuild; }
            set { _exportTicOnBuild = value; }
        }

        public List<TreeTableParentChilds> TreeTableParentChildrenList
        {
            get { return _treeTableParentChildrenList; }
            set { _treeTableParentChildrenList = value; }
        }

        public bool DownloadPossible
        {
            get { return _downloadPossible; }
            set { _downloadPossible = value; }
        }

        /// <summary>
        /// Returns the first GDS object found below the given object (an application or the device
        /// above it), read-only; null when there is none.
        /// </summary>
        public static GDSObject GetGDSObject(Guid guidParent, int nProjectHandle)
        {
            if (guidParent == Guid.Empty || !APEnvironment.ObjectMgr.ExistsObject(nProjectHandle, guidParent))
            {
                return null;
            }

            var structuredView = APEnvironment.ObjectMgr.GetStructuredView(nProjectHandle, guidParent);
            foreach (var node in Flatten(structuredView.Children, n => n.Children))
            {
                if (typeof(GDSObject).IsAssignableFrom(node.ObjectType) && IsBelow(nProjectHandle, node.ObjectGuid, guidParent))
                {
                    return APEnvironment.ObjectMgr.GetObjectToRead(nProjectHandle, node.ObjectGuid)?.Object as GDSObject;
                }
            }
            return null;
        }

        /// <summary>
        /// Rebuilds TreeTableParentChildrenList from the application's programs and global
        /// variable lists. bForDownload is set before an application download (a refused download
        /// clears DownloadPossible).
        /// </summary>
        public void GenerateGDSList(bool bForDownload, bool bFlag2, bool bFlag3)
        {
            // TODO: build the list from the application's signatures (a later issue writes it).
        }

        /// <summary>
        /// The checked variables of the given direction over all parents, in list order.
        /// </summary>
        internal List<GDSIOObject> GetSelectedChannels(VarDirection direction)
        {
            List<GDSIOObject> selectedChannels = new List<GDSIOObject>();
            foreach (TreeTableParentChilds parentChilds in _treeTableParentChildrenList)
            {
                selectedChannels.AddRange(parentChilds.GetSelectedChannels(direction));
            }
            return selectedChannels;
        }

        /// <summary>
        /// Length in bytes of the frame of the given direction: the sum of the data sizes of its
        /// selected variables.
        /// </summary>
        internal int FrameLength(VarDirection direction)
        {
            return GetSelectedChannels(direction).Sum(channel => channel.PortDataSize);
        }

        /// <summary>
        /// Walks a tree depth-first, parents before their children.
        /// </summary>
        private static IEnumerable<T> Flatten<T>(IEnumerable<T> nodes, Func<T, IEnumerable<T>> getChildren)
        {
            if (nodes == null)
            {
                yield break;
            }
            foreach (T node in nodes)
            {
                yield return node;
                foreach (T child in Flatten(getChildren(node), getChildren))
                {
                    yield return child;
                }
            }
        }

        /// <summary>
        /// True when guidAncestor is found on the parent chain of guidObject.
        /// </summary>
        private static bool IsBelow(int nProjectHandle, Guid guidObject, Guid guidAncestor)
        {
            IMetaObjectStub stub = APEnvironment.ObjectMgr.GetMetaObjectStub(nProjectHandle, guidObject);
            while (stub != null && stub.ParentObjectGuid != Guid.Empty)
            {
                if (stub.ParentObjectGuid == guidAncestor)
                {
                    return true;
                }
                stub = APEnvironment.ObjectMgr.GetMetaObjectStub(nProjectHandle, stub.ParentObjectGuid);
            }
            return false;
        }
    }
}
