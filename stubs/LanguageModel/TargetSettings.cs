// Stand-in for the host IDE's API: declared from the plug-in's calls.
namespace _3S.CoDeSys.Core.TargetSettings
{
    using _3S.CoDeSys.DeviceIdentification;

    public interface ITargetSettings
    {
    }

    public interface ITargetSettingsManager
    {
        ITargetSettingsCollection Settings { get; }
    }

    /// <summary>The target settings of all known devices.</summary>
    public interface ITargetSettingsCollection
    {
        ITargetSettings GetTargetSettingsById(IDeviceIdentification deviceId);
    }

    public interface ITargetSettingsProvider
    {
        /// <summary>The setting registered under a path such as runtime_identification\version.</summary>
        IRegisteredTargetSetting GetSetting(string stPath);
    }

    public interface IRegisteredTargetSetting
    {
        string GetStringValue(ITargetSettings targetSettings);
    }

    /// <summary>Marks a class that registers target settings.</summary>
    public interface ITargetSettingsUser
    {
    }
}
