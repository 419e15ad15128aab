using System;
using System.Runtime.InteropServices;

namespace Keysight.ModularInstruments.Core.Utility
{
    /// <summary>
    /// An exception class representing errors raised while executing a list.
    /// </summary>
    public class ListExecutionException : COMException
    {
        /// <summary>
        /// The default constructor.
        /// </summary>
        public ListExecutionException()
        {
            // Separate from ListException despite the adjacent code; a handler for ListException
            // does not see this class.
            HResult = -2147204906;
        }
        /// <summary>
        /// The constructor override accepting the standard exception message argument.
        /// </summary>
        public ListExecutionException(string msg) : base(msg) 
        {
            HResult = -2147204906;
        }
        /// <summary>
        /// The constructor override accepting a message argument and an inner exception.
        /// </summary>
        public ListExecutionException(string msg, Exception inner) : base(msg, inner)
        {
            HResult = -2147204906;
        }
    }
}
