using System;
using System.Runtime.InteropServices;

namespace Keysight.ModularInstruments.Core.Utility
{
    /// <summary>
    /// An exception class representing device informational event indications.
    /// </summary>
    public class InformationException : COMException
    {
        /// <summary>
        /// The default constructor.
        /// </summary>
        public InformationException()
        {
            // One above WarningException's code and also positive, so it is not a failure code
            // either.
            HResult = 278529;
        }

        /// <summary>
        /// The constructor override accepting the standard exception message argument.
        /// </summary>
        public InformationException(string msg) : base(msg) 
        {
            HResult = 278529;
        }

        /// <summary>
        /// The constructor override accepting a message argument and an inner exception.
        /// </summary>
        public InformationException(string msg, Exception inner) : base(msg, inner) 
        {
            HResult = 278529;
        }
    }
}
