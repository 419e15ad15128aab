using System;
using System.Runtime.InteropServices;

namespace Keysight.ModularInstruments.Core.Utility
{
    /// <summary>
    /// Derives directly from COMException; its code is shared with eight other classes here, so
    /// only the type identifies it.
    /// </summary>
    public class FlashStreamException : COMException
    {
        /// <summary>
        /// The default constructor.
        /// </summary>
        public FlashStreamException()
        {
            HResult = -2147205112;
        }
        /// <summary>
        /// The constructor override accepting the standard exception message argument.
        /// </summary>
        public FlashStreamException(string msg) : base(msg) 
        {
            HResult = -2147205112;
        }
        /// <summary>
        /// The constructor override accepting a message argument and an inner exception.
        /// </summary>
        public FlashStreamException(string msg, Exception inner) : base(msg, inner)
        {
            HResult = -2147205112;
        }
    }
}
