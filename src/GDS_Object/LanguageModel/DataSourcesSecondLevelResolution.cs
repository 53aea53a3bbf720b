/*
 * Answers placeholder lookups from a fixed table that holds one entry.
 */
namespace VeldaTra.GDS_Object.LanguageModel
{
    using _3S.CoDeSys.Core;
    using _3S.CoDeSys.Core.Components;
    using _3S.CoDeSys.Core.LanguageModel;
    using _3S.CoDeSys.Core.TargetSettings;
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// Second-level resolver that maps the CmpVeldaTra placeholder to a concrete library; other
    /// names return null so other resolvers can answer.
    /// </summary>
    [TypeGuid("{3C237A2A-8F3B-4409-81B1-16FC5B2FB370}")]
    public class DataSourcesSecondLevelResolution : ISecondLevelPlaceholderResolution2, ISecondLevelPlaceholderResolution
    {
        /// <summary>
        /// Maps a placeholder name to a tuple of library title, version, company and default
        /// namespace; the version "*" is copied as is into the returned display name.
        /// </summary>
        private readonly Dictionary<string, Tuple<string, string, string, string>> _dictResolutions = new Dictionary<string, Tuple<string, string, string, string>> { 
            { 
                "CmpVeldaTra", 
                Tuple.Create<string, string, string, string>("CmpVeldaTra", "*", "CODESYS GmbH", "CmpVeldaTra") 
            } 
        };

        public string ResolvePlaceholder(ITargetSettings targetSettings, Guid typeGuidFirstLevelResolver, string stPlaceholderName, string stDefaultLibrary, out string stDefaultNamespace)
        {
            string stResolutionInfo;
            // Delegates to the full overload and drops the resolution info.
            return this.ResolvePlaceholder(targetSettings, typeGuidFirstLevelResolver, stPlaceholderName, stDefaultLibrary,out stDefaultNamespace, out stResolutionInfo);
        }

        public string ResolvePlaceholder(ITargetSettings targetSettings, Guid typeGuidFirstLevelResolver, string stPlaceholderName, string stDefaultLibrary, out string stDefaultNamespace, out string stResolutionInfo)
        {
            stDefaultNamespace = null;
            stResolutionInfo = null;
            // A null name, like any name not in the table, leaves both outputs null.
            if (stPlaceholderName == null)
            {
                return null;
            }
            Tuple<string, string, string, string> tuple;
            // The lookup uses the dictionary's default comparer, so the name must match exactly,
            // including case; "cmpveldatra" returns null.
            if (this._dictResolutions.TryGetValue(stPlaceholderName, out tuple))
            {
                stDefaultNamespace = tuple.Item4;
                stResolutionInfo = string.Format("Resolved by CmpVeldaTra", this.GetType().Assembly.GetName().Version);
                // Produces a display name such as "CmpVeldaTra, * (CODESYS GmbH)".
                return tuple.Item1 + ", " + tuple.Item2 + " (" + tuple.Item3 + ")";
            }
            return null;
        }
    }
}
