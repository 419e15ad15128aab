// Stand-in for the Common.IO PXI address space enumeration (outside assembly, not available here).
namespace Keysight.ModularInstruments.Common.IO
{
    /// <summary>
    /// PXI BAR address spaces by their VISA space codes (same values as AddressSpace).
    /// </summary>
    public enum PxiAddressSpace
    {
        /// <summary>BAR0.</summary>
        BAR0 = 11,

        /// <summary>BAR1.</summary>
        BAR1 = 12,
    }
}
