using System;
using System.Runtime.InteropServices;

namespace Keysight.ModularInstruments.Core.Utility
{
    /// <summary>
    /// An exception class representing errors indicated thermal shutdown of the module.
    /// </summary>
    public class ThermalShutdownException : COMException
    {
        /// <summary>
        /// The default constructor.
        /// </summary>
        public ThermalShutdownException()
        {
            // One below ThermalWarningException's code; both are negative, so both count as
            // failure codes.
            HResult = -2147205073;
        }
        /// <summary>
        /// The constructor override accepting the standard exception message argument.
        /// </summary>
        public ThermalShutdownException(string msg) : base(msg) 
        {
            HResult = -2147205073;
        }
        /// <summary>
        /// The constructor override accepting a message argument and an inner exception.
        /// </summary>
        public ThermalShutdownException(string msg, Exception inner) : base(msg, inner)
        {
            HResult = -2147205073;
        }
    }
}
