using System;
using System.Runtime.InteropServices;

namespace Keysight.ModularInstruments.Core.Utility
{
    /// <summary>
    /// An exception class representing errors indicated by the error queue bit in the status
    /// register.
    /// </summary>
    public class CheckErrorQueueException : COMException
    {
        /// <summary>
        /// The default constructor.
        /// </summary>
        public CheckErrorQueueException()
        {
            // Set in each body because the base constructor first assigns its own default HResult;
            // every overload must end with this same code.
            HResult = -2147205120;
        }
        /// <summary>
        /// The constructor override accepting the standard exception message argument.
        /// </summary>
        public CheckErrorQueueException(string msg) : base(msg) 
        {
            HResult = -2147205120;
        }
        /// <summary>
        /// The constructor override accepting a message argument and an inner exception.
        /// </summary>
        public CheckErrorQueueException(string msg, Exception inner) : base(msg, inner) 
        {
            HResult = -2147205120;
        }
    }
}
