namespace Keysight.ModularInstruments.Core.ModulationLib
{
    /// <summary>
    /// The kinds of internal modulation the library can generate. ModulationFactory maps each
    /// kind that has a generator to that generator.
    /// </summary>
    public enum InternalModulationTypes
    {
        /// <summary>Amplitude modulation (ModulationFactory builds AMGeneration).</summary>
        AM,

        /// <summary>Amplitude modulation by a sine; the kind AMGeneration gives its base.</summary>
        AmSine,

        /// <summary>Frequency modulation.</summary>
        FM,

        /// <summary>Phase modulation.</summary>
        PM,

        /// <summary>Pulse modulation.</summary>
        Pulse,

        /// <summary>Equally spaced tones centered on 0 Hz.</summary>
        MultiTone,

        /// <summary>Single sideband: one tone at +Rate or -Rate.</summary>
        SSB
    }
}
