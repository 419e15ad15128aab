/*
 * Event data pairing an exception with a source string, both fixed once the constructor sets them.
 */
using System;

namespace Keysight.ModularInstruments.Core.Utility
{
    public class ErrorLogExceptionArg : EventArgs
    {
        public ErrorLogExceptionArg(Exception ex, string source)
        {
            Exception = ex;
            Source = source;
        }

        public string Source { get; private set; }
        public Exception Exception { get; private set; }

    }
}
