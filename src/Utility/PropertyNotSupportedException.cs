using System;
using System.Runtime.InteropServices;

namespace Keysight.ModularInstruments.Core.Utility
{
    /// <summary>
    /// An exception class representing errors indicated when a property is not supported by the hardware model or firmware version.
    /// </summary>
    public class PropertyNotSupportedException : COMException
    {
        /// <summary>
        /// The default constructor.
        /// </summary>
        public PropertyNotSupportedException() : base(string.Empty, -2147205076) 
        { 
            // The default message is string.Empty rather than the base constructor's default text.
            HResult = -2147205076;
        }
        /// <summary>
        /// The constructor override accepting the standard exception message argument.
        /// </summary>
        public PropertyNotSupportedException(string msg) : base(msg, -2147205076)
        {
            HResult = -2147205076;
        }

        /// <summary>
        /// The constructor override accepting a message argument and an inner exception.
        /// </summary>
        public PropertyNotSupportedException(string msg, Exception inner) : base(msg, inner) 
        { 
            // The inner-exception overload cannot pass a code to the base, so only this assignment
            // sets it.
            HResult = -2147205076;
        }
    }
}
