using System;
using System.Runtime.InteropServices;

namespace Keysight.ModularInstruments.Core.Utility
{
    /// <summary>
    /// An exception class representing errors caused by a software driver's utilization of a hardware
    /// resource.
    /// </summary>
    public class HardwareResourceException : COMException
    {
        /// <summary>
        /// The default constructor.
        /// </summary>
        public HardwareResourceException()
        {
            // All three overloads set this code after the base constructor, so an instance carries
            // it no matter how it was built.
            HResult = -2147205078;
        }
        /// <summary>
        /// The constructor override accepting the standard exception message argument.
        /// </summary>
        public HardwareResourceException(string msg) : base(msg) 
        {
            HResult = -2147205078;
        }
        /// <summary>
        /// The constructor override accepting a message argument and an inner exception.
        /// </summary>
        public HardwareResourceException(string msg, Exception inner) : base(msg, inner)
        {
            HResult = -2147205078;
        }
    }
}
