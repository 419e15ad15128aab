namespace Keysight.ModularInstruments.Core.Peripherals
{
    /// <summary>
    /// How an LED shows its colour.
    /// </summary>
    public enum LedIntensityMode
    {
        /// <summary>
        /// Steady colour.
        /// </summary>
        Continuous,

        /// <summary>
        /// Blinks between the colour and dark, once per cycle time.
        /// </summary>
        Cyclical
    }
}
