// Stand-in for the Trigger library's PXI backplane trigger line enum (outside assembly, not available here).
namespace Keysight.ModularInstruments.Trigger
{
    /// <summary>
    /// Selects a PXI backplane trigger line. No member is named by this library; it only compares
    /// and forwards the value.
    /// </summary>
    public enum PxiTrigger
    {
    }
}
