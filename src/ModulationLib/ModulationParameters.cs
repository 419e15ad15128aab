namespace Keysight.ModularInstruments.Core.ModulationLib
{
    /// <summary>
    /// Keys of the optional parameters in ModulationGenerator.ModParams; a generator uses its
    /// own default for a key that is not present.
    /// </summary>
    public enum ModulationParameters
    {
        /// <summary>Relative amplitude (0 to 1) of the second tone of a dual sine.</summary>
        Amplitude2,

        /// <summary>Frequency in Hz of the second tone of a dual sine.</summary>
        Rate2,

        /// <summary>Relative amplitude (0 to 1) of the second tone of a PM dual sine.</summary>
        RampWidth,

        /// <summary>Number of tones of a multitone.</summary>
        NumberOfTones,

        /// <summary>Pulse on-time as a fraction of the pulse period.</summary>
        OnTime,

        /// <summary>Pulse width in seconds.</summary>
        PulseWidth
    }
}
