// Stand-in for the Source library's marker enum (outside assembly, not available here).
namespace Keysight.ModularInstruments.Source
{
    /// <summary>
    /// Selects one of the waveform markers; each value is the marker's number.
    /// </summary>
    public enum Marker
    {
        /// <summary>Marker 2.</summary>
        Marker2 = 2,
        /// <summary>Marker 3.</summary>
        Marker3 = 3,
        /// <summary>Marker 4.</summary>
        Marker4 = 4
    }
}
