/*
 * Records register writes made through the recording master and slave drivers and checks the
 * result. While Record is on, each write goes into the control's buffer as address/data words
 * instead of reaching the registers. The buffer can be saved, loaded and played back through the
 * control FIFO. A simulated device turns played FIFO words back into Bar0 register writes, so
 * playback shows up as register values. Build wires one MockSession, three times over, into the
 * bus that the master, the control and their status, progress and control registers share.
 */
using System.Collections.Generic;
using System.IO;
using Keysight.ModularInstruments.Common.IO;
using Keysight.ModularInstruments.Core;
using Keysight.ModularInstruments.Core.Module;
using Keysight.ModularInstruments.Core.Recording;
using Keysight.ModularInstruments.Core.Register;
using Keysight.ModularInstruments.Core.Utility;
using Xunit;

namespace Core.Tests.Modulation
{
    public class RecordingTests
    {
        /// <summary>
        /// The device reacts only to writes in this space.
        /// </summary>
        private const AddressSpace FifoSpace = AddressSpace.Dram;
        /// <summary>
        /// This is a byte offset. The buffer stores it as a word offset, StatusOffset &gt;&gt; 2.
        /// </summary>
        private const int StatusOffset = 0x3EC;

        /// <summary>
        /// The device's control stream: words written to the FIFO are address/data pairs, each
        /// data word written to its register in Bar0.
        /// </summary>
        private class ControlStreamDevice : IHardwareSimulation
        {
            public object ExpectedSignal { get; set; }

            public void Reset() { }

            /// <summary>
            /// Each even word is a register word address, masked to 17 bits and shifted left by 2
            /// into a byte offset. The odd word after it is the value. So (0x40, 0x1234) writes
            /// 0x1234 at Bar0 0x100. A trailing unpaired word is skipped by the i + 1 bound.
            /// </summary>
            public void WriteNotify(MockSession session, short bar, int offset, object arg)
            {
                var words = arg as int[];
                if (bar != (short)FifoSpace || words == null)
                    return;
                for (int i = 0; i + 1 < words.Length; i += 2)
                    session.Out32((short)AddressSpace.Bar0, (words[i] & 0x1FFFF) << 2, words[i + 1]);
            }
        }

        private static RecordingControl Build(MockSession session, Dictionary<int, int> visaAddressMap, out RecordingMasterDriver master)
        {
            // The same session fills all three session slots.
            var sessions = new ISession[] { session, session, session };
            var bus = new PCIeRegDriver(sessions);
            var status = new Reg32("Status", StatusOffset, null, bus);
            var progress = new Reg32("Progress", 0x3F0, null, bus);
            var controlReg = new Reg32("Control", 0x4, null, bus);
            master = new RecordingMasterDriver(sessions, bus, FifoSpace, new Reg32("Resume", 0x1C, null, bus),
                new Reg32("Event", 0x460, null, bus), new Reg32("Timer", 0x54, null, bus), status, null, 0, progress, 0x224, 0x228);
            // The control uses bits 0 and 1 of register 0x4 as its two control bits. It gets the
            // address map that Load uses to remap forwarded writes.
            return new RecordingControl(master, status, progress, null, new BitField("FromProcToCtrl", 0, 1, controlReg),
                new BitField("ControlStreamEnable", 1, 1, controlReg), visaAddressMap);
        }

