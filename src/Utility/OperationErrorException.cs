using System;
using System.Runtime.InteropServices;

namespace Keysight.ModularInstruments.Core.Utility
{
    /// <summary>
    /// An exception class representing errors indicated when a module-level operation fails.
    /// </summary>
    public class OperationErrorException : COMException
    {
        /// <summary>
        /// The default constructor.
        /// </summary>
        public OperationErrorException()
        {
            // The code must match in all three overloads; a caller checking HResult rather than
            // type relies on it.
            HResult = -2147205079;
        }
        /// <summary>
        /// The constructor override accepting the standard exception message argument.
        /// </summary>
        public OperationErrorException(string msg) : base(msg) 
        {
            HResult = -2147205079;
        }
        /// <summary>
        /// The constructor override accepting a message argument and an inner exception.
        /// </summary>
        public OperationErrorException(string msg, Exception inner) : base(msg, inner) 
        {
            HResult = -2147205079;
        }
    }
}
