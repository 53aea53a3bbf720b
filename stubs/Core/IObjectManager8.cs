// Stand-in for the host IDE's API: declared from the plug-in's calls.
namespace _3S.CoDeSys.Core.Objects
{
    using System;

    public interface IObjectManager8
    {
        event EventHandler<ObjectCancelEventArgs> ObjectRemoving;

        event EventHandler<ProjectSavedEventArgs> ProjectSaved;

        bool ExistsObject(int nProjectHandle, Guid objectGuid);

        IMetaObjectStub GetMetaObjectStub(int nProjectHandle, Guid objectGuid);

        IMetaObject GetObjectToRead(int nProjectHandle, Guid objectGuid);

        IMetaObject GetObjectToModify(int nProjectHandle, Guid objectGuid);

        /// <summary>Stores a modified object; bDone ends the modification.</summary>
        void SetObject(IMetaObject metaObject, bool bDone, object editor);

        Guid AddObject(int nProjectHandle, Guid parentObjectGuid, Guid objectGuid, IObject obj, string stName, int nIndex);

        void RemoveObject(int nProjectHandle, Guid objectGuid);

        /// <summary>A name not used among the parent's children; existingObjectGuid is the object already named stBaseName, or Guid.Empty.</summary>
        string GetUniqueName(int nProjectHandle, Guid parentObjectGuid, Guid objectNamespace, string stBaseName, out Guid existingObjectGuid);

        string GetFullName(int nProjectHandle, Guid objectGuid);

        ISVNode GetStructuredView(int nProjectHandle, Guid objectGuid);
    }

    public class ObjectCancelEventArgs : EventArgs
    {
        public ObjectCancelEventArgs(int nProjectHandle, Guid objectGuid)
        {
            ProjectHandle = nProjectHandle;
            ObjectGuid = objectGuid;
        }

        public int ProjectHandle { get; private set; }

        public Guid ObjectGuid { get; private set; }
    }

    public class ProjectSavedEventArgs : EventArgs
    {
    }
}
