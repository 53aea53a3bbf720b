namespace VeldaTra.CompileInfoReloadLogin
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using _3S.CoDeSys.Core;
	using _3S.CoDeSys.Core.Components;
	using _3S.CoDeSys.Core.LanguageModel;
	using _3S.CoDeSys.Core.Objects;
	using _3S.CoDeSys.Core.Online;
	using _3S.CoDeSys.Core.OptionStorage;
	using _3S.CoDeSys.DeviceObject;
	using _3S.CoDeSys.OnlineCommands;
	using _3S.CoDeSys.Utilities;

	/// <summary>
	/// Registered as a system instance; the host calls OnAllSystemInstancesAvailable once all
	/// instances exist, and all event wiring happens there.
	/// </summary>
	[TypeGuid("{63C78C8D-A3A5-40F5-BCCB-FC1CBCE81393}")]
	[SystemInterface("Phoenix.CompileInfoReload.ICompileInfoHandler")]
	public class CompileInfoHandler : ISystemInstanceRequiresInitialization
	{
		#region Methods (7)

		// Public Methods (1) 

		public void OnAllSystemInstancesAvailable()
		{
			// The login wrapper raises compound login events with the application GUIDs involved.
			// Per-application login handlers are attached only while such a login is running.
			var loginService = APEnvironment.CreateLoginServiceWrapper();
			loginService.CompoundLoginStarted += OnCompoundLoginStarted;
			loginService.CompoundLoginAborted += OnCompoundLoginAbortedOrFinished;
			loginService.CompoundLoginFinished += OnCompoundLoginAbortedOrFinished;
			// Both download events are needed. The first records the boot project transfer mode,
			// and the second decides whether to send compile info to the device.
			APEnvironment.OnlineMgr.AfterApplicationDownload += OnAfterApplicationDownload;
			APEnvironment.OnlineMgr.AfterApplicationDownload2 += OnAfterApplicationDownload2;
		}

		// Private Methods (6) 

		private void OnCompoundLoginStarted(object sender, LoginServiceEventArgs e)
		{
			if (!OptionsHelper.EnableCompileInfoReload)
			{
				return;
			}
			// Each application in the login gets a login handler and a default transfer mode of
			// Always. OnAfterApplicationDownload overwrites that mode if a download happens during
			// this login.
			foreach (Guid guid in e.ApplicationObjectGuids)
			{
				IOnlineApplication application = APEnvironment.OnlineMgr.GetApplication(guid);
				application.AfterApplicationLogin += OnAfterApplicationLogin;
				// The indexer overwrites an entry, so a duplicate GUID replaces the stored
				// application instead of throwing.
				_onlineApplications[guid] = application;
				_bootProjectTransferModes[guid] = BootProjectTransferMode.Always;
			}
		}

		/// <summary>
		/// Both abort and finish land here, so handlers left by applications that never reached
		/// AfterApplicationLogin are detached and their state dropped.
		/// </summary>
		private void OnCompoundLoginAbortedOrFinished(object sender, LoginServiceEventArgs e)
		{
			if (!OptionsHelper.EnableCompileInfoReload)
			{
				return;
			}
			// Only GUIDs still tracked are handled. OnAfterApplicationLogin may already have
			// removed its entry.
			foreach (Guid applicationGuid in e.ApplicationObjectGuids.Where(x => _onlineApplications.ContainsKey(x)))
			{
				_onlineApplications[applicationGuid].AfterApplicationLogin -= OnAfterApplicationLogin;
				_onlineApplications.Remove(applicationGuid);
			}
			foreach (Guid applicationGuid in e.ApplicationObjectGuids.Where(x => _bootProjectTransferModes.ContainsKey(x)))
			{
				_bootProjectTransferModes.Remove(applicationGuid);
			}
		}

		private void OnAfterApplicationDownload(object sender, OnlineEventArgs e)
		{
			if (!OptionsHelper.EnableCompileInfoReload)
			{
				return;
			}
			// Only OnlineDownloadEventArgs4 carries a TransferMode; other args leave the stored mode
			// unchanged.
			var args = e as OnlineDownloadEventArgs4;
			if (args != null && _bootProjectTransferModes.ContainsKey(e.GuidObject))
			{
				_bootProjectTransferModes[e.GuidObject] = args.TransferMode;
			}
		}

		private void OnAfterApplicationDownload2(object sender, OnlineEventArgs e)
		{
			if (!OptionsHelper.EnableCompileInfoReload)
			{
				return;
			}
			var args = e as OnlineDownloadEventArgs;
			var args2 = args as OnlineDownloadEventArgs2;
			// Reading DownloadException needs OnlineDownloadEventArgs2; older args are treated as a download
			// without errors.
			if (args2 != null && args2.DownloadException != null)
			{
				//Download has errors, do not upload compile info and guids
				return;
			}

			// do not upload compile and boot info and guids for those objects with simulation mode
			IProject project = APEnvironment.Engine.Projects.PrimaryProject;
			// Simulation mode is a property of the host device, not of the application, so the
			// device object is read through the host stub.
			IMetaObjectStub hostStub = ObjectsHelper.GetHostStub(project.Handle, e.GuidObject);
			var hostDevice = (IDeviceObject4)APEnvironment.ObjectMgr.GetObjectToRead(hostStub.ProjectHandle, hostStub.ObjectGuid).Object;
			if (hostDevice.SimulationMode)
			{
				return;
			}
			
			bool uploadCompileAndBootInfoToDevice = false;

			// When args is not an OnlineDownloadEventArgs, this line throws a NullReferenceException. KindOf
			// values other than Reset and DownloadOnly leave the flag false, so nothing is uploaded to
			// the device.
			if (args.KindOf == KindOfDownloadCommand.Reset)
			{
				//In reset mode compile and boot info should always be uploaded (download and create boot application always available)
				uploadCompileAndBootInfoToDevice = true;
			}
			else if (args.KindOf == KindOfDownloadCommand.DownloadOnly)
			{
				// If no login set a mode for this application, Always is assumed, so the compile
				// info is sent to the device.
				var transferMode = BootProjectTransferMode.Always;
				if (_bootProjectTransferModes.ContainsKey(e.GuidObject))
				{
					transferMode = _bootProjectTransferModes[e.GuidObject];
				}

				if (transferMode == BootProjectTransferMode.Always)
				{
					//It is known, that create boot application will be done after download
					uploadCompileAndBootInfoToDevice = true;
				}
				else if (transferMode == BootProjectTransferMode.Never)
				{
					//We are in initial code download mode (device without boot application)
					//We need to determine the setting for CreateBootApplicationOnDownload, since this triggers the upload of compile and boot info
					var application = APEnvironment.ObjectMgr.GetObjectToRead(project.Handle, e.GuidObject).Object as IOnlineApplicationObject5;
					if (application != null)
					{
						uploadCompileAndBootInfoToDevice = application.BootApplicationSettings.CreateBootApplicationOnDownload;
					}
					else
					{
						//Should never get into here!
						uploadCompileAndBootInfoToDevice = true;
					}
				}
			}

			if (uploadCompileAndBootInfoToDevice)
			{
				//Prevent uploading old compileInfo
				var commandService = (ILMCommandService3)APEnvironment.LMServiceProvider.CommandService;
				// Waiting for the pending download info update makes the compile info file on disk
				// match the code just downloaded before it is packed.
				if (commandService.IsAsyncUpdateDownloadInfoInProgress(e.GuidObject))
					commandService.WaitForAsyncUpdateDownloadInfoCompleted(e.GuidObject);

				// Failures, including a missing compile info file, are swallowed so a completed
				// download is never reported as failed.
				try
				{
					FileHelper.DownloadCompileInfoToDevice(e.GuidObject);
				}
				catch
				{
				}
			}
		}

		/// <summary>
		/// Runs once per application per login. The handler detaches itself first so a later login
		/// event for the same application does nothing here.
		/// </summary>
		private void OnAfterApplicationLogin(object sender, OnlineEventArgs e)
		{
			if (!OptionsHelper.EnableCompileInfoReload)
			{
				return;
			}
			if (!_onlineApplications.ContainsKey(e.GuidObject))
			{
				return;
			}
			IOnlineApplication application = _onlineApplications[e.GuidObject];
			application.AfterApplicationLogin -= OnAfterApplicationLogin;
			_onlineApplications.Remove(e.GuidObject);

			Guid codeId = application.CodeId;
			Guid dataId = application.DataId;
			
			// Ensure LM knows GUIDs of existing libraries - otherwise GUIDs might differ to LM GUIDs which causes to upload compile info
			APEnvironment.LanguageModelMgr.ProcessQueuedLibraryPreCompileContexts(true);

			//Determine, wether the information on device is uptodate - exit method if the actual app is uploaded

			Guid downloadedCodeId;
			Guid downloadedDataId;

			// Download ids are the ids of the code last downloaded from this project; they are
			// compared with the ids reported by the controller.
			APEnvironment.LanguageModelMgr.GetDownloadIds(e.GuidObject, out downloadedCodeId, out downloadedDataId);

			Guid lastCodeId;
			Guid lastDataId;

			APEnvironment.LanguageModelMgr.GetLastDownloadIds(e.GuidObject, out lastCodeId, out lastDataId);

			bool isGE_V35_3_40 = APEnvironment.CompilerVersionMgr.CompilerVersionGreaterEq(3, 5, 3, 40);

			var onlineChange = false;
			if (isGE_V35_3_40)
			{
				bool onlineChangePossible;
				onlineChange = IsUpToDate(e.GuidObject, out onlineChangePossible);

				// An online change counts only if the controller also holds exactly the last
				// downloaded code and data ids.
				onlineChange &= (codeId == lastCodeId && dataId == lastDataId);
			}

			bool downloaded = codeId == downloadedCodeId && dataId == downloadedDataId;

			// An empty code or data id means the controller reports no application, so there is
			// nothing to fetch.
			if (codeId != Guid.Empty && dataId != Guid.Empty && !downloaded && !onlineChange)
			{
				// Upload failures are swallowed so login is not interrupted.
				try
				{
					FileHelper.UploadCompileInfoFromDevice(e.GuidObject, codeId, dataId);
				}
				catch
				{
				}
			}
		}

		/// <summary>
		/// Returns true only if this application and every parent application with a non-empty
		/// precompile context are up to date. On recursion, onlineChangePossible holds the value
		/// from the last level checked.
		/// </summary>
		private static bool IsUpToDate(Guid applicationGuid, out bool onlineChangePossible)
		{
			if (!APEnvironment.LanguageModelMgr.IsUpToDate(applicationGuid, out onlineChangePossible))
			{
				return false;
			}

			//Get host object

			IMetaObject metaObject =
				APEnvironment.ObjectMgr.GetObjectToRead(APEnvironment.Engine.Projects.PrimaryProject.Handle, applicationGuid);

			Guid hostGuid = Guid.Empty;
			var applicationObject = metaObject.Object as IOnlineApplicationObject;
			if (applicationObject != null)
			{
				hostGuid = applicationObject.ParentApplicationGuid;
			}
			if (hostGuid == Guid.Empty)
			{
				return true;
			}

			//Recurse over all parent PLCs in case of an nested device structure

			IPreCompileContext preCompileContext = APEnvironment.LanguageModelMgr.GetPrecompileContext(hostGuid);
			// A missing or empty parent context ends the walk as up to date.
			return preCompileContext == null || preCompileContext.IsEmpty() || IsUpToDate(hostGuid, out onlineChangePossible);
		}

		#endregion Methods 

		#region Fields (2) 

		/// <summary>
		/// Keyed by application GUID and valid only between compound login start and its abort or
		/// finish or the application's own login.
		/// </summary>
		private LDictionary<Guid, IOnlineApplication> _onlineApplications = new LDictionary<Guid, IOnlineApplication>();
		private LDictionary<Guid, BootProjectTransferMode> _bootProjectTransferModes = new LDictionary<Guid, BootProjectTransferMode>();

		#endregion Fields 
	}
}
