/*
 * Stores one IEC variable as a port of a parent object, together with the parent's name, its
 * IECObjectType, an optional parent GDSIOObject and a UI check state. The serialization overrides
 * turn the check state into an int for the archive and back into the enum on load. Everything else
 * goes straight to the base class. PortName, PortOffset and PortDataSize are read from the wrapped
 * variable. GetPortType and GetComponentPortType map the variable's type class and type name into
 * two separate naming schemes. GetPortDimension gives the element count that goes with those
 * byte-based mappings.
 */
using _3S.CoDeSys.Core.Components;
using _3S.CoDeSys.Core.LanguageModel;
using _3S.CoDeSys.Core.Objects;
using System;
using System.Windows.Forms;

namespace VeldaTra.GDS_Object
{
    /// <summary>
    /// The type GUID and storage version identify this class to the object storage. The field
    /// attributes below name the key under which each field is archived.
    /// </summary>
    [TypeGuid("{6DF82F59-0873-468F-A3E0-FFB014478B75}")]
    [StorageVersion("0.0.0.3")]
    public class GDSIOObject : GenericObject2
    {
        /// <summary>
        /// Created eagerly, so Variable and the members built on it, such as PortName and PortType,
        /// work on a new object until another variable is assigned.
        /// </summary>
        [StorageVersion("0.0.0.3")]
        [StorageDefaultValue("")]
        [DefaultSerialization("Variable")]
        [DefaultDuplication(DuplicationMethod.Clone)]
        private IECVariable _variable = new IECVariable();

        [StorageVersion("0.0.0.3")]
        [StorageDefaultValue("")]
        [DefaultSerialization("ParentGDSIOObject")]
        [DefaultDuplication(DuplicationMethod.Clone)]
        private GDSIOObject _parentGDSIOObject;

        [StorageVersion("0.0.0.3")]
        [StorageDefaultValue("")]
        [DefaultSerialization("ParentObjectType")]
        [DefaultDuplication(DuplicationMethod.Clone)]
        private IECObjectType _parentObjectType;

        [StorageVersion("0.0.0.3")]
        [StorageDefaultValue("")]
        [DefaultSerialization("checkState")]
        [DefaultDuplication(DuplicationMethod.Clone)]
        private CheckState _checkState;

        [StorageVersion("0.0.0.3")]
        [StorageDefaultValue("")]
        [DefaultSerialization("ParentObjectName")]
        [DefaultDuplication(DuplicationMethod.Clone)]
        private string _parentObjectName = string.Empty;

        //Custom Serialization
        public override void SetSerializableValue(string stValueName, object value)
        {
            // The archive holds the check state as an integer. It is cast back to the CheckState
            // enum here so the base class stores a value of the field's declared type.
            if (stValueName == "checkState")
            {
                base.SetSerializableValue(stValueName, (CheckState)value);
            }
            else
            {
                base.SetSerializableValue(stValueName, value);
            }
        }

        public override object GetSerializableValue(string stValueName)
        {
            if (stValueName == "checkState")
            {
                // The base returns the boxed CheckState, and the cast writes it out as a plain
                // int, matching the cast in SetSerializableValue. Any other name passes through
                // unchanged.
                return (int)base.GetSerializableValue(stValueName);
            }
            else
            {
                return base.GetSerializableValue(stValueName);
            }
        }
        /// <summary>
        /// This overload ignores the archive version info and the reporter. It behaves exactly like
        /// the one-argument version, so both write paths produce the same int for checkState.
        /// </summary>
        public override object GetSerializableValue(string stValueName, IArchiveVersionInfo info, IArchiveReporter reporter)
        {
            if (stValueName == "checkState")
            {
                return (int)base.GetSerializableValue(stValueName);
            }
            else
            {
                return base.GetSerializableValue(stValueName);
            }
        }

        public IECVariable Variable
        {
            get { return _variable; }
            set { _variable = value; }
        }
        public GDSIOObject ParentGDSIOObject
        {
            get { return _parentGDSIOObject; }
            set { _parentGDSIOObject = value; }
        }
        public IECObjectType ParentObjectType
        {
            get { return _parentObjectType; }
            set { _parentObjectType = value; }
        }
        public CheckState checkState
        {
            get { return _checkState; }
            set { _checkState = value; }
        }
        public string ParentObjectName
        {
            get { return _parentObjectName; }
            set { _parentObjectName = value; }
        }

        public string PortName
        {
            // Joins the parent name and the variable name with a dot. For example, parent "Fb1"
            // and variable "xIn" give "Fb1.xIn". An empty parent name gives ".xIn".
            get { return ParentObjectName + "." + Variable.OrgName; }
        }

        public string PortType
        {
            get 
            {
                return GetPortType(Variable.Type);
            }
        }

