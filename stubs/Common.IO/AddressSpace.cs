// Stand-in for the Common.IO address space enumeration (outside assembly, not available here).
namespace Keysight.ModularInstruments.Common.IO
{
    /// <summary>
    /// Address spaces of a PXI session. The PXI values follow the VISA space codes: configuration
    /// space is 10 and BAR0 to BAR5 are 11 to 16, so the BAR spaces are consecutive. Register
    /// drivers index their session arrays (one session per BAR, four of them) by the offset
    /// from BAR0, so every space that selects a session lies in BAR0..BAR3 or is only passed
    /// through to a session. The extended memory spaces are separate flag bits outside the PXI
    /// codes, so they can be combined.
    /// </summary>
    public enum AddressSpace
    {
        /// <summary>Socket sessions: blocking transfers.</summary>
        Blocking = 0,

        /// <summary>PCI configuration space.</summary>
        PxiConfig = 10,

        /// <summary>BAR0.</summary>
        Bar0 = 11,

        /// <summary>BAR0, the register space of a PXI module.</summary>
        PxiBar0 = 11,

        /// <summary>BAR0, the first of the memory mapped BARs.</summary>
        BAR02 = 11,

        /// <summary>BAR1, module memory blocks and buffers.</summary>
        UMB = 12,

        /// <summary>BAR2, module DRAM.</summary>
        Dram = 13,

        /// <summary>BAR4.</summary>
        BAR4 = 15,

        /// <summary>BAR5.</summary>
        Bar5 = 16,

        /// <summary>Extended memory, 4 MB window.</summary>
        ExtendedMemory4M = 0x100,

        /// <summary>Extended memory, 64 MB window.</summary>
        ExtendedMemory64M = 0x200,
    }
}
