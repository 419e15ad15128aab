// Stand-in for the Trigger library's input termination enum (outside assembly, not available here).
namespace Keysight.ModularInstruments.Trigger
{
    /// <summary>
    /// Input termination of a trigger line. No member is named by this library; it only stores
    /// and forwards the value.
    /// </summary>
    public enum TriggerTermination
    {
    }
}
