// Stand-in for the host IDE's API: declared from the plug-in's calls.
// The host's project objects; their stored members are [DefaultSerialization] values, so the object manager can copy them.
namespace HostStandIn
{
    using System;
    using System.Collections.Generic;
    using _3S.CoDeSys.ApplicationObject;
    using _3S.CoDeSys.Core.Components;
    using _3S.CoDeSys.Core.Objects;
    using _3S.CoDeSys.Core.Online;
    using _3S.CoDeSys.DeviceIdentification;
    using _3S.CoDeSys.DeviceObject;
    using _3S.CoDeSys.GVLObject;
    using _3S.CoDeSys.ImplementationObject;
    using _3S.CoDeSys.PlcLogicObject;
    using _3S.CoDeSys.POUObject;
    using _3S.CoDeSys.STObject;
    using _3S.CoDeSys.VarDeclObject;

    public abstract class HostObject : GenericObject2, IObject
    {
        public IMetaObject MetaObject { get; set; }

        public Guid Namespace
        {
            get { return Guid.Empty; }
        }
    }

    public class TextDocument : GenericObject2, ITextDocument
    {
        [DefaultSerialization("Text")]
        public string Text { get; set; } = string.Empty;
    }

    public class TextVarDeclObject : HostObject, ITextVarDeclObject
    {
        [DefaultSerialization("TextDocument")]
        private TextDocument _textDocument = new TextDocument();

        public ITextDocument TextDocument
        {
            get { return _textDocument; }
        }
    }

    public class STImplementationObject : HostObject, ISTImplementationObject
    {
        [DefaultSerialization("TextDocument")]
        private TextDocument _textDocument = new TextDocument();

        public ITextDocument TextDocument
        {
            get { return _textDocument; }
        }
    }

    public class GVLObject : HostObject, IGVLObject
    {
        [DefaultSerialization("Interface")]
        private TextVarDeclObject _interface = new TextVarDeclObject();

        public GVLObject()
        {
        }

        public GVLObject(string stDeclaration)
        {
            _interface.TextDocument.Text = stDeclaration;
        }

        public IObject Interface
        {
            get { return _interface; }
        }
    }

    public class POUObject : HostObject, IPOUObject
    {
        [DefaultSerialization("Interface")]
        private TextVarDeclObject _interface = new TextVarDeclObject();

        public POUObject()
        {
        }

        public POUObject(string stDeclaration, string stImplementation)
        {
            _interface.TextDocument.Text = stDeclaration;
            var implementation = new STImplementationObject();
            implementation.TextDocument.Text = stImplementation;
            Implementation = implementation;
        }

        public IObject Interface
        {
            get { return _interface; }
        }

        [DefaultSerialization("Implementation")]
        public IImplementationObject Implementation { get; set; }
    }

    public class DriverInfo : GenericObject2, IDriverInfo
    {
        [DefaultSerialization("BusCycleTask")]
        public string BusCycleTask { get; set; } = string.Empty;
    }

    /// <summary>
    /// Declares no identity, unlike the host's device identification, which carries a type, an id
    /// and a version.
    /// </summary>
    public class DeviceIdentificationInfo : IDeviceIdentification
    {
    }

    public class DeviceObject : HostObject, IDeviceObject4
    {
        [DefaultSerialization("DriverInfo")]
        private DriverInfo _driverInfo = new DriverInfo();

        [DefaultSerialization("Connectors")]
        private List<IConnector> _connectors = new List<IConnector>();

        [DefaultSerialization("DeviceIdentification")]
        private DeviceIdentificationInfo _deviceIdentification = new DeviceIdentificationInfo();

        public DriverInfo DriverInfo
        {
            get { return _driverInfo; }
        }

        IDriverInfo IDeviceObject2.DriverInfo
        {
            get { return _driverInfo; }
        }

        public IList<IConnector> Connectors
        {
            get { return _connectors; }
        }

        [DefaultSerialization("SimulationMode")]
        public bool SimulationMode { get; set; }

        public IDeviceIdentification DeviceIdentification
        {
            get { return _deviceIdentification; }
        }
    }

    public class PlcLogicObject : HostObject, IPlcLogicObject
    {
    }

    public class BootApplicationSettings : GenericObject2, IBootApplicationSettings
    {
        [DefaultSerialization("CreateBootApplicationOnDownload")]
        public bool CreateBootApplicationOnDownload { get; set; } = true;
    }

    public class ApplicationObject : HostObject, IApplicationObject, IOnlineApplicationObject5
    {
        [DefaultSerialization("BootApplicationSettings")]
        private BootApplicationSettings _bootApplicationSettings = new BootApplicationSettings();

        public Guid ApplicationGuid
        {
            get { return MetaObject == null ? Guid.Empty : MetaObject.ObjectGuid; }
        }

        [DefaultSerialization("ParentApplicationGuid")]
        public Guid ParentApplicationGuid { get; set; }

        public IBootApplicationSettings BootApplicationSettings
        {
            get { return _bootApplicationSettings; }
        }
    }

    public class TaskConfigObject : HostObject
    {
    }

    public class TaskObject : HostObject
    {
        [DefaultSerialization("Interval")]
        public string Interval = string.Empty;

        [DefaultSerialization("Pous")]
        [DefaultDuplication(DuplicationMethod.Deep)]
        public List<string> Pous = new List<string>();
    }

    [TypeGuid("{24568A24-C491-472c-A21F-EE5D33859FAB}")]
    public class BuildProperty : GenericObject2, IBuildProperty2, IObjectProperty
    {
        [DefaultSerialization("LinkAlways")]
        public bool LinkAlways { get; set; }
    }
}
