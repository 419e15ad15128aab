using System;
using System.Runtime.InteropServices;

namespace Keysight.ModularInstruments.Core.Utility
{
    /// <summary>
    /// An exception class representing errors indicated when the module is not running a firmware version known to be compatible with the installed software driver version.
    /// </summary>
    public class SoftwareVersionIncompatibilityException : COMException
    {
        /// <summary>
        /// The default constructor.
        /// </summary>
        public SoftwareVersionIncompatibilityException()
        {
            // Unlike InvalidParameterException, no overload passes the code to the base
            // constructor, so each body assignment is the only place it is set.
            HResult = -2147205110;
        }

        /// <summary>
        /// The constructor override accepting the standard exception message argument.
        /// </summary>
        public SoftwareVersionIncompatibilityException(string msg) : base(msg) 
        {
            HResult = -2147205110;
        }

        /// <summary>
        /// The constructor override accepting a message argument and an inner exception.
        /// </summary>
        public SoftwareVersionIncompatibilityException(string msg, Exception inner) : base(msg, inner) 
        {
            HResult = -2147205110;
        }
    }
}
