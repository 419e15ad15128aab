using System;
using System.Runtime.InteropServices;

namespace Keysight.ModularInstruments.Core.Utility
{
    /// <summary>
    /// Uses the same shared code as the Xilinx and flash stream classes; callers must check the
    /// type to recognise it.
    /// </summary>
    public class EventHandlerException : COMException
    {
        /// <summary>
        /// The default constructor.
        /// </summary>
        public EventHandlerException()
        {
            HResult = -2147205112;
        }
        /// <summary>
        /// The constructor override accepting the standard exception message argument.
        /// </summary>
        public EventHandlerException(string msg) : base(msg) 
        {
            HResult = -2147205112;
        }
        /// <summary>
        /// The constructor override accepting a message argument and an inner exception.
        /// </summary>
        public EventHandlerException(string msg, Exception inner) : base(msg, inner)
        {
            HResult = -2147205112;
        }
    }
}
