/*
 * Holds fixed names for the PLCnext library and for device families, next to strings looked up
 * from resources. The library fields combine into one name through
 * GetPLCnextLibraryNameWithNamespace, for example "Codesys" and "Gds" give "Codesys.Gds".
 * QueryGenerateCode and OperationAborted_MissingCertificate read their text through a
 * ResourceManager created on first use.
 */
namespace VeldaTra
{
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Globalization;
    using System.Resources;

    public static class Strings
    {
        /// <summary>
        /// These are static fields, not constants, so an assignment anywhere changes what every
        /// later reader, GetPLCnextLibraryNameWithNamespace included, sees.
        /// </summary>
        public static string PLCnextLibraryNamespace = "Codesys";
        public static string PLCnextLibraryName = "Gds";
        public static string PLCnextLibraryComponentName = "GdsComponent";
        public static List<string> IntelDevices = new List<string> { "AXCF3152", "CEPE" };
        public static List<string> ArmDevices = new List<string> { "AXCF2152" };
        public static string IntelDeviceType = "_X86_64_";
        public static string ArmDeviceType = "_ARM32_";
        public static string DownloadPRG_Suffix = "_DownloadPRG";

        public static string GetPLCnextLibraryNameWithNamespace()
        {
            return PLCnextLibraryNamespace + "." + PLCnextLibraryName;
        }

        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("_3S.CoDeSys.OnlineCommands.Strings", typeof(Strings).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        internal static string QueryGenerateCode {
            get {
                // resourceCulture is never assigned in this class, so it stays null and GetString
                // falls back to the current UI culture.
                return ResourceManager.GetString("QueryGenerateCode", resourceCulture);
            }
        }
        
        internal static string OperationAborted_MissingCertificate {
            get {
                return ResourceManager.GetString("OperationAborted_MissingCertificate", resourceCulture);
            }
        }
    }
}
