// Stand-in for the Trigger library's trigger polarity enum (outside assembly, not available here).
namespace Keysight.ModularInstruments.Trigger
{
    /// <summary>
    /// Polarity or active edge of a trigger line.
    /// </summary>
    public enum TriggerPolarity
    {
        /// <summary>Normal (non-inverted) polarity.</summary>
        Normal,
        /// <summary>Reversed (inverted) polarity.</summary>
        Reverse,
        /// <summary>Active on the rising edge.</summary>
        Rising
    }
}
