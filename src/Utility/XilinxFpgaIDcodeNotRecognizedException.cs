using System;
using System.Runtime.InteropServices;

namespace Keysight.ModularInstruments.Core.Utility
{
    /// <summary>
    /// An exception class representing the failure to find a recognized Xilinx IDcode in a module.
    /// </summary>
    public class XilinxFpgaIDcodeNotRecognizedException : COMException
    {
        /// <summary>
        /// The default constructor.
        /// </summary>
        public XilinxFpgaIDcodeNotRecognizedException()
        {
            // Same code as XilinxHeaderSectionNotFoundException and
            // BoardIDcodeNotRecognizedException; only the type separates them.
            HResult = -2147205112;
        }
        /// <summary>
        /// The constructor override accepting the standard exception message argument.
        /// </summary>
        public XilinxFpgaIDcodeNotRecognizedException(string msg) : base(msg) 
        {
            HResult = -2147205112;
        }
        /// <summary>
        /// The constructor override accepting a message argument and an inner exception.
        /// </summary>
        public XilinxFpgaIDcodeNotRecognizedException(string msg, Exception inner) : base(msg, inner)
        {
            HResult = -2147205112;
        }
    }
}
