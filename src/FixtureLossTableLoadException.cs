using System;

namespace Keysight.ModularInstruments.Core
{
    /// <summary>
    /// A fixture loss table file could not be read; the inner exception tells why.
    /// </summary>
    public class FixtureLossTableLoadException : FixtureLossTableException
    {
        /// <summary>
        /// The constructor accepting a message argument and an inner exception.
        /// </summary>
        public FixtureLossTableLoadException(string msg, Exception inner) : base(msg, inner)
        {
        }
    }
}
