using System;
using System.Runtime.InteropServices;

namespace Keysight.ModularInstruments.Core.Utility
{
    /// <summary>
    /// An exception class representing errors indicated when an parameter value is determined
    /// to be invalid.
    /// </summary>
    public class InvalidParameterException : COMException
    {
        /// <summary>
        /// The default constructor.
        /// </summary>
        public InvalidParameterException() : base(string.Empty, -2147205118) 
        { 
            // The base call already sets this code, and the message defaults to string.Empty; the
            // assignment repeats the code.
            HResult = -2147205118;
        }
        /// <summary>
        /// The constructor override accepting the standard exception message argument.
        /// </summary>
        public InvalidParameterException(string msg) : base(msg, -2147205118)
        {
            HResult = -2147205118;
        }

        /// <summary>
        /// The constructor override accepting a message argument and an inner exception.
        /// </summary>
        public InvalidParameterException(string msg, Exception inner) : base(msg, inner) 
        { 
            // COMException(string, Exception) takes no code, so this line is the only place it is
            // set here.
            HResult = -2147205118;
        }
    }
}
