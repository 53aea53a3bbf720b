// Stand-in for the host IDE's API: declared from the plug-in's calls.
namespace _3S.CoDeSys.Core.ComponentModel
{
    using System;
    using System.Collections.Generic;
    using System.Reflection;
    using _3S.CoDeSys.Core;

    [AttributeUsage(AttributeTargets.Property)]
    public class InjectSingleInstanceAttribute : Attribute
    {
        public bool Shared { get; set; }

        public bool Optional { get; set; }
    }

    [AttributeUsage(AttributeTargets.Property)]
    public class InjectMultipleInstancesAttribute : Attribute
    {
        public bool Shared { get; set; }

        public bool Optional { get; set; }
    }

    [AttributeUsage(AttributeTargets.Property)]
    public class InjectFrameFormAttribute : Attribute
    {
    }

    public interface ISingleInstanceProvider<T>
    {
        T Create();
    }

    public interface ISharedSingleInstanceProvider<T>
    {
        T Value { get; }
    }

    public interface IMultipleInstancesProvider<T>
    {
        IEnumerable<T> Create();
    }

    public interface ISharedMultipleInstancesProvider<T>
    {
        IEnumerable<T> Value { get; }
    }

    public interface IDependencyInjectable
    {
        void InjectionComplete();
    }

    public interface IWinFormWrapperProxy
    {
        IWinFormWrapper FrameForm { get; }
    }

    /// <summary>Entry point of the component model (dependency injection).</summary>
    public class ComponentModel
    {
        private static readonly ComponentModel s_singleton = new ComponentModel();

        public static ComponentModel Singleton
        {
            get { return s_singleton; }
        }

        /// <summary>Fills every provider property of the target that carries an inject attribute.</summary>
        public void InjectDependencies(object target, Type targetType)
        {
            foreach (var property in targetType.GetProperties(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
            {
                Type provider = property.PropertyType.IsGenericType ? property.PropertyType.GetGenericTypeDefinition() : property.PropertyType;
                Type implementation =
                    provider == typeof(ISharedSingleInstanceProvider<>) ? typeof(SharedSingleInstanceProvider<>) :
                    provider == typeof(ISingleInstanceProvider<>) ? typeof(SingleInstanceProvider<>) :
                    provider == typeof(ISharedMultipleInstancesProvider<>) ? typeof(SharedMultipleInstancesProvider<>) :
                    provider == typeof(IMultipleInstancesProvider<>) ? typeof(MultipleInstancesProvider<>) : null;
                object value = null;
                if (implementation != null)
                {
                    value = Activator.CreateInstance(implementation.MakeGenericType(property.PropertyType.GetGenericArguments()));
                }
                else if (property.PropertyType == typeof(IWinFormWrapperProxy))
                {
                    value = HostStandIn.Host.Get<IWinFormWrapperProxy>();
                }
                if (value != null)
                {
                    property.SetValue(target, value, null);
                }
            }
            (target as IDependencyInjectable)?.InjectionComplete();
        }

        private class SharedSingleInstanceProvider<T> : ISharedSingleInstanceProvider<T> where T : class
        {
            public T Value
            {
                get { return HostStandIn.Host.Get<T>(); }
            }
        }

        private class SingleInstanceProvider<T> : ISingleInstanceProvider<T> where T : class
        {
            public T Create()
            {
                return HostStandIn.Host.Create<T>();
            }
        }

        private class SharedMultipleInstancesProvider<T> : ISharedMultipleInstancesProvider<T>
        {
            public IEnumerable<T> Value
            {
                get { return HostStandIn.Host.GetAll<T>(); }
            }
        }

        private class MultipleInstancesProvider<T> : IMultipleInstancesProvider<T>
        {
            public IEnumerable<T> Create()
            {
                return HostStandIn.Host.CreateAll<T>();
            }
        }
    }
}
