using System;
using System.Runtime.InteropServices;

namespace Keysight.ModularInstruments.Core.Utility
{
    /// <summary>
    /// An exception class representing errors indicated failure on a verify operation.
    /// </summary>
    public class VerifyOperationFailedException : COMException
    {
        /// <summary>
        /// The default constructor.
        /// </summary>
        public VerifyOperationFailedException()
        {
            // Each constructor ends with this code, so ErrorLogItem.ErrorCode reports it for any
            // instance of this class.
            HResult = -2147205106;
        }

        /// <summary>
        /// The constructor override accepting the standard exception message argument.
        /// </summary>
        public VerifyOperationFailedException(string msg) : base(msg) 
        {
            HResult = -2147205106;
        }

        /// <summary>
        /// The constructor override accepting a message argument and an inner exception.
        /// </summary>
        public VerifyOperationFailedException(string msg, Exception inner) : base(msg, inner) 
        {
            HResult = -2147205106;
        }
    }
}
