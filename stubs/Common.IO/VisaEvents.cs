// Stand-in for the Common.IO VISA event enumeration (outside assembly, not available here).
namespace Keysight.ModularInstruments.Common.IO
{
    /// <summary>
    /// VISA event types.
    /// </summary>
    public enum VisaEvents
    {
        /// <summary>PXI interrupt (VI_EVENT_PXI_INTR).</summary>
        PxiInterrupt = 0x3FFF2022,
    }
}
