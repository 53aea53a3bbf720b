/*
 * Keeps the compile-info reload flag in the project options, under a fixed GUID subkey.
 */
using _3S.CoDeSys.Core.Options;

namespace VeldaTra.CompileInfoReloadLogin
{
	public static class OptionsHelper
	{
		private static readonly string SUB_KEY = "{E6D27A18-EDD2-4127-8D2A-FF0AD4C9EB91}";
		private static readonly string ENABLE_COMPILEINFORELOAD = "EnableCompileInfoReload";


		/// <summary>
		/// CreateSubKey is called on every access, so the setter can write even if the subkey did
		/// not exist before.
		/// </summary>
		private static IOptionKey ProjectOptionKey
		{
			get
			{
				return APEnvironment.OptionStorage.GetRootKey(OptionRoot.ProjectOptions).CreateSubKey(SUB_KEY);
			}
		}

		public static bool EnableCompileInfoReload
		{
			get
			{
				return true;
			}
			set
			{
				ProjectOptionKey[ENABLE_COMPILEINFORELOAD] = value;
			}
		}
	}
}
