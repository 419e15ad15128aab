namespace Keysight.ModularInstruments.Core.Utility
{
    /// <summary>
    /// Codes carried by <see cref="IErrorEventArgs"/> for errors reported through error events.
    /// </summary>
    public enum ModularErrorEnums
    {
        /// <summary>
        /// Reading the nonvolatile store failed.
        /// </summary>
        NonvolatileReadError,

        /// <summary>
        /// Writing the nonvolatile store failed.
        /// </summary>
        NonvolatileWriteError
    }
}
