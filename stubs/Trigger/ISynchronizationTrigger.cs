// Stand-in for the Trigger library's synchronization trigger interface (outside assembly, not available here).
namespace Keysight.ModularInstruments.Trigger
{
    /// <summary>
    /// Output synchronization trigger that also carries a trigger type and a marker. This library
    /// calls no member through it.
    /// </summary>
    public interface ISynchronizationTrigger
    {
    }
}
