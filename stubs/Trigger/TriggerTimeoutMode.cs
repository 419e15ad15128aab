// Stand-in for the Trigger library's trigger timeout mode enum (outside assembly, not available here).
namespace Keysight.ModularInstruments.Trigger
{
    /// <summary>
    /// What a trigger wait does when its timeout elapses.
    /// </summary>
    public enum TriggerTimeoutMode
    {
        /// <summary>No timeout action.</summary>
        None
    }
}
