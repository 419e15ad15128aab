// Stand-in for the Common.IO VISA exception (outside assembly, not available here).
using System;

namespace Keysight.ModularInstruments.Common.IO
{
    /// <summary>
    /// An error reported by a VISA session, with its VISA status code.
    /// </summary>
    public class VisaException : Exception
    {
        /// <summary>
        /// Creates the exception for a VISA status code.
        /// </summary>
        public VisaException(int errorCode)
            : base(string.Format("VISA error 0x{0:X8}", errorCode))
        {
            ErrorCode = errorCode;
        }

        /// <summary>
        /// Creates the exception with a message.
        /// </summary>
        public VisaException(string message)
            : base(message)
        {
        }

        /// <summary>
        /// Creates the exception with a message and the exception that caused it.
        /// </summary>
        public VisaException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        /// <summary>The VISA status code, or 0 when none was given.</summary>
        public int ErrorCode { get; }
    }
}
