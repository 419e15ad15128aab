namespace Keysight.ModularInstruments.Core.Settings
{
    /// <summary>
    /// The context in which saved settings are checked against the current ones.
    /// </summary>
    public enum Context
    {
        /// <summary>
        /// No known context; CheckState checks nothing.
        /// </summary>
        Unknown,

        /// <summary>
        /// The settings are being checked for use within a list (scenario).
        /// </summary>
        List
    }
}
