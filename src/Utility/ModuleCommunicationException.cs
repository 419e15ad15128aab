using System;
using System.Runtime.InteropServices;

namespace Keysight.ModularInstruments.Core.Utility
{
    /// <summary>
    /// Carries the code shared by many classes here, so a logged ErrorCode alone cannot identify
    /// it.
    /// </summary>
    public class ModuleCommunicationException : COMException
    {
        /// <summary>
        /// The default constructor.
        /// </summary>
        public ModuleCommunicationException()
        {
            HResult = -2147205112;
        }
        /// <summary>
        /// The constructor override accepting the standard exception message argument.
        /// </summary>
        public ModuleCommunicationException(string msg) : base(msg) 
        {
            HResult = -2147205112;
        }
        /// <summary>
        /// The constructor override accepting a message argument and an inner exception.
        /// </summary>
        public ModuleCommunicationException(string msg, Exception inner) : base(msg, inner)
        {
            HResult = -2147205112;
        }
    }
}
