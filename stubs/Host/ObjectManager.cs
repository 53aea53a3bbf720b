// Stand-in for the host IDE's API: declared from the plug-in's calls.
// The object manager: an in-memory object tree per project; objects to modify are copies made through their stored values.
namespace HostStandIn
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;
    using _3S.CoDeSys.Core.Components;
    using _3S.CoDeSys.Core.Objects;
    using _3S.CoDeSys.Core.Views;

    public class MetaObject : IMetaObject, IMetaObjectStub
    {
        internal List<IObjectProperty> PropertyList = new List<IObjectProperty>();

        public int ProjectHandle { get; internal set; }

        public Guid ObjectGuid { get; internal set; }

        public Guid ParentObjectGuid { get; internal set; }

        public string Name { get; internal set; }

        public IObject Object { get; internal set; }

        public bool IsToModify { get; internal set; }

        public Type ObjectType
        {
            get { return Object.GetType(); }
        }

        public IObjectProperty[] Properties
        {
            get { return PropertyList.ToArray(); }
        }

        public IObjectProperty GetProperty(Guid propertyTypeGuid)
        {
            return PropertyList.FirstOrDefault(p => TypeGuidAttribute.FromObject(p)?.Guid == propertyTypeGuid);
        }

        public void AddProperty(IObjectProperty property)
        {
            PropertyList.RemoveAll(p => p.GetType() == property.GetType());
            PropertyList.Add(property);
        }

        /// <summary>Takes a copy of the other meta object's content object and properties.</summary>
        internal void CopyContentFrom(IMetaObject other)
        {
            Object = (IObject)ObjectManager.Copy(other.Object);
            Object.MetaObject = this;
            PropertyList = other.Properties.Select(p => (IObjectProperty)ObjectManager.Copy(p)).ToList();
        }
    }

    public class SVNode : ISVNode
    {
        private readonly ObjectManager _objectManager;
        private readonly int _nProjectHandle;
        private readonly MetaObject _metaObject;

        internal SVNode(ObjectManager objectManager, int nProjectHandle, MetaObject metaObject)
        {
            _objectManager = objectManager;
            _nProjectHandle = nProjectHandle;
            _metaObject = metaObject;
        }

        public Guid ObjectGuid
        {
            get { return _metaObject == null ? Guid.Empty : _metaObject.ObjectGuid; }
        }

        public Type ObjectType
        {
            get { return _metaObject?.ObjectType; }
        }

        public ISVNode[] Children
        {
            get { return _objectManager.ChildrenOf(_nProjectHandle, ObjectGuid).Select(m => new SVNode(_objectManager, _nProjectHandle, m)).ToArray(); }
        }

        public IMetaObjectStub GetMetaObjectStub()
        {
            return _metaObject;
        }
    }

    public class ObjectManager : IObjectManager8
    {
        private readonly List<MetaObject> _objects = new List<MetaObject>();

        public event EventHandler<ObjectCancelEventArgs> ObjectRemoving;

        public event EventHandler<ProjectSavedEventArgs> ProjectSaved;

        /// <summary>
        /// A copy of a stored value made as an archive would: stored objects through their
        /// serializable values (so the overrides of the plug-in's objects run), lists item by item;
        /// an object met twice is copied once.
        /// </summary>
        internal static object Copy(object value, Dictionary<object, object> copies = null)
        {
            copies = copies ?? new Dictionary<object, object>();
            if (value == null)
            {
                return null;
            }
            if (copies.TryGetValue(value, out object existing))
            {
                return existing;
            }
            if (value is GenericObject2 genericObject)
            {
                var copy = (GenericObject2)Activator.CreateInstance(value.GetType(), true);
                copies[value] = copy;
                foreach (string stName in genericObject.SerializableValueNames)
                {
                    copy.SetSerializableValue(stName, Copy(genericObject.GetSerializableValue(stName), copies));
                }
                return copy;
            }
            if (value is IList list && !(value is Array))
            {
                var listCopy = (IList)Activator.CreateInstance(value.GetType());
                copies[value] = listCopy;
                foreach (object item in list)
                {
                    listCopy.Add(Copy(item, copies));
                }
                return listCopy;
            }
            return value is ICloneable cloneable && !(value is string) ? cloneable.Clone() : value;
        }

        internal IEnumerable<MetaObject> ChildrenOf(int nProjectHandle, Guid parentObjectGuid)
        {
            return _objects.Where(m => m.ProjectHandle == nProjectHandle && m.ParentObjectGuid == parentObjectGuid);
        }

        internal void RaiseProjectSaved()
        {
            ProjectSaved?.Invoke(this, new ProjectSavedEventArgs());
        }

        private MetaObject Find(int nProjectHandle, Guid objectGuid)
        {
            return _objects.FirstOrDefault(m => m.ProjectHandle == nProjectHandle && m.ObjectGuid == objectGuid);
        }

        private MetaObject FindChild(int nProjectHandle, Guid parentObjectGuid, string stName)
        {
            return ChildrenOf(nProjectHandle, parentObjectGuid).FirstOrDefault(m => string.Equals(m.Name, stName, StringComparison.OrdinalIgnoreCase));
        }

        public bool ExistsObject(int nProjectHandle, Guid objectGuid)
        {
            return Find(nProjectHandle, objectGuid) != null;
        }

        public IMetaObjectStub GetMetaObjectStub(int nProjectHandle, Guid objectGuid)
        {
            return Find(nProjectHandle, objectGuid);
        }

        public IMetaObject GetObjectToRead(int nProjectHandle, Guid objectGuid)
        {
            return Find(nProjectHandle, objectGuid);
        }

        public IMetaObject GetObjectToModify(int nProjectHandle, Guid objectGuid)
        {
            MetaObject stored = Find(nProjectHandle, objectGuid);
            if (stored == null)
            {
                return null;
            }
            var copy = new MetaObject
            {
                ProjectHandle = nProjectHandle,
                ObjectGuid = objectGuid,
                ParentObjectGuid = stored.ParentObjectGuid,
                Name = stored.Name,
                IsToModify = true
            };
            copy.CopyContentFrom(stored);
            return copy;
        }

        public void SetObject(IMetaObject metaObject, bool bDone, object editor)
        {
            Find(metaObject.ProjectHandle, metaObject.ObjectGuid).CopyContentFrom(metaObject);
            if (bDone)
            {
                ((MetaObject)metaObject).IsToModify = false;
            }
            Host.RaiseObjectChanged(metaObject.ProjectHandle, metaObject.ObjectGuid);
            // As the host does: the open view's editor of the object reloads it, unless it stored it itself.
            IEditorView openView = (Host.Get<Engine>().Frame as Frame)?.View as IEditorView;
            if (openView != null && !openView.Control.IsDisposed && openView.Editor != editor && openView.Editor.ProjectHandle == metaObject.ProjectHandle && openView.Editor.ObjectGuid == metaObject.ObjectGuid)
            {
                openView.Editor.Reload();
            }
        }

        public Guid AddObject(int nProjectHandle, Guid parentObjectGuid, Guid objectGuid, IObject obj, string stName, int nIndex)
        {
            if (objectGuid == Guid.Empty)
            {
                objectGuid = Guid.NewGuid();
            }
            var metaObject = new MetaObject
            {
                ProjectHandle = nProjectHandle,
                ObjectGuid = objectGuid,
                ParentObjectGuid = parentObjectGuid,
                Name = stName,
                Object = obj
            };
            obj.MetaObject = metaObject;
            _objects.Add(metaObject);
            Host.RaiseObjectChanged(nProjectHandle, objectGuid);
            return objectGuid;
        }

        public void RemoveObject(int nProjectHandle, Guid objectGuid)
        {
            ObjectRemoving?.Invoke(this, new ObjectCancelEventArgs(nProjectHandle, objectGuid));
            foreach (MetaObject child in ChildrenOf(nProjectHandle, objectGuid).ToList())
            {
                RemoveObject(nProjectHandle, child.ObjectGuid);
            }
            _objects.Remove(Find(nProjectHandle, objectGuid));
            Host.RaiseObjectChanged(nProjectHandle, objectGuid);
        }

        public string GetUniqueName(int nProjectHandle, Guid parentObjectGuid, Guid objectNamespace, string stBaseName, out Guid existingObjectGuid)
        {
            existingObjectGuid = FindChild(nProjectHandle, parentObjectGuid, stBaseName)?.ObjectGuid ?? Guid.Empty;
            string stName = stBaseName;
            for (int i = 1; FindChild(nProjectHandle, parentObjectGuid, stName) != null; i++)
            {
                stName = stBaseName + "_" + i;
            }
            return stName;
        }

        public string GetFullName(int nProjectHandle, Guid objectGuid)
        {
            MetaObject metaObject = Find(nProjectHandle, objectGuid);
            return metaObject.ParentObjectGuid == Guid.Empty ? metaObject.Name : GetFullName(nProjectHandle, metaObject.ParentObjectGuid) + "." + metaObject.Name;
        }

        /// <summary>The project's whole tree: a root node whose children are the top-level objects.</summary>
        public ISVNode GetStructuredView(int nProjectHandle, Guid objectGuid)
        {
            return new SVNode(this, nProjectHandle, null);
        }
    }
}
