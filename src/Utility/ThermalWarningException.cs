using System;
using System.Runtime.InteropServices;

namespace Keysight.ModularInstruments.Core.Utility
{
    /// <summary>
    /// An exception class representing errors indicated thermal warnings.
    /// </summary>
    public class ThermalWarningException : COMException
    {
        /// <summary>
        /// The default constructor.
        /// </summary>
        public ThermalWarningException()
        {
            // Negative, unlike WarningException's code, so despite the name this reports as a
            // failure; it does not derive from WarningException.
            HResult = -2147205072;
        }
        /// <summary>
        /// The constructor override accepting the standard exception message argument.
        /// </summary>
        public ThermalWarningException(string msg) : base(msg) 
        {
            HResult = -2147205072;
        }
        /// <summary>
        /// The constructor override accepting a message argument and an inner exception.
        /// </summary>
        public ThermalWarningException(string msg, Exception inner) : base(msg, inner)
        {
            HResult = -2147205072;
        }
    }
}
