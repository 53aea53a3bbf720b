/*
 * Stores one parent entry of the GDS object: its index, name, GDSIOObject children, check state
 * and expanded flag, all persisted through the GenericObject2 serialization attributes. The check
 * state goes through the serializable-value overrides, which hand it out as an int and cast it
 * back to CheckState when it is set. GetSelectedChannels filters the children by direction and
 * check state.
 */
using System.Collections.Generic;
using System.Windows.Forms;
using _3S.CoDeSys.Core;
using _3S.CoDeSys.Core.Components;
using _3S.CoDeSys.Core.Objects;

namespace VeldaTra.GDS_Object
{
    /// <summary>
    /// Registered with the object storage under this type GUID; each field below is saved under its
    /// DefaultSerialization name and deep-copied on duplication.
    /// </summary>
    [TypeGuid("{7BBAD6C2-8628-44E4-9A10-CD8A032E4314}")]
    [StorageVersion("0.0.0.3")]
    public class TreeTableParentChilds : GenericObject2
    {
        //Variables
        [StorageVersion("0.0.0.3")]
        [DefaultSerialization("Index")]
        [DefaultDuplication(DuplicationMethod.Deep)]
        [StorageDefaultValue("")]
        private int _index = 0;

        [StorageVersion("0.0.0.3")]
        [DefaultSerialization("ParentName")]
        [DefaultDuplication(DuplicationMethod.Deep)]
        [StorageDefaultValue("")]
        private string _parentName = string.Empty;

        [StorageVersion("0.0.0.3")]
        [DefaultSerialization("Children")]
        [DefaultDuplication(DuplicationMethod.Deep)]
        [StorageDefaultValue("")]
        private List<GDSIOObject> _children = new List<GDSIOObject>();

        /// <summary>
        /// Persisted through the checkState branches of the serializable-value overrides below.
        /// </summary>
        [StorageVersion("0.0.0.3")]
        [DefaultSerialization("checkState")]
        [DefaultDuplication(DuplicationMethod.Deep)]
        [StorageDefaultValue("")]
        private CheckState _checkState = System.Windows.Forms.CheckState.Unchecked;

        [StorageVersion("0.0.0.4")]
        [DefaultSerialization("Expanded")]
        [DefaultDuplication(DuplicationMethod.Deep)]
        [StorageDefaultValue("")]
        private bool _expanded = false;

        public override void SetSerializableValue(string stValueName, object value)
        {
            if(stValueName == "checkState")
            {
                // The incoming value is cast to CheckState before the base stores it, so the int
                // handed out by GetSerializableValue comes back as the enum.
                base.SetSerializableValue(stValueName, (CheckState)value);
                return;
            }
            base.SetSerializableValue(stValueName, value);
        }
        
        public override object GetSerializableValue(string stValueName)
        {
            if (stValueName == "checkState")
            {
                // The check state is handed out as its underlying int, e.g. CheckState.Checked as
                // 1.
                return (int)base.GetSerializableValue(stValueName);
            }
            return base.GetSerializableValue(stValueName);
        }

        /// <summary>
        /// The archive-aware overload treats checkState the same way and otherwise calls the
        /// single-argument base method, not using info or reporter.
        /// </summary>
        public override object GetSerializableValue(string stValueName, IArchiveVersionInfo info, IArchiveReporter reporter)
        {
            if (stValueName == "checkState")
            {
                return (int)base.GetSerializableValue(stValueName);
            }
            return base.GetSerializableValue(stValueName);
        }


        //Properties
        public int Index
        {
            get { return _index; }
            set { _index = value; }
        }
        
        public string ParentName
        {
            get { return _parentName; }
            set { _parentName = value; }
        }

        /// <summary>
        /// Returns a new list of the children whose variable has the given direction and whose own
        /// checkState is Checked; an empty child list gives an empty result.
        /// </summary>
        internal List<GDSIOObject> GetSelectedChannels(VarDirection direction)
        {
            List<GDSIOObject> selectedChannel = new List<GDSIOObject>();
            foreach(GDSIOObject child in _children)
            {
                if (child.Variable.Direction == direction && child.checkState == CheckState.Checked)
                    selectedChannel.Add(child);
            }
            return selectedChannel;
        }

        public CheckState checkState
        {
            get { return _checkState; }
            set
            {
                _checkState = value;
            }
        }

        /// <summary>
        /// The setter stores the given list reference, so later changes to that list show up here.
        /// </summary>
        public List<GDSIOObject> Children
        {
            get { return _children; }
            set { _children = value; }
        }
        public bool Expanded
        {
            get
            {
                return _expanded;
            }
            set
            {
                _expanded = value;
            }
        }
    }
}
