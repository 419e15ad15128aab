using Keysight.ModularInstruments.Common.IO;
using Keysight.ModularInstruments.Core.Events;
using Keysight.ModularInstruments.Core.Register;

namespace Keysight.ModularInstruments.Core.Recording
{
    /// <summary>
    /// Owns the shared RecordingBuffer. Its writes go to its own registers, and slave writes are
    /// forwarded through it.
    /// </summary>
    public class RecordingMasterDriver : RecordingDriver
    {
        private readonly IRegDriver mRegDriver;
        private readonly AddressSpace mControlStreamBAR;
        private readonly IRegister mResume;
        private readonly IRegister mEvent;
        private readonly IRegister mControlStreamTimer;
        private readonly IRegister mTimeoutTimer;
        private readonly int mTimeoutMask;
        private readonly IRegister mProgress;

        /// <summary>
        /// Creates the register recording driver of the master module, which owns the recording buffer.
        /// </summary>
        /// <param name="ProgressReg">
        /// ProgressReg is optional and synchronization will still work with every peer-forwarded write. 
        /// This is meant for performance tuning and should only be used in place of desynchronization 
        /// detection. If there is a bug causing modules to get out of sync, setting ProgressReg to null
        /// will fix it.
        /// </param>
        public RecordingMasterDriver(ISession[] sessionArray, IRegDriver regDriver, AddressSpace controlStreamBarAddress, IRegister ResumeReg,
                                     IRegister EventReg, IRegister ControlStreamTimerReg, 
            IRegister ControlStreamStatusReg,
            IRegister TimeoutTimerReg, int TimeoutMask, IRegister ProgressReg, int ControlStreamPeerForwardingAddr, int ArbEmbeddedControlPeerForwardingAddr)
            : base(sessionArray)
        {
            mRegDriver = regDriver;
            mControlStreamBAR = controlStreamBarAddress;      
            mResume = ResumeReg;
            mControlStreamTimer = ControlStreamTimerReg;
            mEvent = EventReg;
            mTimeoutTimer = TimeoutTimerReg;
            mTimeoutMask = TimeoutMask;
            mProgress = ProgressReg;

            // Initial capacity of 16384 words. The buffer doubles as needed.
            RecordingBuffer = new RecordingBuffer(16384, ControlStreamStatusReg.Offset, ControlStreamPeerForwardingAddr, ArbEmbeddedControlPeerForwardingAddr);
        }

        public override bool Record { get; set; }

        /// <summary>
        /// The master never forwards, so enabling forwarding on the master resets the buffer to
        /// direct writes.
        /// </summary>
        public override void EnablePeerForwarding()
        {
            DisablePeerForwarding();
        }

        /// <summary>
        /// Produces a buffer full of register writes that instruct the Control Stream to stand still for a precise number of 
        /// clock cycles.  This is used when digital output data must arrive at accurate time intervals.
        /// </summary>
        /// <param name="secs">The number of seconds to wait, in 1e-7 increments (100ns).</param>
        public override void Wait(double secs)
        {
            // The timer counts in 100 ns steps.
            int waitTimerValue = (int)(secs / 0.0000001 + 0.5);
            // Waits that round to 0 steps, which is anything under 50 ns, and negative waits
            // record nothing.
            if (waitTimerValue <= 0)
                return;

            mControlStreamTimer.Write32(this, waitTimerValue );
        }

        /// <summary>
        /// Sets the Resume register, producing a buffer full of register writes that instruct the Control Stream to be idle until some
        /// event occurs.  The event is optionally triggered by a timeout.
        /// </summary>
        /// <param name="waitForEventObject"></param>
        /// <param name="timeout">A timeout expressed in milliseconds.  If this timeout expires, the Control Stream will resume even if
        /// no event has occurred. If timeout is 0, no timeout is inserted.</param>
        public override void WaitForEvent(ICoreWaitObject waitForEventObject, int timeout)
        {
            int resume = waitForEventObject.EventMask;

            // Insert a timeout, and include it in the event mask.
            if (timeout > 0 && mTimeoutTimer != null)
            {
                // Multiply by 10,000 because the timer counts in 0.1us steps
                mEvent.Write32(this, mTimeoutMask);
                // The multiplication overflows int for timeouts above about 214748 ms.
                mTimeoutTimer.Write32(this, ( timeout * 10000 ));
                resume |= mTimeoutMask;
            }

            mResume.Write32(this, resume);

            // The next write is recorded with the stall bit set, so the control stream stalls until the awaited events occur.
            mStall = unchecked( (int)0x80000000 );
            // The clear has to be the stalled write. An event already latched before recording
            // would otherwise resume the stream at once.
            mEvent.Write32(this,  resume); //Clears the events we are waiting on, so we don't resume immediately after RecordingBuffer is modified.

            mStall = 0;
        }

        /// <summary>
        /// If desynchronization detection is activated, this function ensures the DMA engine has processed all writes
        /// up to the last time ModulesAreSynchronized was called.
        /// </summary>
        public override void Synchronize()
        {
            if (mProgress != null)
                mProgress.Write32(this, RecordingBuffer.BufferIndex);
        }

        public override void SendControlBuffer(IRecordingBuffer csb, int timeout)
        {
            // The timeout applies only to this transfer and is put back to the default afterwards.
            // If FifoWrite throws, the default is not restored.
            mRegDriver.VisaTimeOut(mControlStreamBAR, timeout);   
            // Sends only BufferIndex words, so closed copies include their status write, while
            // open buffers send what has been recorded so far.
            mRegDriver.FifoWrite(mControlStreamBAR, csb.Buffer, csb.BufferIndex);
            mRegDriver.VisaTimeOutDefault(mControlStreamBAR);
        }
    }
}
