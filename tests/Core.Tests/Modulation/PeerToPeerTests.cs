/*
 * Exercises a peer-to-peer port over mock sessions, where each port wraps one 4096-byte DRAM
 * memory block and carries a role. Prepare resolves the block named in the args into session ID,
 * address space and offset, and enables DMA on the local session. StartAsync then moves bytes
 * between the two sessions' DRAM, and Wait blocks until the job ends. The tests cover a
 * transmitting master and a receiving master, an address inside a memory window, and the refusal
 * of an unknown block name and of a start on a slave port.
 */
using Keysight.ModularInstruments.Common.IO;
using Keysight.ModularInstruments.Core;
using Keysight.ModularInstruments.Core.Memory;
using Keysight.ModularInstruments.Core.PeerToPeer;
using Keysight.ModularInstruments.Core.Utility;
using Keysight.ModularInstruments.PeerToPeer;
using Xunit;

namespace Core.Tests.Modulation
{
    public class PeerToPeerTests
    {
        /// <summary>
        /// Session and port calls take the address space as a short, so the enum is cast once here.
        /// </summary>
        private const short Dram = (short)AddressSpace.Dram;

        /// <summary>
        /// Both the transmit and the receive tests use this port, which owns a single block named
        /// "Samples" on the given session's DRAM.
        /// </summary>
        private static SimplePeerToPeerPort Port(MockSession session, PeerToPeerPortRoleEnum role)
        {
            var memory = new SimpleMemoryBlock("Samples", 4096, session, AddressSpace.Dram, false);
            return new SimplePeerToPeerPort(session, Dram, 0, 0, new IMemoryBlock[] { memory }) { Role = role };
        }

        [Fact]
        public void TransferBetweenTwoSessionsMovesTheBytes()
        {
            var local = new MockSession();
            var peer = new MockSession();
            var sent = new byte[] { 1, 2, 3, 4, 5, 6, 7, 8 };
            // Seeds local DRAM at offset 0 with the bytes the transmitter will push.
            local.MoveOut8(Dram, 0, sent.Length, sent);

            var port = Port(local, PeerToPeerPortRoleEnum.DataTransmitterMaster);
            var args = (SimplePeerToPeerArgs)port.CreateArgs();
            // The block is named "Samples", so this lowercase name still resolving shows that the
            // lookup ignores case.
            args.Memory = "samples";
            args.NumBytes = sent.Length;
            port.Prepare(args);
            // The offset is 0 because the block begins the DRAM space and Address is left at its
            // default.
            Assert.Equal(new object[] { local.SessionID, AddressSpace.Dram, 0 }, args.Results);
            Assert.True(local.DmaEnabled);

            int jobId;
            // The transmitting master pushes from its own offset 0 to peer DRAM at 0x100; the job
            // ID is not checked.
            port.StartAsync(peer.SessionID, Dram, 0x100, sent.Length, out jobId);
            Assert.True(port.Wait(1000));
            var received = new byte[sent.Length];
            peer.MoveIn8(Dram, 0x100, received.Length, received);
            Assert.Equal(sent, received);

            // A receiving master pulls from the peer into its own space.
            var receiver = Port(local, PeerToPeerPortRoleEnum.DataReceiverMaster);
            // Local offset 0x200 keeps the pulled copy clear of the source bytes at offset 0, so
            // the comparison cannot pass on stale data.
            receiver.Offset = 0x200;
            receiver.StartAsync(peer.SessionID, Dram, 0x100, sent.Length, out jobId);
            Assert.True(receiver.Wait(1000));
            local.MoveIn8(Dram, 0x200, received.Length, received);
            Assert.Equal(sent, received);
        }

        [Fact]
        public void WindowWithoutPageBitsReportsTheOffsetWithinTheWindow()
        {
            var session = new MockSession();
            var window = new MemoryBlockWindow("Window", 0x4000, null, session, AddressSpace.Dram, 0x800, 0x1000);
            var port = new SimplePeerToPeerPort(session, Dram, 0, 0, new IMemoryBlock[] { window }) { Role = PeerToPeerPortRoleEnum.DataTransmitterMaster };
            var args = new SimplePeerToPeerArgs { Memory = "Window", Address = 0x1100, NumBytes = 0x1000 };
            port.Prepare(args);
            // The expected values fit a 0x1000-byte window based at 0x800: address 0x1100 wraps to
            // 0x100 inside the window, which gives offset 0x800 + 0x100 = 0x900.
            Assert.Equal(new object[] { session.SessionID, AddressSpace.Dram, 0x900 }, args.Results);
            // The byte count is clipped to the 0x1000 - 0x100 = 0xF00 bytes left before the window
            // ends.
            Assert.Equal(0xF00, args.NumBytes);
        }

        [Fact]
        public void UnknownMemoryAndSlaveStartsAreRefused()
        {
            var port = Port(new MockSession(), PeerToPeerPortRoleEnum.DataTransmitterSlave);
            var args = new SimplePeerToPeerArgs { Memory = "nothing" };
            // No block is named "nothing", so Prepare throws before it produces any results.
            Assert.Throws<InvalidParameterException>(() => port.Prepare(args));

            int jobId;
            // A slave port refuses to start a transfer, whatever the peer and range are.
            Assert.Throws<InvalidParameterException>(() => port.StartAsync(1, Dram, 0, 8, out jobId));
        }
    }
}
