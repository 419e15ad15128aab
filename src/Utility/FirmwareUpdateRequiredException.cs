using System;
using System.Runtime.InteropServices;

namespace Keysight.ModularInstruments.Core.Utility
{
	/// <summary>
	/// An exception class representing errors indicated when the module is not running the required low-level firmware file for the installed software driver version.
	/// </summary>
	public class FirmwareUpdateRequiredException : COMException
	{
		/// <summary>
		/// The default constructor.
		/// </summary>
		public FirmwareUpdateRequiredException()
		{
			// Remove this from any overload and that overload reports the base default HResult
			// instead, which ErrorLogItem.ErrorCode would then show.
			HResult = -2147205100;
		}

		/// <summary>
		/// The constructor override accepting the standard exception message argument.
		/// </summary>
		public FirmwareUpdateRequiredException(string msg) : base(msg)
		{
			HResult = -2147205100;
		}

		/// <summary>
		/// The constructor override accepting a message argument and an inner exception.
		/// </summary>
		public FirmwareUpdateRequiredException(string msg, Exception inner) : base(msg, inner) 
		{
			HResult = -2147205100;
		}
	}
}
