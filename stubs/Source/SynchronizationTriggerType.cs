// Stand-in for the Source library's synchronization trigger type enum (outside assembly, not available here).
namespace Keysight.ModularInstruments.Source
{
    /// <summary>
    /// Kind of a synchronization trigger. No member is named by this library; it only stores and
    /// recalls the value.
    /// </summary>
    public enum SynchronizationTriggerType
    {
    }
}
