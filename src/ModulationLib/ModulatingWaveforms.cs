namespace Keysight.ModularInstruments.Core.ModulationLib
{
    /// <summary>
    /// Shape of the modulating signal. Every shape except DualSine is one period of a tone at
    /// Rate; DualSine adds a second tone at Rate2.
    /// </summary>
    public enum ModulatingWaveforms
    {
        /// <summary>A sine at Rate.</summary>
        Sine,

        /// <summary>The same value as Sine, under the name the FM generator uses.</summary>
        Sinewave = Sine,

        /// <summary>Two tones, at Rate and Rate2, weighted (1 - Amplitude2) and Amplitude2.</summary>
        DualSine,

        /// <summary>A triangle from -1 at the period edges to +1 at its middle.</summary>
        Triangle,

        /// <summary>A square: +1 for the first half of the period, -1 for the second.</summary>
        Square,

        /// <summary>A ramp rising from -1 to +1 over the period.</summary>
        RampUp,

        /// <summary>A ramp falling from +1 to -1 over the period.</summary>
        RampDown
    }
}
