// Stand-in for the host IDE's API: declared from the plug-in's calls.
// Adds and removes program calls in the tasks of an application's task configuration.
namespace HostStandIn
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using _3S.CoDeSys.Core.Objects;
    using _3S.CoDeSys.TaskConfigUtilities;

    public class TaskConfigUtilities : ITaskConfigUtilities3
    {
        private int _nProjectHandle;
        private Guid _taskConfigGuid;

        public void Initialize2(int nProjectHandle, Guid applicationGuid)
        {
            _nProjectHandle = nProjectHandle;
            _taskConfigGuid = LanguageModelManager.Below(nProjectHandle, applicationGuid).FirstOrDefault(n => n.ObjectType == typeof(TaskConfigObject))?.ObjectGuid ?? Guid.Empty;
        }

        public void RemovePou(string stPouName, bool bFlag)
        {
            foreach (ISVNode task in Tasks())
            {
                Change(task.ObjectGuid, stPouName, false);
            }
        }

        public void AddPou(string stTaskName, string stPouName)
        {
            foreach (ISVNode task in Tasks().Where(t => Same(t.GetMetaObjectStub().Name, stTaskName)))
            {
                Change(task.ObjectGuid, stPouName, true);
            }
        }

        private static bool Same(string st1, string st2)
        {
            return string.Equals(st1, st2, StringComparison.OrdinalIgnoreCase);
        }

        private IEnumerable<ISVNode> Tasks()
        {
            return _taskConfigGuid == Guid.Empty ? new ISVNode[0] : LanguageModelManager.Below(_nProjectHandle, _taskConfigGuid).Where(n => n.ObjectType == typeof(TaskObject)).ToList();
        }

        private void Change(Guid taskGuid, string stPouName, bool bAdd)
        {
            IObjectManager8 objectMgr = LanguageModelManager.ObjectMgr;
            if (((TaskObject)objectMgr.GetObjectToRead(_nProjectHandle, taskGuid).Object).Pous.Any(p => Same(p, stPouName)) == bAdd)
            {
                return;
            }
            IMetaObject metaObject = objectMgr.GetObjectToModify(_nProjectHandle, taskGuid);
            List<string> pous = ((TaskObject)metaObject.Object).Pous;
            if (bAdd)
            {
                pous.Add(stPouName);
            }
            else
            {
                pous.RemoveAll(p => Same(p, stPouName));
            }
            objectMgr.SetObject(metaObject, true, null);
        }
    }
}
