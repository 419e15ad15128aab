using System;
using System.Runtime.InteropServices;

namespace Keysight.ModularInstruments.Core.Utility
{
    /// <summary>
    /// An exception class representing errors indicated test wait operation failed.
    /// </summary>
    public class TestWaitException : COMException
    {
        /// <summary>
        /// The default constructor.
        /// </summary>
        public TestWaitException()
        {
            // Keep the three overloads identical, or an instance's ErrorCode would depend on which
            // constructor built it.
            HResult = -2147204895;
        }
        /// <summary>
        /// The constructor override accepting the standard exception message argument.
        /// </summary>
        public TestWaitException(string msg) : base(msg) 
        {
            HResult = -2147204895;
        }
        /// <summary>
        /// The constructor override accepting a message argument and an inner exception.
        /// </summary>
        public TestWaitException(string msg, Exception inner) : base(msg, inner)
        {
            HResult = -2147204895;
        }
    }
}
