// Stand-in for the Trigger library's trigger direction enum (outside assembly, not available here).
namespace Keysight.ModularInstruments.Trigger
{
    /// <summary>
    /// Direction in which a trigger line is used.
    /// </summary>
    public enum TriggerDirection
    {
        /// <summary>The line receives a trigger.</summary>
        Input,
        /// <summary>The line drives a trigger.</summary>
        Output
    }
}
