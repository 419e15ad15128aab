using System;
using System.Runtime.InteropServices;

namespace Keysight.ModularInstruments.Core.Utility
{
    /// <summary>
    /// An exception class representing errors indicated when a bit file programming operation fails
    /// in a way that the caller may choose to override.
    /// </summary>
    public class OverridableBitFileProgrammingException : COMException
    {
        /// <summary>
        /// The default constructor.
        /// </summary>
        public OverridableBitFileProgrammingException() 
        {
            // Same code as BitFileProgrammingException, but not derived from it, so a catch for
            // that class misses this one; test the type to tell them apart.
            HResult = -2147205105;
        }

        /// <summary>
        /// The constructor override accepting the standard exception message argument.
        /// </summary>
        public OverridableBitFileProgrammingException(string msg) : base(msg) 
        {
            HResult = -2147205105;
        }

        /// <summary>
        /// The constructor override accepting a message argument and an inner exception.
        /// </summary>
        public OverridableBitFileProgrammingException(string msg, Exception inner) : base(msg, inner) 
        {
            HResult = -2147205105;
        }
    }
}
