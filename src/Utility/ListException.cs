using System;
using System.Runtime.InteropServices;

namespace Keysight.ModularInstruments.Core.Utility
{
    /// <summary>
    /// An exception class representing errors indicated a list operation failed. This could be list
    /// validation and list loading failures.
    /// </summary>
    public class ListException : COMException
    {
        /// <summary>
        /// The default constructor.
        /// </summary>
        public ListException()
        {
            // ListExecutionException has the next code up but does not derive from this class, so
            // catching ListException misses execution errors.
            HResult = -2147204907;
        }
        /// <summary>
        /// The constructor override accepting the standard exception message argument.
        /// </summary>
        public ListException(string msg) : base(msg) 
        {
            HResult = -2147204907;
        }
        /// <summary>
        /// The constructor override accepting a message argument and an inner exception.
        /// </summary>
        public ListException(string msg, Exception inner) : base(msg, inner)
        {
            HResult = -2147204907;
        }
    }
}
