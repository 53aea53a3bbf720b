using _3S.CoDeSys.Core.LanguageModel;
using _3S.CoDeSys.Core.Objects;
using _3S.CoDeSys.GVLObject;
using System;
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

            ISVNode applicationNode = FindNode(APEnvironment.ObjectMgr.GetStructuredView(nHandle, guidApplication), guidApplication);
            if (applicationNode == null)
            {
                return true;
            }

            APEnvironment.TaskConfigUtilities.Initialize2(nHandle, guidApplication);
            foreach (var node in applicationNode.Children.Where(n => typeof(IGVLObject).IsAssignableFrom(n.ObjectType)))
            {
                foreach (var gvlObjectProperty in APEnvironment.ObjectMgr.GetObjectToRead(nHandle, node.ObjectGuid).Properties.OfType<GVLObjectProperty>())
                {
                    APEnvironment.TaskConfigUtilities.AddPou(stBusCycleTask, gvlObjectProperty.DownloadProgram);
                }
            }
            return true;
        }

        private static ISVNode FindNode(ISVNode node, Guid objectGuid)
        {
            if (node.ObjectGuid == objectGuid)
            {
                return node;
            }
            return node.Children.Select(child => FindNode(child, objectGuid)).FirstOrDefault(found => found != null);
        }

        #endregion
    }
}