        /// <summary>
        /// The type class is checked before the name. User-defined, array, STRING and WSTRING
        /// variables all become "OctetstringN", whatever their type name. Note that the name being
        /// switched on is the parameter, while the type class always comes from Variable.
        /// </summary>
        private string GetPortType(string stIECType)
        {
            if (Variable.TypeClass == TypeClass.Userdef ||
                Variable.TypeClass == TypeClass.Array ||
                Variable.TypeClass == TypeClass.String ||
                Variable.TypeClass == TypeClass.WString)
            {
                return "OctetstringN";
            }

            // Matching is on the uppercased name, so "dint" returns "DINT". The short forms LDT,
            // LTD and LTOD expand to their long names. A name with no case is returned exactly as
            // passed in, keeping its original case. A null type name throws here.
            switch (stIECType.ToUpper())
            {
                case "BOOL":
                    return "BOOL";
                case "BYTE":
                    return "BYTE";
                case "DINT":
                    return "DINT";
                case "DWORD":
                    return "DWORD";
                case "INT":
                    return "INT";
                case "LINT":
                    return "LINT";
                case "LWORD":
                    return "LWORD";
                case "SINT":
                    return "SINT";
                case "UDINT":
                    return "UDINT";
                case "UINT":
                    return "UINT";
                case "ULINT":
                    return "ULINT";
                case "USINT":
                    return "USINT";
                case "WORD":
                    return "WORD";
                case "LREAL":
                    return "LREAL";
                case "REAL":
                    return "REAL";
                case "TIME":
                    return "TIME";
                case "LTIME":
                    return "LTIME";
                case "LDATE":
                    return "LDATE";
                case "LDATE_AND_TIME":
                    return "LDATE_AND_TIME";
                case "LDT":
                    return "LDATE_AND_TIME";
                case "LTIME_OF_DAY":
                    return "LTIME_OF_DAY";
                case "LTOD":
                    return "LTIME_OF_DAY";
                case "LTD":
                    return "LDATE_AND_TIME";
                case "DATE":
                case "TOD":
                case "DATE_AND_TIME":
                case "DT":
                case "TIME_OF_DAY":
                case "__UXINT":
                case "__XWORD":
                case "__XINT":
                    // These date, time-of-day and pointer-sized names are sent as octet strings.
                    // GetPortDimension reports their byte size for the date-like classes.
                    return "OctetstringN";
                default:
                    return stIECType;
            }
        }

        public int PortOffset
        {
            get { return Variable.Offset; }
        }

        public int PortDataSize
        {
            get { return Variable.DataSize; }
        }

        /// <summary>
        /// The result is an element count. It equals the byte size for the type classes whose port
        /// type is a byte string, and 1 for everything else. For example, a STRING variable with
        /// DataSize 81 gives 81, while a DINT gives 1.
        /// </summary>
        public int GetPortDimension()
        {
            if (Variable.TypeClass == TypeClass.Userdef ||
                Variable.TypeClass == TypeClass.Array ||
                Variable.TypeClass == TypeClass.String ||
                Variable.TypeClass == TypeClass.WString ||
                Variable.TypeClass == TypeClass.DateAndTime ||
                Variable.TypeClass == TypeClass.Date ||
                Variable.TypeClass == TypeClass.TimeOfDay)
            {
                return PortDataSize;
            }

            return 1;
        }

        /// <summary>
        /// This mapping is separate from GetPortType. It uses lowercase, width-named types, and the
        /// SAFE variants map like their plain types. Structured, array and string classes become
        /// "uint8", and together with GetPortDimension they describe an array of bytes.
        /// </summary>
        public string GetComponentPortType()
        {
            string stIECType = Variable.Type;

            if (Variable.TypeClass == TypeClass.Userdef ||
                Variable.TypeClass == TypeClass.Array ||
                Variable.TypeClass == TypeClass.String ||
                Variable.TypeClass == TypeClass.WString)
            {
                return "uint8";
            }

            switch (stIECType.ToUpper())
            {
                case "BOOL":
                case "SAFEBOOL":
                    return "boolean";
                case "SINT":
                case "SAFESINT":
                    return "int8";
                case "INT":
                case "SAFEINT":
                    return "int16";
                case "DINT":
                // TIME shares the 32-bit signed mapping with DINT. All the L-prefixed time and
                // date names, along with LINT and INT64, map to "int64" below.
                case "TIME":
                    return "int32";
                case "USINT":
                case "SAFEUSINT":
                    return "uint8";
                case "UINT":
                case "SAFEUINT":
                    return "uint16";
                case "UDINT":
                case "SAFEUDINT":
                    return "uint32";
                case "ULINT":
                case "SAFEULINT":
                    return "uint64";
                case "REAL":
                    return "float32";
                case "LREAL":
                    return "float64";
                case "LTOD":
                case "LINT":
                case "LDT":
                case "LDATE":
                case "INT64":
                case "LTIME":
                case "LDATE_AND_TIME":
                case "LTIME_OF_DAY":
                    return "int64";
                case "BYTE":
                case "SAFEBYTE":
                    return "byte";
                case "WORD":
                case "SAFEWORD":
                    return "word";
                case "DWORD":
                case "SAFEDWORD":
                    return "dword";
                case "LWORD":
                    return "lword";
                case "CHAR":
                    return "char8";
                case "WCHAR":
                    return "char16";
                case "DATE":                    
                case "TOD":
                case "DATE_AND_TIME":
                case "DT":
                case "TIME_OF_DAY":
                    return "uint8";
                // Names with no mapping, including the SAFE forms of LREAL, REAL and LWORD, are
                // returned with their original case.
                default:
                    return stIECType;
            }

        }

    }
}
