using System;

namespace Keysight.ModularInstruments.Core.Utility
{
    /// <summary>
    /// Error Event Arguements
    /// </summary>
    public interface IErrorEventArgs
    {
        /// <summary>
        /// The error code.
        /// </summary>
        ModularErrorEnums ErrorCode { get; }

        /// <summary>
        /// The exception. 
        /// </summary>
        Exception ErrorException { get; }

        /// <summary>
        /// Any additional details.
        /// </summary>
        Object ErrorDetails { get; }

        /// <summary>
        /// Whether of not the error has been handled.
        /// </summary>
        bool IsHandled { get; set; }
    }
}
