using System;
using System.Windows.Forms;
using _3S.CoDeSys.Core;
using _3S.CoDeSys.Core.Online;
using _3S.CoDeSys.Core.TargetSettings;

namespace VeldaTra.CompileInfoReloadLogin
{
	public class RtsFolderHelper
	{
		static readonly Version RTS_VERSION_3580 = new Version("3.5.8.0");

		private readonly Guid _deviceGuid;
		private readonly IOnlineDevice3 _onlineDevice;

		public RtsFolderHelper(Guid deviceGuid, IOnlineDevice3 onlineDevice)
		{
			_deviceGuid = deviceGuid;
			_onlineDevice = onlineDevice;
		}

		public string GetRtsFolderName(string applicationName)
		{
			var rtsPath = string.Empty;
			
			// Only look for $PLcLogic$ if supported by the RTS version present in the device description
			if (SupportsPlcLogicFolderStructure(_deviceGuid) && IsPlcLogicFolderStructureActive())
			{
				rtsPath = @"$PlcLogic$/" + applicationName + @"/";
			}
			return rtsPath;
		}

		private static bool SupportsPlcLogicFolderStructure(Guid deviceGuid)
		{
			return GetRtsVersionFromDevdesc(deviceGuid) >= RTS_VERSION_3580;
		}

		private static Version GetRtsVersionFromDevdesc(Guid deviceGuid)
		{
			var rtsVersion = new Version("0.0.0.0");
			try
			{
				var project = APEnvironment.Engine.Projects.PrimaryProject;
				if (project != null && APEnvironment.ObjectMgr.ExistsObject(project.Handle, deviceGuid))
				{
					var deviceReader = APEnvironment.ObjectMgr.GetObjectToRead(project.Handle, deviceGuid);
					if (deviceReader.Object is _3S.CoDeSys.DeviceObject.IDeviceObject deviceObject)
					{
						ITargetSettings targetSetting = APEnvironment.TargetSettingsMgr.Settings.GetTargetSettingsById(deviceObject.DeviceIdentification);
						rtsVersion = new Version(LocalTargetSettings.RuntimeVersion.GetStringValue(targetSetting));
					}
				}
			}
			catch { }
			return rtsVersion;
		}

		private bool IsPlcLogicFolderStructureActive()
		{
			bool plcLogicFolderStructureActive = false;
			// Only a non-null directory listing leads on to the settings query; otherwise the
			// result stays false.
			if (GetDirectoryInfos(_onlineDevice.CreateDirFunctionService(), "$PlcLogic$") != null)
			{
				plcLogicFolderStructureActive = ReadConfigString("SysFile", "PlcLogicPrefix") == "1";
			}
			return plcLogicFolderStructureActive;
		}

		private static IDirInfo[] GetDirectoryInfos(IDirectoryFunctionService dirFuncService, string rtsFolder)
		{
			var start = DateTime.Now;
			var timeout = new TimeSpan(0, 0, 0, 10);
			var result = dirFuncService.BeginGetDirectoryInfos(null, null, rtsFolder, true);
			// Polls in 10 ms steps and pumps window messages between them so the UI keeps
			// responding. It gives up after 10 seconds, or as soon as the system clock appears to
			// have moved backwards.
			while (!result.AsyncWaitHandle.WaitOne(10, false))
			{
				Application.DoEvents();
				var current = DateTime.Now;
				if (current < start || ((current - start) > timeout))
				{
					break;
				}
			}
			// After a timeout the request is left unanswered and counts as no folder.
			return result.IsCompleted ? dirFuncService.EndGetDirectoryInfo(result) : null;
		}

		private string ReadConfigString(string component, string item)
		{
			// Builds the settings request: one complex tag holding the component and the key as
			// ASCII data tags, each padded with zero fill bytes to its alignment.
			var writer = _onlineDevice.CreateService(CommandGroup.SETTINGS, SettingsCommand.SRV_GET_STRING_VALUE);
			var complexTag = writer.AddComplexTag(ComplexTag.TAG_GET_STRING_VALUE);
			var componentTag = complexTag.AddDataTag(DataTag.TAG_COMPONENT, ContentAlignment.Align42);
			componentTag.Write(component, System.Text.Encoding.ASCII);
			componentTag.AlignWithFillByte(0);
			var keyTag = complexTag.AddDataTag(DataTag.TAG_KEY, ContentAlignment.Align42);
			keyTag.Write(item, System.Text.Encoding.ASCII);
			keyTag.AlignWithFillByte(0);

			var reader = _onlineDevice.ExecuteService(writer);
			// Only a settings reply to the same command is read. Within it, the response tag must
			// start with ERR_OK before its string is taken; anything else yields an empty string.
			if (reader.Header.CommandGroup == CommandGroup.SETTINGSREPLY && reader.Header.Command == SettingsCommand.SRV_GET_STRING_VALUE)
			{
				foreach (IServiceTagReader tagReader in reader)
				{
					if (tagReader.TagId == ComplexTag.TAG_GET_STRING_RESPONSE)
					{
						if (tagReader.ReadUShort() == ErrorCode.ERR_OK)
						{
							return tagReader.ReadString(System.Text.Encoding.ASCII);
						}
					}
				}
			}
			return string.Empty;
		}
	}

	[_3S.CoDeSys.Core.Components.TypeGuid("{F21A541C-CCF3-4737-A423-59BDBBA317CD}")]
	public class LocalTargetSettings : _3S.CoDeSys.Core.TargetSettings.ITargetSettingsUser
	{
		/// <summary>
		/// Looks up the runtime version setting by its path on every access.
		/// </summary>
		public static _3S.CoDeSys.Core.TargetSettings.IRegisteredTargetSetting RuntimeVersion => APEnvironment.TargetSettingsProvider.GetSetting(@"runtime_identification\version");
	}
}
