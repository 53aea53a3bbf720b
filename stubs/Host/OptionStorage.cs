// Stand-in for the host IDE's API: declared from the plug-in's calls.
// The option storage: an in-memory tree of keys with named values under each root.
namespace HostStandIn
{
    using System;
    using System.Collections.Generic;
    using _3S.CoDeSys.Core.Options;

    public class OptionStorage : IOptionStorage
    {
        private readonly Dictionary<OptionRoot, OptionKey> _roots = new Dictionary<OptionRoot, OptionKey>();

        public IOptionKey GetRootKey(OptionRoot root)
        {
            if (!_roots.ContainsKey(root))
            {
                _roots[root] = new OptionKey();
            }
            return _roots[root];
        }
    }

    public class OptionKey : IOptionKey
    {
        private readonly Dictionary<string, object> _values = new Dictionary<string, object>();
        private readonly Dictionary<string, OptionKey> _subKeys = new Dictionary<string, OptionKey>();

        public object this[string stValueName]
        {
            get { return _values.TryGetValue(stValueName, out object value) ? value : null; }
            set { _values[stValueName] = value; }
        }

        public bool HasValue(string stValueName, Type valueType)
        {
            return valueType.IsInstanceOfType(this[stValueName]);
        }

        public bool HasSubKey(string stSubKeyName)
        {
            return _subKeys.ContainsKey(stSubKeyName);
        }

        public IOptionKey CreateSubKey(string stSubKeyName)
        {
            if (!HasSubKey(stSubKeyName))
            {
                _subKeys[stSubKeyName] = new OptionKey();
            }
            return _subKeys[stSubKeyName];
        }

        public IOptionKey OpenSubKey(string stSubKeyName)
        {
            return _subKeys.TryGetValue(stSubKeyName, out OptionKey key) ? key : null;
        }
    }
}
