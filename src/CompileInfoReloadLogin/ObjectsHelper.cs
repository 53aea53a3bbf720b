/*
 * Helpers that look up objects in the primary project's tree through the object manager: climbing
 * to an object's topmost ancestor, building an application's dotted name from its parents, and
 * reading the GUID of the selected or active application. When a lookup finds nothing, the helpers
 * return null or Guid.Empty rather than throwing.
 */
using System;
using _3S.CoDeSys.ApplicationObject;
using _3S.CoDeSys.Core;
using _3S.CoDeSys.Core.Objects;
using _3S.CoDeSys.PlcLogicObject;

namespace VeldaTra.CompileInfoReloadLogin
{
	public static class ObjectsHelper
	{
		/// <summary>
		/// Returns null for an empty or unknown GUID; otherwise it follows ParentObjectGuid until
		/// it is empty and returns that root stub.
		/// </summary>
		public static IMetaObjectStub GetHostStub(int projectHandle, Guid objectGuid)
		{
			if (objectGuid != Guid.Empty && APEnvironment.ObjectMgr.ExistsObject(projectHandle, objectGuid))
			{
				var metaObjectStub = APEnvironment.ObjectMgr.GetMetaObjectStub(projectHandle, objectGuid);
				// Iterate object hierarchy to root object
				while (metaObjectStub.ParentObjectGuid != Guid.Empty)
				{
					// Take parent
					metaObjectStub = APEnvironment.ObjectMgr.GetMetaObjectStub(projectHandle, metaObjectStub.ParentObjectGuid);
				}
				return metaObjectStub;
			}
			return null;
		}

		public static string GetApplicationName(int projectHandle, Guid applicationGuid)
		{
			var objStub = APEnvironment.ObjectMgr.GetMetaObjectStub(projectHandle, applicationGuid);
			var applicationName = objStub.Name;
			// Adds each ancestor's name to the front until a PLC logic object is reached, so
			// PlcLogic > AppA > AppB, starting at AppB, gives "AppA.AppB". With GE_V35_10_0,
			// device application parents are left out of the name.
			while (objStub.ParentObjectGuid != Guid.Empty)
			{
				// Take parent
				objStub = APEnvironment.ObjectMgr.GetMetaObjectStub(objStub.ProjectHandle, objStub.ParentObjectGuid);
				if (typeof(IPlcLogicObject).IsAssignableFrom(objStub.ObjectType))
				{
					break;
				}
				if (!(CompilerVersions.GE_V35_10_0 && typeof(IDeviceApplication).IsAssignableFrom(objStub.ObjectType)))
				{
					// add parent name
					applicationName = objStub.Name + "." + applicationName;
				}
			}
			return applicationName;
		}

		public static Guid GetSelectedApplication()
		{
			var project = APEnvironment.Engine.Projects.PrimaryProject;
			// A GUID comes back only when exactly one tree node is selected and that node is an
			// application object.
			if (project != null && project.SelectedSVNodes != null && project.SelectedSVNodes.Length == 1 &&
				typeof(IApplicationObject).IsAssignableFrom(project.SelectedSVNodes[0].ObjectType))
			{
				return project.SelectedSVNodes[0].ObjectGuid;
			}
			return Guid.Empty;
		}

		public static Guid GetActiveApplication()
		{
			var project = APEnvironment.Engine.Projects.PrimaryProject;
			if (project == null)
			{
				return Guid.Empty;
			}
			return project.ActiveApplication;
		}
	}
}
