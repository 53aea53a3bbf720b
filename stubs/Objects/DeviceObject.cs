// Stand-in for the host IDE's API: declared from the plug-in's calls.
namespace _3S.CoDeSys.DeviceObject
{
    using System.Collections.Generic;
    using _3S.CoDeSys.Core.Objects;
    using _3S.CoDeSys.DeviceIdentification;

    public interface IDeviceObject : IObject
    {
        IDeviceIdentification DeviceIdentification { get; }

        IList<IConnector> Connectors { get; }
    }

    public interface IDeviceObject2 : IDeviceObject
    {
        IDriverInfo DriverInfo { get; }
    }

    public interface IDeviceObject4 : IDeviceObject2
    {
        bool SimulationMode { get; }
    }

    public interface IDriverInfo
    {
        /// <summary>Name of the task the fieldbus runs in; empty or a marker text when unspecified.</summary>
        string BusCycleTask { get; }
    }

    public interface IConnector
    {
        int ModuleType { get; }

        IParameterSet HostParameterSet { get; }
    }

    /// <summary>The parameters of a connector, found by their id.</summary>
    public interface IParameterSet : IEnumerable<IParameter>
    {
        bool Contains(long lParameterId);

        IParameter GetParameter(long lParameterId);
    }

    public interface IDataElement4
    {
        string Identifier { get; }

        string Value { get; }

        bool HasBaseType { get; }

        string BaseType { get; }

        bool HasSubElements { get; }

        IDataElementCollection SubElements { get; }

        long GetBitOffset();

        long GetBitSize();
    }

    /// <summary>The sub elements of a data element, found by their identifier.</summary>
    public interface IDataElementCollection : IEnumerable<IDataElement4>
    {
        IDataElement4 this[string stIdentifier] { get; }
    }

    public interface IParameter : IDataElement4
    {
        ChannelType ChannelType { get; }
    }

    public enum ChannelType
    {
        Input,
        Output,
        OutputReadOnly
    }

    public interface IDeviceManager
    {
    }

    public interface IDeviceRepository7
    {
    }
}

namespace _3S.CoDeSys.DeviceIdentification
{
    /// <summary>Identifies a device description (type, id, version).</summary>
    public interface IDeviceIdentification
    {
    }
}
