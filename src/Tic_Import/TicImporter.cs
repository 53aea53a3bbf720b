using _3S.CoDeSys.Core.LanguageModel;
using _3S.CoDeSys.Core.Objects;
using System;
using System.Collections.Generic;
using System.Linq;

namespace VeldaTra.Tic_Import
{
    public partial class TicImporter
    {
        #region Task Configuration

        /// <summary>
        /// Makes sure that the download program of every imported global variable list of the
        /// application of <paramref name="e"/> (the active application when null) is called by
        /// the device's bus cycle task.
        /// </summary>
        /// <returns>False if the bus cycle task is not valid, true otherwise.</returns>
        private static bool AddDownloadPousToTaskConfig(CompileEventArgs e)
        {
            int nHandle = APEnvironment.Engine.Projects.PrimaryProject.Handle;
            Guid guidApplication = e != null ? e.ApplicationGuid : APEnvironment.Engine.Projects.PrimaryProject.ActiveApplication;
            if (!IsBusCycleTaskValid(nHandle, guidApplication, out string stBusCycleTask))
            {
                return false;
            }

            // Every object of the project is visited; the lists directly under the application count.
            APEnvironment.TaskConfigUtilities.Initialize2(nHandle, guidApplication);
            var nodes = new Stack<ISVNode>(APEnvironment.ObjectMgr.GetStructuredView(nHandle, guidApplication).Children);
            while (nodes.Count > 0)
            {
                ISVNode node = nodes.Pop();
                Array.ForEach(node.Children, nodes.Push);
                IMetaObjectStub stub = node.GetMetaObjectStub();
                if (stub.ParentObjectGuid != guidApplication)
                {
                    continue;
                }
                foreach (GVLObjectProperty gvlObjectProperty in stub.Properties.OfType<GVLObjectProperty>())
                {
                    APEnvironment.TaskConfigUtilities.AddPou(stBusCycleTask, gvlObjectProperty.DownloadProgram);
                }
            }
            return true;
        }

        #endregion
    }
}
