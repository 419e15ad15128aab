using System;
using System.Runtime.InteropServices;

namespace Keysight.ModularInstruments.Core.Utility
{
    /// <summary>
    /// An exception class representing a problem with API resource locking.
    /// </summary>
    public class ResourceLockingException : COMException
    {
        /// <summary>
        /// The default constructor.
        /// </summary>
        public ResourceLockingException()
        {
            // Shares its code with eight other classes here; as with them, the assignment must
            // follow the base constructor to replace its default.
            HResult = -2147205112;
        }
        /// <summary>
        /// The constructor override accepting the standard exception message argument.
        /// </summary>
        public ResourceLockingException(string msg) : base(msg) 
        {
            HResult = -2147205112;
        }
        /// <summary>
        /// The constructor override accepting a message argument and an inner exception.
        /// </summary>
        public ResourceLockingException(string msg, Exception inner) : base(msg, inner)
        {
            HResult = -2147205112;
        }
    }
}
