using System;
using System.Runtime.InteropServices;

namespace Keysight.ModularInstruments.Core.Utility
{
    /// <summary>
    /// An exception class representing errors indicated alignment start operation failed.
    /// </summary>
    public class AlignmentStartException : COMException
    {
        /// <summary>
        /// The default constructor.
        /// </summary>
        public AlignmentStartException()
        {
            // One below AlignmentWaitException's code; the two are separate classes, so a handler
            // for one does not catch the other.
            HResult = -2147204919;
        }
        /// <summary>
        /// The constructor override accepting the standard exception message argument.
        /// </summary>
        public AlignmentStartException(string msg) : base(msg) 
        {
            HResult = -2147204919;
        }
        /// <summary>
        /// The constructor override accepting a message argument and an inner exception.
        /// </summary>
        public AlignmentStartException(string msg, Exception inner) : base(msg, inner)
        {
            HResult = -2147204919;
        }
    }
}
