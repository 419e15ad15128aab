using System;
using Keysight.ModularInstruments.Common.IO;
using Keysight.ModularInstruments.Core.Flash;
using Keysight.ModularInstruments.Core.Module;
using Keysight.ModularInstruments.Core.Register;
using Keysight.ModularInstruments.Core.Utility;

namespace Core.Tests.Flash
{
    /// <summary>
    /// A flash chip and its controller on a MockSession, for NumonyxFlash: a command register
    /// (Cmd bits 0-3, ByteAddr bits 4-27), a length register (bytes - 1), a status register
    /// (busy bit 0, error bit 1, never set) and a 2 KiB data buffer. Writing the command runs it
    /// at once: read copies flash to the buffer, program ANDs the buffer into flash (as a real
    /// chip clears bits only), erase sets a block to 0xFF.
    /// </summary>
    internal sealed class FlashHardware : IHardwareSimulation
    {
        public const int CmdOffset = 0x10, LengthOffset = 0x14, StatusOffset = 0x18, BufferOffset = 0x1000, BufferSize = 0x800;
        public const uint BlockSize = 0x10000, BlockCount = 8;

        public FlashHardware()
        {
            Array.Fill(Memory, (byte)0xFF);
            Session = new MockSession(this);
            var driver = new PCIeRegDriver(new ISession[] { Session });
            var cmd = new Reg32("FlashCmd", CmdOffset, null, driver);
            var status = new Reg32("FlashStatus", StatusOffset, null, driver);
            Flash = new NumonyxFlash(BlockSize * BlockCount, BlockSize, BlockCount, BlockSize, 0,
                new BitField("FlashError", 1, 1, status), false, new BitField("FlashBusy", 0, 1, status),
                new BitField("Cmd", 0, 4, cmd), new BitField("ByteAddr", 4, 24, cmd), null,
                new Reg32("FlashLength", LengthOffset, null, driver),
                new Buffer32("FlashBuf", AddressSpace.Bar0, BufferOffset, BufferSize, driver), null);
        }

        public byte[] Memory { get; } = new byte[BlockSize * BlockCount];

        public MockSession Session { get; }

        public NumonyxFlash Flash { get; }

        public object ExpectedSignal { get; set; }

        public void Reset()
        {
        }

        public void WriteNotify(MockSession session, short bar, int offset, object arg)
        {
            if (offset != CmdOffset)
                return;
            int command = session.In32(bar, CmdOffset);
            int address = (command >> 4) & 0xFFFFFF;
            int length = session.In32(bar, LengthOffset) + 1;
            switch (command & 0xF)
            {
                case 1:
                    session.MoveOut8(bar, BufferOffset, length, Memory[address..(address + length)]);
                    break;
                case 2:
                    var data = new byte[length];
                    session.MoveIn8(bar, BufferOffset, length, data);
                    for (int i = 0; i < length; i++)
                        Memory[address + i] &= data[i];
                    break;
                case 3:
                    Array.Fill(Memory, (byte)0xFF, address - (int)(address % BlockSize), (int)BlockSize);
                    break;
            }
        }
    }
}
