// Stand-in for the Trigger library's logical trigger id enum (outside assembly, not available here).
namespace Keysight.ModularInstruments.Trigger
{
    /// <summary>
    /// Identifies a hardware trigger line. Its description gives the trigger's name.
    /// </summary>
    public enum LogicalTrigger
    {
        /// <summary>No trigger line.</summary>
        None
    }
}
