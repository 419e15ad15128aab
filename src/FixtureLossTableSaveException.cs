using System;

namespace Keysight.ModularInstruments.Core
{
    /// <summary>
    /// A fixture loss table could not be saved: it is empty, or the file could not be written.
    /// </summary>
    public class FixtureLossTableSaveException : FixtureLossTableException
    {
        /// <summary>
        /// The constructor accepting the standard exception message argument.
        /// </summary>
        public FixtureLossTableSaveException(string msg) : base(msg)
        {
        }

        /// <summary>
        /// The constructor accepting a message argument and an inner exception.
        /// </summary>
        public FixtureLossTableSaveException(string msg, Exception inner) : base(msg, inner)
        {
        }
    }
}
