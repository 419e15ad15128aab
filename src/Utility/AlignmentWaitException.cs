using System;
using System.Runtime.InteropServices;

namespace Keysight.ModularInstruments.Core.Utility
{
    /// <summary>
    /// An exception class representing errors indicated alignment wait operation failed.
    /// </summary>
    public class AlignmentWaitException : COMException
    {
        /// <summary>
        /// The default constructor.
        /// </summary>
        public AlignmentWaitException()
        {
            // Set after the base constructor so the default HResult it assigns is replaced in
            // every overload.
            HResult = -2147204918;
        }
        /// <summary>
        /// The constructor override accepting the standard exception message argument.
        /// </summary>
        public AlignmentWaitException(string msg) : base(msg) 
        {
            HResult = -2147204918;
        }
        /// <summary>
        /// The constructor override accepting a message argument and an inner exception.
        /// </summary>
        public AlignmentWaitException(string msg, Exception inner) : base(msg, inner)
        {
            HResult = -2147204918;
        }
    }
}
