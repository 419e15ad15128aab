using System;
using System.Runtime.InteropServices;

namespace Keysight.ModularInstruments.Core.Utility
{
    /// <summary>
    /// An exception class representing errors indicated when a bit file programming operation fails.
    /// </summary>
    public class BitFileProgrammingException : COMException
    {
        /// <summary>
        /// The default constructor.
        /// </summary>
        public  BitFileProgrammingException() 
        {
            // OverridableBitFileProgrammingException uses this same code, so only the type tells
            // the two apart.
            HResult = 	-2147205105;
        }

        /// <summary>
        /// The constructor override accepting the standard exception message argument.
        /// </summary>
        public BitFileProgrammingException(string msg) : base(msg) 
        {
            HResult = 	-2147205105;
        }

        /// <summary>
        /// The constructor override accepting a message argument and an inner exception.
        /// </summary>
        public BitFileProgrammingException(string msg, Exception inner) : base(msg, inner) 
        {
            HResult = 	-2147205105;
        }
    }
}
