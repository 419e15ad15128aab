namespace Keysight.ModularInstruments.Core
{
    /// <summary>
    /// The frequency/offset vectors or the name given for a fixture loss table are not valid.
    /// </summary>
    public class FixtureLossBadTableException : FixtureLossTableException
    {
        /// <summary>
        /// The constructor accepting the standard exception message argument.
        /// </summary>
        public FixtureLossBadTableException(string msg) : base(msg)
        {
        }
    }
}
