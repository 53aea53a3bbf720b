// Stand-in for the host IDE's API: declared from the plug-in's calls.
namespace _3S.CoDeSys.Core.Components
{
    using System;

    /// <summary>Identifies a plug-in type (class, enum, ...) by a GUID.</summary>
    public class TypeGuidAttribute : Attribute
    {
        public TypeGuidAttribute(string stGuid)
        {
            Guid = new Guid(stGuid);
        }

        public Guid Guid { get; private set; }

        /// <summary>The attribute on the type, or null when the type has none.</summary>
        public static TypeGuidAttribute FromType(Type type)
        {
            object[] attributes = type.GetCustomAttributes(typeof(TypeGuidAttribute), false);
            return attributes.Length > 0 ? (TypeGuidAttribute)attributes[0] : null;
        }

        public static TypeGuidAttribute FromObject(object obj)
        {
            return FromType(obj.GetType());
        }
    }

    /// <summary>Marks a class as a system instance under the given interface name.</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class SystemInterfaceAttribute : Attribute
    {
        public SystemInterfaceAttribute(string stInterfaceName)
        {
            InterfaceName = stInterfaceName;
        }

        public string InterfaceName { get; private set; }
    }

    public interface ISystemInstanceRequiresInitialization
    {
        void OnAllSystemInstancesAvailable();
    }

    public class ComponentManager
    {
        private static readonly ComponentManager s_singleton = new ComponentManager();

        public static ComponentManager Singleton
        {
            get { return s_singleton; }
        }

        /// <summary>A new instance of the type registered under the type GUID.</summary>
        public T CreateInstance<T>(Guid typeGuid)
        {
            return (T)HostStandIn.Host.CreateByTypeGuid(typeGuid);
        }
    }
}
