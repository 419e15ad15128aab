using System;

namespace Keysight.ModularInstruments.Core
{
    /// <summary>
    /// A fixture loss table operation failed; the base of the more specific fixture loss
    /// exceptions.
    /// </summary>
    public class FixtureLossTableException : Exception
    {
        /// <summary>
        /// The constructor accepting the standard exception message argument.
        /// </summary>
        public FixtureLossTableException(string msg) : base(msg)
        {
        }

        /// <summary>
        /// The constructor accepting a message argument and an inner exception.
        /// </summary>
        public FixtureLossTableException(string msg, Exception inner) : base(msg, inner)
        {
        }
    }
}
