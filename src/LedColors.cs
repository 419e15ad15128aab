namespace Keysight.ModularInstruments.Core
{
    /// <summary>
    /// Colours of a module's front panel LED.
    /// </summary>
    public enum LedColors
    {
        /// <summary>
        /// The LED is dark.
        /// </summary>
        Off,

        /// <summary>
        /// Green.
        /// </summary>
        Green,

        /// <summary>
        /// Amber.
        /// </summary>
        Amber,

        /// <summary>
        /// Red.
        /// </summary>
        Red
    }
}
