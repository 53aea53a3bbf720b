// Stand-in for the host IDE's API: declared from the plug-in's calls.
namespace _3S.CoDeSys.Core.Options
{
    using System;

    public enum OptionRoot
    {
        Plugin,
        ProjectOptions
    }

    public interface IOptionStorage
    {
        IOptionKey GetRootKey(OptionRoot root);
    }

    /// <summary>A key of the option tree: named values and sub keys.</summary>
    public interface IOptionKey
    {
        object this[string stValueName] { get; set; }

        bool HasValue(string stValueName, Type valueType);

        bool HasSubKey(string stSubKeyName);

        /// <summary>Opens the sub key, creating it when missing.</summary>
        IOptionKey CreateSubKey(string stSubKeyName);

        IOptionKey OpenSubKey(string stSubKeyName);
    }
}
