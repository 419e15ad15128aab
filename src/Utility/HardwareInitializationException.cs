using System;
using System.Runtime.InteropServices;

namespace Keysight.ModularInstruments.Core.Utility
{
    /// <summary>
    /// An exception class representing errors that occurred during device initialization.
    /// </summary>
    public class HardwareInitializationException : COMException
    {
        /// <summary>
        /// The default constructor.
        /// </summary>
        public HardwareInitializationException()
        {
            // Each overload repeats this value so the exception carries one code whichever
            // constructor is used; ErrorLogItem.ErrorCode reads it back.
            HResult = -2147205119;
        }

        /// <summary>
        /// The constructor override accepting the standard exception message argument.
        /// </summary>
        public HardwareInitializationException(string msg) : base(msg) 
        {
            HResult = -2147205119;
        }

        /// <summary>
        /// The constructor override accepting a message argument and an inner exception.
        /// </summary>
        public HardwareInitializationException(string msg, Exception inner) : base(msg, inner) 
        {
            HResult = -2147205119;
        }
    }
}
