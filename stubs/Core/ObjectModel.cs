// Stand-in for the host IDE's API: declared from the plug-in's calls.
namespace _3S.CoDeSys.Core.Objects
{
    using System;

    /// <summary>The content object stored in a project object.</summary>
    public interface IObject
    {
        /// <summary>Set by the object manager when it stores or hands out the object.</summary>
        IMetaObject MetaObject { get; set; }

        Guid Namespace { get; }
    }

    /// <summary>A project object: its identity, its content object and its properties.</summary>
    public interface IMetaObject
    {
        int ProjectHandle { get; }

        Guid ObjectGuid { get; }

        Guid ParentObjectGuid { get; }

        string Name { get; }

        IObject Object { get; }

        bool IsToModify { get; }

        IObjectProperty[] Properties { get; }

        IObjectProperty GetProperty(Guid propertyTypeGuid);

        void AddProperty(IObjectProperty property);
    }

    /// <summary>A project object's identity without its content object.</summary>
    public interface IMetaObjectStub
    {
        int ProjectHandle { get; }

        Guid ObjectGuid { get; }

        Guid ParentObjectGuid { get; }

        string Name { get; }

        Type ObjectType { get; }

        IObjectProperty[] Properties { get; }
    }

    /// <summary>A node of the project's structured (tree) view.</summary>
    public interface ISVNode
    {
        Guid ObjectGuid { get; }

        Type ObjectType { get; }

        ISVNode[] Children { get; }

        IMetaObjectStub GetMetaObjectStub();
    }

    /// <summary>Additional data attached to a project object.</summary>
    public interface IObjectProperty
    {
    }

    public interface IBuildProperty
    {
    }

    public interface IBuildProperty2 : IBuildProperty
    {
        bool LinkAlways { get; set; }
    }

    /// <summary>Decides which objects the project tree hides.</summary>
    public interface IHiddenObjectAdorner
    {
        bool ShouldBeHidden(IObject obj);

        bool ShouldBeHidden(IMetaObjectStub mos);

        bool ShouldBeHidden(int projectHandle, Guid objectGuid);
    }
}
