using System;
using System.Runtime.InteropServices;

namespace Keysight.ModularInstruments.Core.Utility
{
    /// <summary>
    /// An exception class representing errors indicated when a device-level self test
    /// operation fails.
    /// </summary>
    public class SelfTestFailedException : COMException
    {
        /// <summary>
        /// The default constructor.
        /// </summary>
        public SelfTestFailedException()
        {
            // Assigned in the body so it overrides the base default; all three overloads carry it,
            // so code-based checks work whichever was used.
            HResult = -2147205102;
        }

        /// <summary>
        /// The constructor override accepting the standard exception message argument.
        /// </summary>
        public SelfTestFailedException(string msg) : base(msg) 
        {
            HResult = -2147205102;
        }

        /// <summary>
        /// The constructor override accepting a message argument and an inner exception.
        /// </summary>
        public SelfTestFailedException(string msg, Exception inner) : base(msg, inner) 
        {
            HResult = -2147205102;
        }
    }
}
