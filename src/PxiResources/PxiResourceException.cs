using System;

namespace Keysight.ModularInstruments.Core.PxiResources
{
    /// <summary>
    /// Thrown by the PXI resource broker when a resource request or a bus segment definition is
    /// refused.
    /// </summary>
    public class PxiResourceException : Exception
    {
        /// <summary>
        /// Creates the exception with its message.
        /// </summary>
        public PxiResourceException(string message) : base(message)
        {
        }
    }
}
