// Stand-in for the host IDE's API: declared from the plug-in's calls.
// The target settings of each device description, with the runtime version setting.
namespace HostStandIn
{
    using System.Collections.Generic;
    using _3S.CoDeSys.Core.TargetSettings;
    using _3S.CoDeSys.DeviceIdentification;

    public class TargetSettings : ITargetSettings
    {
        public const string RuntimeVersion = @"runtime_identification\version";

        /// <summary>
        /// In this stub every device gets the same fixed runtime version, whereas the host takes
        /// target settings from the device description.
        /// </summary>
        public Dictionary<string, string> Values = new Dictionary<string, string> { { RuntimeVersion, "3.5.16.0" } };
    }

    public class TargetSettingsManager : ITargetSettingsManager, ITargetSettingsCollection
    {
        private readonly Dictionary<IDeviceIdentification, TargetSettings> _settings = new Dictionary<IDeviceIdentification, TargetSettings>();

        public ITargetSettingsCollection Settings
        {
            get { return this; }
        }

        public ITargetSettings GetTargetSettingsById(IDeviceIdentification deviceId)
        {
            if (!_settings.TryGetValue(deviceId, out TargetSettings settings))
            {
                _settings[deviceId] = settings = new TargetSettings();
            }
            return settings;
        }
    }

    public class TargetSettingsProvider : ITargetSettingsProvider
    {
        public IRegisteredTargetSetting GetSetting(string stPath)
        {
            return new RegisteredTargetSetting { Path = stPath };
        }

        private class RegisteredTargetSetting : IRegisteredTargetSetting
        {
            public string Path;

            public string GetStringValue(ITargetSettings targetSettings)
            {
                return (targetSettings as TargetSettings)?.Values.TryGetValue(Path, out string stValue) == true ? stValue : null;
            }
        }
    }
}
