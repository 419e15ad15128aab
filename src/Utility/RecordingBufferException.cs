using System;
using System.Runtime.InteropServices;

namespace Keysight.ModularInstruments.Core.Utility
{
    /// <summary>
    /// Another class using the shared code, derived only from COMException; catch it by type.
    /// </summary>
    public class RecordingBufferException : COMException
    {
        /// <summary>
        /// The default constructor.
        /// </summary>
        public RecordingBufferException()
        {
            HResult = -2147205112;
        }
        /// <summary>
        /// The constructor override accepting the standard exception message argument.
        /// </summary>
        public RecordingBufferException(string msg) : base(msg) 
        {
            HResult = -2147205112;
        }
        /// <summary>
        /// The constructor override accepting a message argument and an inner exception.
        /// </summary>
        public RecordingBufferException(string msg, Exception inner) : base(msg, inner)
        {
            HResult = -2147205112;
        }
    }
}
