using Keysight.ModularInstruments.Core.Memory;

namespace Keysight.ModularInstruments.Core
{
    /// <summary>
    /// A block of module memory read and written in 8-, 16- or 32-bit units at byte addresses.
    /// </summary>
    public interface IMemoryBlock
    {
        /// <summary>
        /// Gets the name of the memory block.
        /// </summary>
        string Name { get; }

        /// <summary>
        /// Gets the size of the memory block in bytes.
        /// </summary>
        long Size { get; }

        /// <summary>
        /// Gets the status of the memory block.
        /// </summary>
        int Status { get; }

        /// <summary>
        /// Gets whether the memory keeps its contents without power.
        /// </summary>
        bool IsNonvolatile { get; }

        /// <summary>
        /// Gets the kind of access the memory allows.
        /// </summary>
        MemoryAccessType AccessType { get; }

        /// <summary>
        /// Gets the mask of the address bits an access may set; cleared low bits require aligned
        /// addresses.
        /// </summary>
        long AddressMask { get; }

        /// <summary>
        /// Gets or sets the write protection mode.
        /// </summary>
        int WriteProtectMode { get; set; }

        /// <summary>
        /// Prepares the hardware for a read at the given address.
        /// </summary>
        void ConfigureReadOperation(long Address);

        /// <summary>
        /// Prepares the hardware for a write at the given address.
        /// </summary>
        void ConfigureWriteOperation(long Address);

        /// <summary>
        /// Reads bytes starting at the given address into Data.
        /// </summary>
        void Read8(long Address, long NumberOfBytes, ref byte[] Data);

        /// <summary>
        /// Reads 16-bit values starting at the given address into Data.
        /// </summary>
        void Read16(long Address, long NumberOfShorts, ref short[] Data);

        /// <summary>
        /// Reads 32-bit words starting at the given address into Data.
        /// </summary>
        void Read32(long Address, long NumberOfWords, ref int[] Data);

        /// <summary>
        /// Writes bytes taken from Data at Offset to the given address.
        /// </summary>
        void Write8(long Address, long Offset, long NumberOfBytes, ref byte[] Data);

        /// <summary>
        /// Writes 16-bit values taken from Data at Offset to the given address.
        /// </summary>
        void Write16(long Address, long Offset, long NumberOfShorts, ref short[] Data);

        /// <summary>
        /// Writes 32-bit words taken from Data at Offset to the given address.
        /// </summary>
        void Write32(long Address, long Offset, long NumberOfWords, ref int[] Data);

        /// <summary>
        /// Writes test patterns to the given blocks and reads them back; returns true when all
        /// pass, with a report in results.
        /// </summary>
        bool Test(long startAddress, int blockSizeInBytes, long numberOfBlocks, int seed, out string results);
    }
}
