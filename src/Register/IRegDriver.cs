using Keysight.ModularInstruments.Common.IO;

namespace Keysight.ModularInstruments.Core.Register
{
    /// <summary>
    /// Register driver: moves register values and blocks of 32-bit words between the register
    /// layer and the module's sessions, one session per address space.
    /// </summary>
    public interface IRegDriver
    {
        /// <summary>Sessions, one per address space starting at Bar0.</summary>
        ISession[] Sessions { get; set; }

        /// <summary>Session of the active address space.</summary>
        ISession ActiveSession { get; }

        /// <summary>Active address space; the offsets without a space argument refer to it.</summary>
        AddressSpace AddressSpace { get; set; }

        /// <summary>Bus base address of the active address space.</summary>
        int InternalBAR { get; }

        /// <summary>True while the driver records its transactions instead of executing them.</summary>
        bool IsRecordingSession { get; }

        /// <summary>Releases the driver.</summary>
        void Close();

        /// <summary>Writes a 32-bit value at an offset of the active space.</summary>
        void RegWrite(int barOffset, int value);

        /// <summary>Writes a 64-bit value at an offset of the active space.</summary>
        void RegWrite(int barOffset, long value);

        /// <summary>Writes a 32-bit value at an offset of the given space.</summary>
        void RegWrite(AddressSpace space, int barOffset, int value);

        /// <summary>Reads a 32-bit value at an offset of the active space.</summary>
        int RegRead(int barOffset);

        /// <summary>Reads a 32-bit value at an offset of the given space.</summary>
        int RegRead(AddressSpace space, int barOffset);

        /// <summary>Reads a 64-bit value at an offset of the active space.</summary>
        long RegRead64(int barOffset);

        /// <summary>Writes a block of 32-bit words at an offset of the given space.</summary>
        void ArrayWrite(AddressSpace bar, int barOffset, int[] data32, int length);

        /// <summary>Writes numBytes bytes from data8[startIndex] at an offset of the given space.</summary>
        void ArrayWrite(AddressSpace bar, int barOffset, byte[] data8, int startIndex, int numBytes);

        /// <summary>Reads a block of 32-bit words at an offset of the given space.</summary>
        int[] ArrayRead32(AddressSpace bar, int barOffset, int num32BitWords);

        /// <summary>Reads numBytes bytes at an offset of the given space into data8[startIndex].</summary>
        void ArrayRead(AddressSpace bar, int barOffset, ref byte[] data8, int startIndex, int numBytes);

        /// <summary>Reads length bytes from a FIFO at an offset of the given space into data[offset].</summary>
        void ReadFifo(AddressSpace bar, int barOffset, int length, byte[] data, int offset);

        /// <summary>Writes a block of 32-bit words to the FIFO of the given space.</summary>
        void FifoWrite(AddressSpace PxiBar, int[] data32, int length);

        /// <summary>Sets the I/O timeout of the session of the given space.</summary>
        void VisaTimeOut(AddressSpace bar, int msTimeout);

        /// <summary>Sets the default I/O timeout on the session of the given space.</summary>
        void VisaTimeOutDefault(AddressSpace bar);

        /// <summary>Reads the registers regArray[firstIndex..endIndex] from hardware.</summary>
        void RegRefresh(IRegister[] regArray, int firstIndex, int endIndex);
    }
}
