using System;
using System.Runtime.InteropServices;

namespace Keysight.ModularInstruments.Core.Utility
{
    /// <summary>
    /// An exception class representing errors indicated when an abort operation fails.
    /// </summary>
    public class AbortException : COMException
    {
        /// <summary>
        /// The default constructor.
        /// </summary>
        public AbortException()
        {
            // Assigned after the base constructor runs, so it replaces whatever default that set;
            // code-based handling must use this value.
            HResult=	-2147205114;
        }
        /// <summary>
        /// The constructor override accepting the standard exception message argument.
        /// </summary>
        public AbortException(string msg) : base(msg) 
        {
            HResult=	-2147205114;
        }
        /// <summary>
        /// The constructor override accepting a message argument and an inner exception.
        /// </summary>
        public AbortException(string msg, Exception inner) : base(msg, inner) 
        {
            HResult=	-2147205114;
        }
    }
}
