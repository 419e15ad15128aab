using System;
using System.Runtime.InteropServices;

namespace Keysight.ModularInstruments.Core.Utility
{
    /// <summary>
    /// An exception class representing device warnings.
    /// </summary>
    public class WarningException : COMException
    {
        /// <summary>
        /// The default constructor.
        /// </summary>
        public WarningException()
        {
            // Positive, unlike the error classes here, so a COM-style check for a negative code
            // does not count it as a failure.
            HResult = 278528;
        }

        /// <summary>
        /// The constructor override accepting the standard exception message argument.
        /// </summary>
        public WarningException(string msg) : base(msg) 
        {
            HResult = 278528;
        }

        /// <summary>
        /// The constructor override accepting a message argument and an inner exception.
        /// </summary>
        public WarningException(string msg, Exception inner) : base(msg, inner) 
        {
            HResult = 278528;
        }
    }
}
