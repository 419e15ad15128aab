using System;
using System.Runtime.InteropServices;

namespace Keysight.ModularInstruments.Core.Utility
{
    /// <summary>
    /// An exception class representing errors indicated when a wait for an event is aborted.
    /// </summary>
    public class WaitForEventAbortException : COMException
    {
        public WaitForEventAbortException()
        {
            // One below AbortException's code; this class does not derive from AbortException, so
            // a catch for that type misses it.
            HResult = -2147205115;
        }
        /// <summary>
        /// The constructor override accepting the standard exception message argument.
        /// </summary>
        public WaitForEventAbortException(string msg) : base(msg) 
        {
            HResult = -2147205115;
        }
        /// <summary>
        /// The constructor override accepting a message argument and an inner exception.
        /// </summary>
        public WaitForEventAbortException(string msg, Exception inner) : base(msg, inner) 
        {
            HResult = -2147205115;
        }
    }
}
