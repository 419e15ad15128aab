// Stand-in for the Trigger library's trigger source enum (outside assembly, not available here).
namespace Keysight.ModularInstruments.Trigger
{
    /// <summary>
    /// Source that drives an output trigger line.
    /// </summary>
    public enum TriggerSource
    {
        /// <summary>
        /// No source drives the output (shown to users as 'Off'). It is the zero value, so an
        /// output port source of 0 detaches the line.
        /// </summary>
        Logical = 0,
        /// <summary>The output is driven by a software trigger.</summary>
        SoftwareTrigger
    }
}
