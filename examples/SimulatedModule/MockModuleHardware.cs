using System;
using Keysight.ModularInstruments.Common.IO;
using Keysight.ModularInstruments.Core.Module;
using Keysight.ModularInstruments.Core.Utility;

namespace SimulatedModule
{
    /// <summary>
    /// The simulated module's device on its MockSession.
    /// Interrupt logic: a write to the mask-set or mask-clear register changes the interrupt mask,
    /// a write to the event register clears the bits written (write one to clear), and an asserted
    /// event that is unmasked raises the PXI interrupt.
    /// Flash: the carrier's flash chip and its controller on the common flash registers, a
    /// command register (Cmd bits 28-30, ByteAddr bits 0-23), a length register (bytes - 1) and
    /// the flash readback buffer; the busy and error bits are never set. Writing the command runs
    /// it at once: read copies flash to the buffer, program ANDs the buffer into flash (as a real
    /// chip clears bits only), erase sets a block to 0xFF, and a device-ID read puts one 16-bit
    /// word of the chip's ID in the buffer (the unique ID's words, high first, at 0x102-0x108).
    /// Everything else reads back what was last written.
    /// </summary>
    public class MockModuleHardware : IHardwareSimulation
    {
        /// <summary>The flash chip's geometry: FlashBlockCount blocks of one size.</summary>
        public const uint FlashBlockSize = 0x10000, FlashBlockCount = 16;

        private const int FlashBufferOffset = 0x1000;
        private const int UniqueIdAddress = 0x102;

        private readonly MockSession mSession;
        private readonly object mLock = new object();
        private readonly int mEventOffset = Offset(eCommonReg.Event);
        private readonly int mMaskOffset = Offset(eCommonReg.IntMask);
        private readonly int mMaskSetOffset = Offset(eCommonReg.IntMaskSet);
        private readonly int mMaskClearOffset = Offset(eCommonReg.IntMaskClr);
        private readonly int mFlashLengthOffset = Offset(eCommonReg.FlashLength);
        private readonly int mFlashCmdOffset = Offset(eCommonReg.FlashCmd);
        private int mEvents;
        private int mMask;
        private bool mUpdating;

        /// <summary>
        /// Attaches the simulation to the session, which then reports every write to it.
        /// </summary>
        public MockModuleHardware(MockSession session)
        {
            mSession = session;
            mSession.HardwareSimulation = this;
            Array.Fill(FlashMemory, (byte)0xFF);
        }

        /// <summary>Not used by this simulation.</summary>
        public object ExpectedSignal { get; set; }

        /// <summary>The flash chip's contents, erased (0xFF) at first.</summary>
        public byte[] FlashMemory { get; } = new byte[FlashBlockSize * FlashBlockCount];

        /// <summary>The flash chip's unique ID: never 0, and its own for each slot.</summary>
        private ulong FlashUniqueId
        {
            get { return 0x4D0001A000000000UL | (uint)mSession.SlotNumber; }
        }

        /// <summary>
        /// Clears all events and masks every interrupt.
        /// </summary>
        public void Reset()
        {
            lock (mLock)
            {
                mEvents = 0;
                mMask = 0;
                Store();
            }
        }

        /// <summary>
        /// Asserts the events of a mask, as the hardware does when they occur, and raises the
        /// interrupt if one of them is unmasked.
        /// </summary>
        public void Assert(int eventMask)
        {
            bool interrupt;
            lock (mLock)
            {
                mEvents |= eventMask;
                Store();
                interrupt = (mEvents & mMask) != 0;
            }
            if (interrupt)
            {
                mSession.RaiseInterrupt();
            }
        }

        /// <summary>
        /// Applies a write to the interrupt or flash command registers of BAR0.
        /// </summary>
        public void WriteNotify(MockSession session, short bar, int offset, object arg)
        {
            if (bar != (short)AddressSpace.PxiBar0 || !(arg is int || arg is long))
            {
                return;
            }
            if (offset == mFlashCmdOffset)
            {
                RunFlashCommand(session, Convert.ToInt32(arg));
                return;
            }
            int value = (int)Convert.ToInt64(arg);
            lock (mLock)
            {
                if (mUpdating)
                {
                    return;
                }
                if (offset == mMaskSetOffset)
                {
                    mMask |= value;
                }
                else if (offset == mMaskClearOffset)
                {
                    mMask &= ~value;
                }
                else if (offset == mEventOffset)
                {
                    mEvents &= ~value;
                }
                else
                {
                    return;
                }
                Store();
            }
        }

        /// <summary>
        /// Runs a flash command on the chip, through the flash readback buffer.
        /// </summary>
        private void RunFlashCommand(MockSession session, int command)
        {
            short buffer = (short)AddressSpace.UMB;
            int address = command & 0xFFFFFF;
            int length = session.In32((short)AddressSpace.PxiBar0, mFlashLengthOffset) + 1;
            switch ((command >> 28) & 0x7)
            {
                case 1:
                    session.MoveOut8(buffer, FlashBufferOffset, length, FlashMemory[address..(address + length)]);
                    break;
                case 2:
                    var data = new byte[length];
                    session.MoveIn8(buffer, FlashBufferOffset, length, data);
                    for (int i = 0; i < length; i++)
                    {
                        FlashMemory[address + i] &= data[i];
                    }
                    break;
                case 3:
                    Array.Fill(FlashMemory, (byte)0xFF, address - (int)(address % FlashBlockSize), (int)FlashBlockSize);
                    break;
                case 6:
                    int word = (address - UniqueIdAddress) / 2;
                    int id = address == 0 ? 0x89
                        : word >= 0 && word < 4 ? (int)(FlashUniqueId >> (48 - 16 * word)) & 0xFFFF
                        : 0;
                    session.Out32(buffer, FlashBufferOffset, id);
                    break;
            }
        }

        /// <summary>
        /// Writes the event and mask state to the registers the driver reads.
        /// </summary>
        private void Store()
        {
            mUpdating = true;
            try
            {
                mSession.Out64((short)AddressSpace.PxiBar0, mEventOffset, (uint)mEvents);
                mSession.Out32((short)AddressSpace.PxiBar0, mMaskOffset, mMask);
            }
            finally
            {
                mUpdating = false;
            }
        }

        /// <summary>
        /// Offset of a common register in the module's register layout.
        /// </summary>
        private static int Offset(eCommonReg reg)
        {
            foreach (CommonRegAddr address in CommonRegDefs.CommonRegAddr_V1)
            {
                if (address.eRegEnum == reg)
                {
                    return address.addr;
                }
            }
            throw new InternalApplicationException(string.Format("No address for register {0}", reg));
        }
    }
}
