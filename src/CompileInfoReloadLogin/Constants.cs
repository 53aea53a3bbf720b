/*
 * Shared file-name suffixes for the compile-info and boot-info files kept beside the project and
 * on the device, plus one fixed object GUID.
 */
namespace VeldaTra.CompileInfoReloadLogin
{
	using System;

	public static class Constants
	{
		public static readonly string SUFFIX_COMPILEINFO = ".compileinfo";
		public static readonly string SUFFIX_COMPILEINFOGUIDS = ".compileinfo_guids";
		public static readonly string SUFFIX_BOOTINFO = ".bootinfo";
		public static readonly string SUFFIX_BOOTINFOGUIDS = ".bootinfo_guids";
		public static readonly Guid GUID_WORKSPACEOBJECT = new Guid("{3002C00B-AFD1-4B74-9524-F07B316DF614}");
	}
}
