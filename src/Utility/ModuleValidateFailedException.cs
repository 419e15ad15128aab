using System;
using System.Runtime.InteropServices;

namespace Keysight.ModularInstruments.Core.Utility
{
    /// <summary>
    /// An exception class representing errors indicated when a module validation operation fails.
    /// </summary>
    public class ModuleValidateFailedException : COMException
    {
        /// <summary>
        /// The default constructor.
        /// </summary>
        public ModuleValidateFailedException()
        {
            // Distinct from ValidateFailedException's code, and the two classes are unrelated, so
            // handlers for one do not see the other.
            HResult = -2147205116;
        }
        /// <summary>
        /// The constructor override accepting the standard exception message argument.
        /// </summary>
        public ModuleValidateFailedException(string msg) : base(msg) 
        {
            HResult = -2147205116;
        }
        /// <summary>
        /// The constructor override accepting a message argument and an inner exception.
        /// </summary>
        public ModuleValidateFailedException(string msg, Exception inner) : base(msg, inner) 
        {
            HResult = -2147205116;
        }
    }
}
