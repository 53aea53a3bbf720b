// Stand-in for the host IDE's API: the host's component registry and the loading of plug-ins.
// A service is any class of the stand-in or of a loaded plug-in that implements the asked
// interface and has a parameterless constructor; shared services are one instance per class.
namespace HostStandIn
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Reflection;
    using _3S.CoDeSys.Core.Components;

    public static class Host
    {
        private static readonly List<Assembly> s_assemblies = new List<Assembly> { typeof(Host).Assembly };
        private static readonly Dictionary<Type, object> s_shared = new Dictionary<Type, object>();
        private static List<Type> s_types;

        /// <summary>Raised by the object manager when an object is added, stored or removed.</summary>
        public static event Action<int, Guid> ObjectChanged;

        /// <summary>The classes that can serve as components, stand-in first, then plug-ins.</summary>
        public static IEnumerable<Type> ComponentTypes
        {
            get
            {
                if (s_types == null)
                {
                    s_types = s_assemblies.SelectMany(a => a.GetTypes())
                        .Where(t => t.IsClass && !t.IsAbstract && !t.ContainsGenericParameters &&
                                    t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null)
                        .ToList();
                }
                return s_types;
            }
        }

        /// <summary>The shared instance of the first component that implements T, or null.</summary>
        public static T Get<T>() where T : class
        {
            Type type = ComponentTypes.FirstOrDefault(t => typeof(T).IsAssignableFrom(t));
            return type == null ? null : (T)GetShared(type);
        }

        /// <summary>The shared instances of all components that implement T.</summary>
        public static IEnumerable<T> GetAll<T>()
        {
            return ComponentTypes.Where(t => typeof(T).IsAssignableFrom(t)).Select(t => (T)GetShared(t)).ToList();
        }

        /// <summary>A new instance of the first component that implements T, or null.</summary>
        public static T Create<T>() where T : class
        {
            Type type = ComponentTypes.FirstOrDefault(t => typeof(T).IsAssignableFrom(t));
            return type == null ? null : (T)Activator.CreateInstance(type, true);
        }

        /// <summary>New instances of all components that implement T.</summary>
        public static IEnumerable<T> CreateAll<T>()
        {
            return ComponentTypes.Where(t => typeof(T).IsAssignableFrom(t)).Select(t => (T)Activator.CreateInstance(t, true)).ToList();
        }

        /// <summary>A new instance of the component registered under the type GUID, or null.</summary>
        public static object CreateByTypeGuid(Guid typeGuid)
        {
            Type type = ComponentTypes.FirstOrDefault(t => TypeGuidAttribute.FromType(t)?.Guid == typeGuid);
            return type == null ? null : Activator.CreateInstance(type, true);
        }

        /// <summary>
        /// Loads a plug-in: registers its types, creates its system instances once and calls
        /// OnAllSystemInstancesAvailable on those that ask for it.
        /// </summary>
        public static void LoadPlugIn(Assembly assembly)
        {
            if (s_assemblies.Contains(assembly))
            {
                return;
            }
            s_assemblies.Add(assembly);
            s_types = null;
            var systemInstances = assembly.GetTypes()
                .Where(t => t.IsClass && !t.IsAbstract && t.GetCustomAttributes(typeof(SystemInterfaceAttribute), false).Length > 0)
                .Select(GetShared).ToList();
            foreach (var instance in systemInstances.OfType<ISystemInstanceRequiresInitialization>())
            {
                instance.OnAllSystemInstancesAvailable();
            }
        }

        public static void RaiseObjectChanged(int nProjectHandle, Guid objectGuid)
        {
            ObjectChanged?.Invoke(nProjectHandle, objectGuid);
        }

        private static object GetShared(Type type)
        {
            lock (s_shared)
            {
                if (!s_shared.TryGetValue(type, out object instance))
                {
                    instance = Activator.CreateInstance(type, true);
                    s_shared[type] = instance;
                }
                return instance;
            }
        }
    }
}
