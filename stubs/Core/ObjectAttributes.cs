// Stand-in for the host IDE's API: declared from the plug-in's calls.
namespace _3S.CoDeSys.Core.Objects
{
    using System;

    /// <summary>Storage version in which a type or a stored member was introduced.</summary>
    public class StorageVersionAttribute : Attribute
    {
        public StorageVersionAttribute(string stVersion)
        {
            Version = stVersion;
        }

        public string Version { get; private set; }
    }

    /// <summary>Stores the field or property under the given value name.</summary>
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public class DefaultSerializationAttribute : Attribute
    {
        public DefaultSerializationAttribute(string stName)
        {
            Name = stName;
        }

        public string Name { get; private set; }
    }

    public enum DuplicationMethod
    {
        Clone,
        Deep
    }

    /// <summary>How GenericObject2.Clone copies the field or property.</summary>
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public class DefaultDuplicationAttribute : Attribute
    {
        public DefaultDuplicationAttribute(DuplicationMethod method)
        {
            Method = method;
        }

        public DuplicationMethod Method { get; private set; }
    }

    /// <summary>Value used when an archive does not hold the member.</summary>
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public class StorageDefaultValueAttribute : Attribute
    {
        public StorageDefaultValueAttribute(object defaultValue)
        {
            DefaultValue = defaultValue;
        }

        public object DefaultValue { get; private set; }
    }
}
