using System;
using System.Runtime.InteropServices;

namespace Keysight.ModularInstruments.Core.Utility
{
    /// <summary>
    /// An exception class representing errors indicated when a capture ID is not recognized.
    /// </summary>
    public class InvalidCaptureIdException : COMException
    {
        /// <summary>
        /// The default constructor.
        /// </summary>
        public InvalidCaptureIdException()
        {
            // Assigned in every overload after the base runs, so ErrorLogItem.ErrorCode reports
            // this value for any instance.
            HResult = -2147204908;
        }
        /// <summary>
        /// The constructor override accepting the standard exception message argument.
        /// </summary>
        public InvalidCaptureIdException(string msg) : base(msg) 
        {
            HResult = -2147204908;
        }
        /// <summary>
        /// The constructor override accepting a message argument and an inner exception.
        /// </summary>
        public InvalidCaptureIdException(string msg, Exception inner) : base(msg, inner)
        {
            HResult = -2147204908;
        }
    }
}
