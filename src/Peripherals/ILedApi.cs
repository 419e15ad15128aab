namespace Keysight.ModularInstruments.Core.Peripherals
{
    /// <summary>
    /// A colour LED, steady or blinking, whose settings take effect on Apply.
    /// </summary>
    public interface ILedApi
    {
        /// <summary>
        /// Gets or sets the LED name.
        /// </summary>
        string Name { get; set; }

        /// <summary>
        /// Gets or sets the colour by its name (e.g. "Red").
        /// </summary>
        string ColorName { get; set; }

        /// <summary>
        /// Gets or sets whether the LED is steady or blinking.
        /// </summary>
        LedIntensityMode IntensityMode { get; set; }

        /// <summary>
        /// Gets or sets the blink period in milliseconds.
        /// </summary>
        uint CycleTimeMilliseconds { get; set; }

        /// <summary>
        /// Writes the settings to the LED.
        /// </summary>
        void Apply();
    }
}
