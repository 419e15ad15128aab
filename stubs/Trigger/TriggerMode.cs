// Stand-in for the Trigger library's trigger mode enum (outside assembly, not available here).
namespace Keysight.ModularInstruments.Trigger
{
    /// <summary>
    /// How a trigger line signals: by holding a level or by a pulse.
    /// </summary>
    public enum TriggerMode
    {
        /// <summary>The trigger is a level held for the duration.</summary>
        Level,
        /// <summary>The trigger is a pulse of the given duration.</summary>
        Pulsed
    }
}
