/*
 * Describes one IEC variable as a persisted object. It holds the variable's name, comment, type
 * name and type class, direction and lock flag, location area and offset, byte size, process-image
 * offset, and whether the variable is used in an IEC application. Every property is a plain
 * get/set over its field with no validation. Each field carries the storage version it was tagged
 * with and a serialization key, so different fields belong to different archive versions.
 */
using _3S.CoDeSys.Core.Components;
using _3S.CoDeSys.Core.LanguageModel;
using _3S.CoDeSys.Core.Objects;

namespace VeldaTra.GDS_Object
{
    [TypeGuid("{F8542E23-823D-4C4E-9429-F32FD73E1F49}")]
    [StorageVersion("0.0.0.3")]
    public class IECVariable : GenericObject2
    {
        /// <summary>
        /// GDSIOObject joins this name after the parent name to form PortName.
        /// </summary>
        [StorageVersion("0.0.0.3")]
        [DefaultSerialization("OrgName")]
        [StorageDefaultValue("")]
        [DefaultDuplication(DuplicationMethod.Clone)]
        private string _orgName;

        /// <summary>
        /// The area of an io variable in the provider application (Address information in hex AREA:OFFSET)
        /// </summary>
        [StorageVersion("0.0.0.6")]
        [StorageDefaultValue("")]
        [DefaultSerialization("DataLocationArea")]
        [DefaultDuplication(DuplicationMethod.Clone)]
        private ushort _dataLocationArea;

        /// <summary>
        /// Offset information in hex AREA:OFFSET
        /// </summary>
        [StorageVersion("0.0.0.6")]
        [DefaultSerialization("DataLocationOffset")]
        [StorageDefaultValue("")]
        [DefaultDuplication(DuplicationMethod.Clone)]
        private int _dataLocationOffset;

        /// <summary>
        /// size of the variable in byte
        /// </summary>
        [StorageVersion("0.0.0.6")]
        [DefaultSerialization("DataSize")]
        [StorageDefaultValue("")]
        [DefaultDuplication(DuplicationMethod.Clone)]
        private int _dataSize;

        /// <summary>
        /// process image address of the provider
        /// </summary>
        [StorageVersion("0.0.0.8")]
        [DefaultSerialization("Offset")]
        [StorageDefaultValue("")]
        [DefaultDuplication(DuplicationMethod.Clone)]
        private int _offset;

        /// <summary>
        /// Free text that nothing shown here reads.
        /// </summary>
        [StorageVersion("0.0.0.3")]
        [DefaultSerialization("Comment")]
        [StorageDefaultValue("")]
        [DefaultDuplication(DuplicationMethod.Clone)]
        private string _comment;

        /// <summary>
        /// GDSIOObject uppercases this name before mapping it in both port-type methods, so it must
        /// be non-null whenever those methods run and the type class does not already decide the
        /// result.
        /// </summary>
        [StorageVersion("0.0.0.3")]
        [DefaultSerialization("Type")]
        [StorageDefaultValue("")]
        [DefaultDuplication(DuplicationMethod.Clone)]
        private string _type;

        /// <summary>
        /// The direction is stored as the language model's VarDirection value.
        /// </summary>
        [StorageVersion("0.0.0.4")]
        [DefaultSerialization("Direction")]
        [StorageDefaultValue("")]
        [DefaultDuplication(DuplicationMethod.Clone)]
        private VarDirection _direction;       

        /// <summary>
        /// A separate flag for whether Direction is locked; the property only stores it and does
        /// not itself stop Direction from being set.
        /// </summary>
        [StorageVersion("0.0.0.5")]
        [DefaultSerialization("DirectionLocked")]
        [StorageDefaultValue("")]
        [DefaultDuplication(DuplicationMethod.Clone)]
        private bool _directionLocked;

        /// <summary>
        /// Indication if the variable is used in an IEC Application (in the CODESYS Project) -> only provider function modules can check this flag
        /// </summary>
        [StorageVersion("0.0.0.16")]
        [StorageDefaultValue("")]
        [DefaultSerialization("IsUsedInCodesysIECApp")]
        [DefaultDuplication(DuplicationMethod.Clone)]
        private bool _isUsedInCodesysIECApp;

        /// <summary>
        /// Compiled type of the variable (higher priority than the Type attribute)
        /// </summary>
        [StorageVersion("0.0.0.13")]
        [StorageDefaultValue("")]
        [DefaultSerialization("CompiledType")]
        [DefaultDuplication(DuplicationMethod.Clone)]
        private TypeClass _typeClass;

        public string OrgName
        {
            get { return _orgName; }
            set { _orgName = value; }
        }

        public ushort DataLocationArea
        {
            get { return _dataLocationArea; }
            set { _dataLocationArea = value; }
        }

        public int DataLocationOffset
        {
            get { return _dataLocationOffset; }
            set { _dataLocationOffset = value; }
        }

        /// <summary>
        /// Read through GDSIOObject.PortDataSize. For byte-string type classes it is also used as
        /// the port dimension.
        /// </summary>
        public int DataSize
        {
            get { return _dataSize; }
            set { _dataSize = value; }
        }

        /// <summary>
        /// This is what GDSIOObject.PortOffset exposes, not DataLocationOffset.
        /// </summary>
        public int Offset
        {
            get { return _offset; }
            set { _offset = value; }
        }

        public string Comment
        {
            get { return _comment; }
            set { _comment = value; }
        }

        public string Type
        {
            get { return _type; }
            set { _type = value; }
        }

        public VarDirection Direction
        {
            get { return _direction; }
            set { _direction = value; }
        }

        public bool DirectionLocked
        {
            get { return _directionLocked; }
            set { _directionLocked = value; }
        }

        public bool IsUsedInCodesysIECApp
        {
            get { return _isUsedInCodesysIECApp; }
            set { _isUsedInCodesysIECApp = value; }
        }

        /// <summary>
        /// GDSIOObject checks this before the Type string. A user-defined, array or string class
        /// decides the port type, whatever Type contains.
        /// </summary>
        public TypeClass TypeClass
        {
            get { return _typeClass; }
            set { _typeClass = value; }
        }
    }
}
