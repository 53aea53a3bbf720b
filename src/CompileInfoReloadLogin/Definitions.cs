using System;

namespace VeldaTra.CompileInfoReloadLogin
{
	public static class CommandGroup
	{
		public const UInt16 SETTINGS = 0x0006;
		/// <summary>
		/// The reply group is the request group with bit 0x80 set.
		/// </summary>
		public const UInt16 SETTINGSREPLY = 0x0086;
	}

	/// <summary>
	/// These values must match the controller's settings service command numbers.
	/// </summary>
	public static class SettingsCommand
	{
		public const UInt16 SRV_GET_STRING_VALUE = 0x0003;
	}
	
	public static class DataTag
	{
		public const UInt16 TAG_COMPONENT = 0x0010; // data component string
		public const UInt16 TAG_KEY = 0x0011; // data key string
	}
	
	public static class ComplexTag
	{
		/// <summary>
		/// Wraps the component and key tags of a string value request.
		/// </summary>
		public const UInt16 TAG_GET_STRING_VALUE = 0x0081;
		public const UInt16 TAG_GET_STRING_RESPONSE = 0x0001;
	}
	
	public static class ErrorCode
	{
		public const UInt16 ERR_OK = 0x0000; // success
	}

	/// <summary>
	/// Raised when the compile info cannot be sent to or read from the controller.
	/// </summary>
	public class CompileInfoUpDownloadException : Exception
	{
		public CompileInfoUpDownloadException(string stMessage)
			: base(stMessage)
		{
		}

		public CompileInfoUpDownloadException(string stMessage, Exception innerException)
			: base(stMessage, innerException)
		{
		}
	}
}
