using System;
using System.Runtime.InteropServices;

namespace Keysight.ModularInstruments.Core.Utility
{
    /// <summary>
    /// An exception class representing errors indicated when a hardware timeout occurs.
    /// </summary>
    public class HardwareTimeoutException : COMException
    {
        /// <summary>
        /// The default constructor.
        /// </summary>
        public HardwareTimeoutException()
        {
            // One below SoftwareTimeoutException's code; the two timeouts differ only by this
            // value and type, as both derive straight from COMException.
            HResult = -2147205082;
        }
        /// <summary>
        /// The constructor override accepting the standard exception message argument.
        /// </summary>
        public HardwareTimeoutException(string msg) : base(msg) 
        {
            HResult = -2147205082;
        }
        /// <summary>
        /// The constructor override accepting a message argument and an inner exception.
        /// </summary>
        public HardwareTimeoutException(string msg, Exception inner) : base(msg, inner) 
        {
            HResult = -2147205082;
        }
    }
}
