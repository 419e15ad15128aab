using System;

namespace Keysight.ModularInstruments.Core.Utility
{
    public class CoreErrorEventArgs : IErrorEventArgs
    {
        /// <summary>
        /// Code, exception and details are fixed here; only IsHandled can change, and it starts
        /// false.
        /// </summary>
        public CoreErrorEventArgs(ModularErrorEnums errorCode, Exception errorException, object errorDetails)
        {
            ErrorCode = errorCode;
            ErrorException = errorException;
            ErrorDetails = errorDetails;
        }

        public ModularErrorEnums ErrorCode { get; private set; }
        public Exception ErrorException { get; private set; }
        public object ErrorDetails { get; private set; }
        /// <summary>
        /// Set this to true if you handle the error and you don't want it logged or bubbled up as an exception
        /// </summary>
        public bool IsHandled { get; set; }
    }
}
