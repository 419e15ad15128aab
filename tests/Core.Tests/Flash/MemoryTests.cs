/*
 * Tests three memory paths over MockSession: direct 8- and 32-bit access to a SimpleMemoryBlock
 * with its bounds checks, a MemoryBlockWindow that reaches a larger memory through a page
 * register, and the block memory test reporting a corrupted word. Two IHardwareSimulation classes
 * supply device behaviour in the session: WindowedMemory swaps pages in and out of a window when
 * it is notified of writes, and StuckBit keeps bit 0 of one word set after every write. The static
 * MaximumTestDuration is shortened for the memory test and restored in finally.
 */
using System;
using System.Reflection;
using Keysight.ModularInstruments.Common.IO;
using Keysight.ModularInstruments.Core.Memory;
using Keysight.ModularInstruments.Core.Module;
using Keysight.ModularInstruments.Core.Register;
using Keysight.ModularInstruments.Core.Utility;
using Xunit;

namespace Core.Tests.Flash
{
    public class MemoryTests
    {
        private const short Bar0 = (short)AddressSpace.Bar0;

        [Fact]
        public void SimpleBlockWritesAndReadsBack8And32BitData()
        {
            var session = new MockSession();
            // The block is 0x1000 bytes in BAR4 at base offset 0x100, so block offset 8 lands at
            // 0x108 in the session.
            var block = new SimpleMemoryBlock("Mem", 0x1000, session, AddressSpace.BAR4, true, 0x100);
            byte[] bytes = { 9, 9, 1, 2, 3, 4, 5 };
            int[] words = { 7, 0x11223344, -2 };

            // Writes 5 bytes taken from index 2 of the source (1 to 5) at block offset 3.
            block.Write8(3, 2, 5, ref bytes);
            // Writes 2 words taken from index 1 of the source at block offset 8.
            block.Write32(8, 1, 2, ref words);
            byte[] bytesBack = null;
            int[] wordsBack = null;
            // The read arrays start out null and are allocated by the reads.
            block.Read8(3, 5, ref bytesBack);
            block.Read32(8, 2, ref wordsBack);

            Assert.Equal(bytes[2..], bytesBack);
            Assert.Equal(words[1..], wordsBack);
            Assert.Equal(0x11223344, session.In32((short)AddressSpace.BAR4, 0x108));
            // After the reads, the session's last DMA channel is HostRead.
            Assert.Equal((int)SimpleMemoryBlock.DmaChannel.HostRead, session.DmaChannel);
            // Offset 0xFFC plus two 4-byte words ends at 0x1004, past the 0x1000-byte block, so
            // the read throws.
            Assert.Throws<InvalidParameterException>(() => block.Read32(0xFFC, 2, ref wordsBack));
            // Source index 4 plus 5 bytes needs 9 elements of a 7-byte array, so the write throws.
            Assert.Throws<InvalidParameterException>(() => block.Write8(0, 4, 5, ref bytes));
        }

        [Fact]
        public void WindowBlockMovesDataThroughItsPageRegister()
        {
            var memory = new WindowedMemory();
            var session = new MockSession(memory);
            // The page register set sits at the simulation's page register offset 0x80 and is
            // driven through the same session.
            var registers = new MemoryBlockWindowRegisterSet(DispatchProxy.Create<ICoreModule, DefaultModule>(),
                new PCIeRegDriver(new ISession[] { session }), new RegManager(), "Window", WindowedMemory.PageRegister, 8);
            // The block covers the 0x400-byte simulated memory but is seen only through a
            // 0x100-byte window at BAR0 offset 0x1000, paged by the ExtendedAddress field.
            var block = new MemoryBlockWindow("Win", memory.Memory.Length, registers.ExtendedAddress.Field(MemoryBlockWindowRegisterSet.ExtendedAddressBF.Value),
                session, AddressSpace.Bar0, WindowedMemory.Window, WindowedMemory.WindowSize);
            int[] words = new int[32];
            for (int i = 0; i < words.Length; i++)
                words[i] = i * 0x01010101;
            byte[] bytes = { 9, 9, 1, 2, 3, 4, 5, 6 };

            // 32 words at 0xF0 cover 0xF0 to 0x16F, crossing from page 0 into page 1.
            block.Write32(0xF0, 0, words.Length, ref words);     // pages 0 and 1
            // 6 bytes at 0x1FE cover 0x1FE to 0x203, crossing from page 1 into page 2.
            block.Write8(0x1FE, 2, 6, ref bytes);                // pages 1 and 2
            int[] wordsBack = null;
            byte[] bytesBack = null;
            block.Read32(0xF0, words.Length, ref wordsBack);
            block.Read8(0x1FE, 6, ref bytesBack);

            Assert.Equal(words, wordsBack);
            Assert.Equal(bytes[2..], bytesBack);
            // The backing memory holds word 1 (0x01010101) at 0xF4, 4 bytes after the start of the
            // write.
            Assert.Equal(0x01010101, BitConverter.ToInt32(memory.Memory, 0xF4));
            Assert.Equal(bytes[2..], memory.Memory[0x1FE..0x204]);
        }

