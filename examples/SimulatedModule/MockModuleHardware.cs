using System;
using Keysight.ModularInstruments.Common.IO;
using Keysight.ModularInstruments.Core.Module;
using Keysight.ModularInstruments.Core.Utility;

namespace SimulatedModule
{
    /// <summary>
    /// The simulated module's interrupt logic on its MockSession: a write to the mask-set or
    /// mask-clear register changes the interrupt mask, a write to the event register clears the
    /// bits written (write one to clear), and an asserted event that is unmasked raises the PXI
    /// interrupt. Everything else reads back what was last written.
    /// </summary>
    public class MockModuleHardware : IHardwareSimulation
    {
        private readonly MockSession mSession;
        private readonly object mLock = new object();
        private readonly int mEventOffset = Offset(eCommonReg.Event);
        private readonly int mMaskOffset = Offset(eCommonReg.IntMask);
        private readonly int mMaskSetOffset = Offset(eCommonReg.IntMaskSet);
        private readonly int mMaskClearOffset = Offset(eCommonReg.IntMaskClr);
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
        }

        /// <summary>Not used by this simulation.</summary>
        public object ExpectedSignal { get; set; }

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
        /// Applies a write to the interrupt registers of BAR0.
        /// </summary>
        public void WriteNotify(MockSession session, short bar, int offset, object arg)
        {
            if (bar != (short)AddressSpace.PxiBar0 || !(arg is int || arg is long))
            {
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
