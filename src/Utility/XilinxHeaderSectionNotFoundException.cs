using System;
using System.Runtime.InteropServices;

namespace Keysight.ModularInstruments.Core.Utility
{
    /// <summary>
    /// An exception class representing the failure to find the header section in a Xilinx bit file.
    /// </summary>
    public class XilinxHeaderSectionNotFoundException : COMException
    {
        /// <summary>
        /// The default constructor.
        /// </summary>
        public XilinxHeaderSectionNotFoundException()
        {
            // Nine classes here share this code, so handling must go by type; the code alone
            // cannot say which failure occurred.
            HResult = -2147205112;
        }
        /// <summary>
        /// The constructor override accepting the standard exception message argument.
        /// </summary>
        public XilinxHeaderSectionNotFoundException(string msg) : base(msg) 
        {
            HResult = -2147205112;
        }
        /// <summary>
        /// The constructor override accepting a message argument and an inner exception.
        /// </summary>
        public XilinxHeaderSectionNotFoundException(string msg, Exception inner) : base(msg, inner)
        {
            HResult = -2147205112;
        }
    }
}
