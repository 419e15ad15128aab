using System;
using System.Runtime.InteropServices;

namespace Keysight.ModularInstruments.Core.Utility
{
    /// <summary>
    /// An exception class representing the failure to find a recognized Board IDcode in a module.
    /// </summary>
    public class BoardIDcodeNotRecognizedException : COMException
    {
        /// <summary>
        /// The default constructor.
        /// </summary>
        public BoardIDcodeNotRecognizedException()
        {
            // Shares its code with the Xilinx exceptions and several others here; match on the
            // type, not on HResult.
            HResult = -2147205112;
        }
        /// <summary>
        /// The constructor override accepting the standard exception message argument.
        /// </summary>
        public BoardIDcodeNotRecognizedException(string msg) : base(msg) 
        {
            HResult = -2147205112;
        }
        /// <summary>
        /// The constructor override accepting a message argument and an inner exception.
        /// </summary>
        public BoardIDcodeNotRecognizedException(string msg, Exception inner) : base(msg, inner)
        {
            HResult = -2147205112;
        }
    }
}
