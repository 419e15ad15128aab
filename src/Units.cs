namespace Keysight.ModularInstruments.Core
{
    /// <summary>
    /// Physical units of a property's limits.
    /// </summary>
    public enum Units
    {
        /// <summary>
        /// Time in seconds.
        /// </summary>
        Seconds,

        /// <summary>
        /// Voltage in volts.
        /// </summary>
        Volts
    }
}
