using System;
using System.Runtime.InteropServices;

namespace Keysight.ModularInstruments.Core.Utility
{
    /// <summary>
    /// An exception class representing error where the clock used is not the clock
    /// expected for the run-mode function being performed.
    /// </summary>
    public class MissingClockException : COMException
    {
        /// <summary>
        /// The no argument version of the constructor.
        /// </summary>
        public MissingClockException()
        {
            // Set after the base constructor, so this value wins; keep the three overloads
            // identical so the code never depends on which one was called.
            HResult = -2147205107;
        }

        /// <summary>
        /// The constructor accepting an argument for the message.
        /// </summary>
        public MissingClockException(string msg) : base(msg) 
        {
            HResult = -2147205107;
        }

        /// <summary>
        /// The constructor accepting a message argument and an inner exception.
        /// </summary>
        public MissingClockException(string msg, Exception inner) : base(msg, inner) 
        {
            HResult = -2147205107;
        }
    }
}
