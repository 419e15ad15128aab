/*
 * Records a non-master module's register writes into the master's shared buffer, marked for peer
 * forwarding with this module's BAR and offset shift. Record is read from the master and Wait is
 * passed on to it. Setting Record, waiting for events and sending the buffer all throw.
 */
using System;
using Keysight.ModularInstruments.Common.IO;
using Keysight.ModularInstruments.Core.Events;

namespace Keysight.ModularInstruments.Core.Recording
{
    public class RecordingSlaveDriver : RecordingDriver
    {
        private readonly int mOffsetShift;

        public RecordingSlaveDriver(ISession[] sessions, AddressSpace addressSpace, int internalBAR, IRecordingDriver masterRegDriver)
            : this(sessions, addressSpace, internalBAR, Recording.RecordingBuffer.DEFAULT_OFFSET_SHIFT, masterRegDriver)
        {
        }

        public RecordingSlaveDriver(ISession[] sessions, AddressSpace addressSpace, int internalBAR, int offsetShift, IRecordingDriver masterRegDriver)
            : base(sessions, addressSpace, internalBAR, masterRegDriver)
        {
            mOffsetShift = offsetShift;
        }

        /// <summary>
        /// Setting always throws, so the flag can change only through the master.
        /// </summary>
        public override bool Record
        {
            get { return mMasterDriver.Record; }
            set { throw new NotImplementedException("Use RecordingControl or RecordingMasterDriver to set Record"); }
        }

        public override void EnablePeerForwarding()
        {
            // The shift is reapplied on every write. With a shift of 4, offset 0x100 is stored as
            // 0x10 in the address word.
            RecordingBuffer.EnablePeerForwarding(mPeerForwardedModulesBAR, mOffsetShift);
        }

        public override void Wait(double delay)
        {
            mMasterDriver.Wait(delay);
        }

        public override void WaitForEvent(ICoreWaitObject waitForEventObject, int timeout)
        {
            throw new NotImplementedException("Currently the register recording cannot wait for non-master events");
        }

        /// <summary>
        /// There is nothing to record here; the progress write is left to the master.
        /// </summary>
        public override void Synchronize()
        {
        }

        public override void SendControlBuffer(IRecordingBuffer csb, int timeout)
        {
            throw new NotImplementedException("SendControlBuffer is only implemented in master reg driver");
        }

        public IRecordingDriver Master
        {
            get { return mMasterDriver; }
        }
    }
}
