// Stand-in for the host IDE's API: declared from the plug-in's calls.
namespace _3S.CoDeSys.Core.ComponentModel
{
    using System;
    using System.Collections.Generic;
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
        public static ComponentModel Singleton
        {
            get { throw new NotImplementedException(); }
        }

        public void InjectDependencies(object target, Type targetType)
        {
            throw new NotImplementedException();
        }
    }
}