        [Fact]
        public void MemoryTestPassesAndReportsACorruptedWord()
        {
            double duration = AbstractMemoryBlock.MaximumTestDuration;
            AbstractMemoryBlock.MaximumTestDuration = 0.1;
            try
            {
                var session = new MockSession();
                var block = new SimpleMemoryBlock("Mem", 0x1000, session, AddressSpace.BAR4, false);
                Assert.True(block.Test(0, 64, 2, 0, out string results), results);
                Assert.StartsWith("Passed (Mem)", results);

                // From now on every write ends with bit 0 of the word at 0x14 forced on.
                session.HardwareSimulation = new StuckBit { Offset = 0x14 };
                Assert.False(block.Test(0, 64, 2, 0, out results));
                Assert.StartsWith("Failed (Mem)", results);
                // The pattern expected 0x6 there, and the stuck bit made it read back as 0x7.
                Assert.Contains("Expected [0x14]=0x6 but was 0x7", results);
            }
            finally
            {
                AbstractMemoryBlock.MaximumTestDuration = duration;
            }
        }

        /// <summary>Memory seen through a window: writing the page register maps that page into the window.</summary>
        private sealed class WindowedMemory : IHardwareSimulation
        {
            public const int PageRegister = 0x80, Window = 0x1000, WindowSize = 0x100;
            /// <summary>
            /// The page currently mapped into the window.
            /// </summary>
            private int mPage;

            /// <summary>
            /// Backing memory of four window-sized pages, 0x400 bytes.
            /// </summary>
            public byte[] Memory { get; } = new byte[4 * WindowSize];

            public object ExpectedSignal { get; set; }

            public void Reset()
            {
            }

            /// <summary>
            /// A write to the page register maps a new page in, and a write inside the window
            /// copies the window back into the current page; writes anywhere else are ignored.
            /// </summary>
            public void WriteNotify(MockSession session, short bar, int offset, object arg)
            {
                if (offset == PageRegister)
                {
                    // The register holds a byte address, so dividing by the window size gives the
                    // page: 0x100 selects page 1.
                    mPage = session.In32(bar, PageRegister) / WindowSize;
                    // Copies the selected page into the window so that the next reads see it.
                    session.MoveOut8(bar, Window, WindowSize, Memory[(mPage * WindowSize)..((mPage + 1) * WindowSize)]);
                }
                else if (offset >= Window && offset < Window + WindowSize)
                {
                    // The whole window is copied back, so a write of a few bytes also stores the
                    // rest of the page unchanged.
                    var window = new byte[WindowSize];
                    session.MoveIn8(bar, Window, WindowSize, window);
                    window.CopyTo(Memory, mPage * WindowSize);
                }
            }
        }

        /// <summary>Bit 0 of one word of the session's memory is stuck at 1.</summary>
        private sealed class StuckBit : IHardwareSimulation
        {
            /// <summary>
            /// Byte offset in the BAR of the word whose bit 0 is stuck.
            /// </summary>
            public int Offset;

            public object ExpectedSignal { get; set; }

            public void Reset()
            {
            }

            public void WriteNotify(MockSession session, short bar, int offset, object arg)
            {
                // Runs after any write in the BAR and sets bit 0 of the word only when it is
                // clear; if the session also notifies for this write, the next call finds the bit
                // set and writes nothing.
                int value = session.In32(bar, Offset);
                if ((value & 1) == 0)
                    session.Out32(bar, Offset, value | 1);
            }
        }
    }
}
