using System;
using System.Runtime.InteropServices;

namespace Keysight.ModularInstruments.Core.Utility
{
    /// <summary>
    /// An exception class representing errors indicated when a validation operation fails.
    /// </summary>
    public class ValidateFailedException : COMException
    {
        /// <summary>
        /// The default constructor.
        /// </summary>
        public ValidateFailedException()
        {
            // Callers matching HResult must use this value, not ModuleValidateFailedException's;
            // the two classes share only COMException as a base.
            HResult = -2147205113;
        }
        /// <summary>
        /// The constructor override accepting the standard exception message argument.
        /// </summary>
        public ValidateFailedException(string msg) : base(msg) 
        {
            HResult = -2147205113;
        }
        /// <summary>
        /// The constructor override accepting a message argument and an inner exception.
        /// </summary>
        public ValidateFailedException(string msg, Exception inner) : base(msg, inner) 
        {
            HResult = -2147205113;
        }
    }
}
