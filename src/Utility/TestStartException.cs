using System;
using System.Runtime.InteropServices;

namespace Keysight.ModularInstruments.Core.Utility
{
    /// <summary>
    /// An exception class representing errors indicated test start operation failed.
    /// </summary>
    public class TestStartException : COMException
    {
        /// <summary>
        /// The default constructor.
        /// </summary>
        public TestStartException()
        {
            // One below TestWaitException's code; both derive directly from COMException, so only
            // type or code separates them.
            HResult = -2147204896;
        }
        /// <summary>
        /// The constructor override accepting the standard exception message argument.
        /// </summary>
        public TestStartException(string msg) : base(msg) 
        {
            HResult = -2147204896;
        }
        /// <summary>
        /// The constructor override accepting a message argument and an inner exception.
        /// </summary>
        public TestStartException(string msg, Exception inner) : base(msg, inner)
        {
            HResult = -2147204896;
        }
    }
}