        [Fact]
        public void RecordedWritesAreSavedLoadedAndPlayedToTheControlFifo()
        {
            var session = new MockSession(new ControlStreamDevice());
            RecordingMasterDriver master;
            var control = Build(session, new Dictionary<int, int>(), out master);

            // From here on, register writes are captured into the buffer.
            control.Record = true;
            var target = new Reg32("Target", 0x100, null, master);
            target.Write32(0x1234);
            // The 64-bit write is recorded as two pairs: low word 0x5678 at word 0x40 and high
            // word 9 at 0x41.
            master.RegWrite(0x100, 0x0000000900005678L);
            control.Record = false;

            // Status cleared, then address/data pairs with offsets in words.
            Assert.Equal(new[] { StatusOffset >> 2, 0, 0x40, 0x1234, 0x40, 0x5678, 0x41, 9 },
                         control.Buffer.Buffer[..control.Buffer.BufferIndex]);
            // Recording kept both writes away from the register.
            Assert.Equal(0, session.In32((short)AddressSpace.Bar0, 0x100));

            var saved = new MemoryStream();
            control.Save(saved);
            // Clear empties the buffer, so the playback below depends on Load having restored it.
            control.Clear();
            saved.Position = 0;
            control.Load(saved);

            control.Start(2000);
            int iteration, streamStatus;
            Assert.Equal(RecordingStatus.Done, control.WaitUntilFinished(5000, out iteration, out streamStatus));

            Assert.Equal(1, iteration);
            // 0x5678 was played after 0x1234 and overwrote it, and the high word landed in the
            // next register, 0x104.
            Assert.Equal(0x5678, session.In32((short)AddressSpace.Bar0, 0x100));
            Assert.Equal(9, session.In32((short)AddressSpace.Bar0, 0x104));
            // The FIFO holds the eight recorded words, followed by a final pair that writes the
            // stream status to the status register.
            int[] fifo = session.MoveIn32((short)FifoSpace, 0, 10);
            Assert.Equal(new[] { 0x40, 0x1234 }, fifo[2..4]);
            Assert.Equal(new[] { StatusOffset >> 2, streamStatus }, fifo[8..10]);
        }

        [Fact]
        public void SlaveArrayWriteIsForwardedAndMasterArrayWriteIsNot()
        {
            RecordingMasterDriver master;
            var control = Build(new MockSession(), new Dictionary<int, int>(), out master);
            // The last argument sets the slave's shift, so its offset 0x40 is recorded as 0x40 >>
            // 3 = 8.
            var slave = new RecordingSlaveDriver(new ISession[] { new MockSession() }, AddressSpace.Bar0, 0x5000, 3, master);
            control.Record = true;
            slave.ArrayWrite(0x40, new[] { 1, 2, 3 });
            // A single Bar0 write through the master throws. Nothing is recorded for it, as the
            // expected words show.
            Assert.Throws<InternalApplicationException>(() => master.RegWrite(AddressSpace.Bar0, 0x200, 4));
            master.ArrayWrite(AddressSpace.ExtendedMemory4M, 0x200, new[] { 4, 5, 6 }, 3);
            control.Record = false;

            // After the status clear: the forwarding setup, the slave's words forwarded with its
            // shift, then the master's words unforwarded.
            var expected = new[] { 0x89, 0x5000, RecordingBuffer.PEER_BIT | 2 << 18 | 0x40 >> 3, 1, 2, 3, 2 << 18 | 0x200 >> 2, 4, 5, 6 };
            // Buffer[0..2] holds the status clear.
            Assert.Equal(expected, control.Buffer.Buffer[2..12]);

            // Loaded with no module moved (an empty address table), the forwarding address stays.
            var saved = new MemoryStream();
            control.Save(saved);
            saved.Position = 0;
            control.Load(saved);
            Assert.Equal(expected, control.Buffer.Buffer[2..12]);
        }

        [Fact]
        public void LoadRemapsForwardedWritesOfAMovedModuleAfterAnArrayWrite()
        {
            RecordingMasterDriver master;
            // At record time, hardware id 1 sits at BAR 0x5000.
            var control = Build(new MockSession(), new Dictionary<int, int> { { 1, 0x5000 } }, out master);
            var slave = new RecordingSlaveDriver(new ISession[] { new MockSession() }, AddressSpace.Bar0, 0x5000, master);
            control.Record = true;
            // The two-word array write takes a header, two data words and a padding word. With the
            // two-word status clear, the slave's forwarding setup starts at index 6.
            master.ArrayWrite(0x200, new[] { 1, 2 });
            slave.RegWrite(0x10, 7);
            control.Record = false;
            var saved = new MemoryStream();
            control.Save(saved);

            // The module of hardware id 1 has moved from BAR 0x5000 to 0x6000.
            var moved = Build(new MockSession(), new Dictionary<int, int> { { 1, 0x6000 } }, out master);
            saved.Position = 0;
            // Load has to step over the array write's words, padding included, to find the
            // forwarding setup. It then rewrites that setup's 0x5000 to 0x6000, the address the
            // new table gives id 1.
            moved.Load(saved);

            // Status clear, array write with its padding word, then the forwarding setup.
            Assert.Equal(new[] { 0x89, 0x6000 }, moved.Buffer.Buffer[6..8]);
        }
    }
}
