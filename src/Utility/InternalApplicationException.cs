using System;
using System.Runtime.InteropServices;

namespace Keysight.ModularInstruments.Core.Utility
{
    /// <summary>
    /// An exception class representing an internal application error.
    /// </summary>
    public class InternalApplicationException : COMException
    {
        /// <summary>
        /// The default constructor.
        /// </summary>
        public InternalApplicationException()
        {
            // Uses the same shared code; every overload must assign it, or that overload falls
            // back to the base default.
            HResult = -2147205112;
        }
        /// <summary>
        /// The constructor override accepting the standard exception message argument.
        /// </summary>
        public InternalApplicationException(string msg) : base(msg) 
        {
            HResult = -2147205112;
        }
        /// <summary>
        /// The constructor override accepting a message argument and an inner exception.
        /// </summary>
        public InternalApplicationException(string msg, Exception inner) : base(msg, inner)
        {
            HResult = -2147205112;
        }
    }
}
