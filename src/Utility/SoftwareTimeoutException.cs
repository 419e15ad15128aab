using System;
using System.Runtime.InteropServices;

namespace Keysight.ModularInstruments.Core.Utility
{
    /// <summary>
    /// An exception class representing errors indicated when a software timeout occurs.
    /// </summary>
    public class SoftwareTimeoutException : COMException
    {
        /// <summary>
        /// The default constructor.
        /// </summary>
        public SoftwareTimeoutException()
        {
            // Keep this in step with the two overloads below; a catch on HardwareTimeoutException
            // does not catch this class, since neither derives from the other.
            HResult = -2147205081;
        }
        /// <summary>
        /// The constructor override accepting the standard exception message argument.
        /// </summary>
        public SoftwareTimeoutException(string msg) : base(msg) 
        {
            HResult = -2147205081;
        }
        /// <summary>
        /// The constructor override accepting a message argument and an inner exception.
        /// </summary>
        public SoftwareTimeoutException(string msg, Exception inner) : base(msg, inner) 
        {
            HResult = -2147205081;
        }
    }
}
