/*
 * Plays back recorded register-write buffers on a thread-pool worker and tracks recording and
 * playback state for a master driver. Record switches capture on the master driver, and Save and
 * Load serialize the buffer behind a header and a hardware-address table. The Start overloads
 * queue SendWorkerThread, which sends the buffer once per iteration and polls the stream-status
 * register until it holds the buffer's complete value. The worker reports each outcome through a
 * delegate and one auto-reset event per outcome. WaitUntilStarted, WaitUntilFinished and Abort
 * read those events and the shared mStatus, and WaitForWorker blocks until the worker's finally
 * block sets mWorkerFinished. Start refuses to run while an earlier playback is still Playing or
 * its worker has not finished.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Threading;

using Keysight.ModularInstruments.Core.Events;
using Keysight.ModularInstruments.Core.Register;
using Keysight.ModularInstruments.Core.Utility;
using Keysight.ModularInstruments.Core.Utility.Log;

using VisaNS = Keysight.ModularInstruments.Common.IO;

namespace Keysight.ModularInstruments.Core.Recording
{
    public class RecordingControl : IRecordingControl
    {
        /// <summary>
        /// Written as the first Int32 of every saved stream and compared on Load; the shifts put 1
        /// in the upper 16 bits and 1 in the lower 16 bits, giving 0x00010001 (65537).
        /// </summary>
        private const int IMPLEMENTATION_ID_AND_VERSION = (0x1 << 16) + (0x1 << 0);

        private readonly RecordingMasterDriver mMasterDriver;
        private readonly IRegister mRegCntrlStreamStatus;
        private readonly IRegister mRegCtrlStreamProgress;
        /// <summary>
        /// Cast with as, so this is null when the supplied register is not a Reg32; WaitForWorker
        /// then skips its register recovery step.
        /// </summary>
        private readonly Reg32 mRegIntGpEventStatus;
        /// <summary>
        /// Written as 1 when a run starts and as 0 when it ends, whether by completion, failure,
        /// WaitUntilFinished or Abort.
        /// </summary>
        private readonly IBitField mFromProcToCtrl;
        private readonly Dictionary<int, int> mVisaAddressMap;
        /// <summary>
        /// Set by the worker once it has reset the status and progress registers; WaitUntilStarted
        /// blocks on it before polling hardware.
        /// </summary>
        private readonly ManualResetEvent mWorkerStarted = new ManualResetEvent(false);
        /// <summary>
        /// Starts signaled so the first Start does not wait; Start resets it, and the worker's
        /// finally block sets it again on every exit path.
        /// </summary>
        private readonly ManualResetEvent mWorkerFinished = new ManualResetEvent(true);
        /// <summary>
        /// Shared abort flag checked by the worker's polling loop; WaitForWorker sets it to true
        /// and the worker clears it when it begins.
        /// </summary>
        private bool mAbortWorker;
        /// <summary>
        /// One auto-reset handle per WaitHandleEvents value, indexed by the enum's integer value,
        /// so the index WaitAny returns maps straight back to an outcome.
        /// </summary>
        private readonly EventWaitHandle[] mWaitEvents;

        private readonly IRecordingBuffer mActiveBuffer;
        /// <summary>
        /// Settings of the most recent Start, kept after the run ends so WaitUntilFinished can
        /// quote its timeout in error messages and WaitForWorker can flag it to abort.
        /// </summary>
        private ThreadPoolData mActiveThreadPoolData;

        private readonly IBitField mControlStreamEnable;
        /// <summary>
        /// Local view of playback state; while Playing it is moved to a final value only by
        /// WaitUntilFinished or Abort, not by the worker.
        /// </summary>
        private RecordingStatus mStatus;
        /// <summary>
        /// Written by the worker as each pass begins (1-based) and handed back to callers by
        /// WaitUntilFinished.
        /// </summary>
        private int mCurrentIteration;

        protected readonly ILogger mLogger = LogManager.RootLogger;

        public RecordingControl(RecordingMasterDriver driver,
            IRegister cntrlStreamStatus,
            IRegister ctrlStreamProgress,
            IRegister intGpEventStatus,
            IBitField fromProcToCtrl,
            IBitField controlStreamEnable,
            Dictionary<int, int> visaAddressMap)
        {
            mMasterDriver = driver;
            mRegCntrlStreamStatus = cntrlStreamStatus;
            mRegCtrlStreamProgress = ctrlStreamProgress;
            mRegIntGpEventStatus = intGpEventStatus as Reg32;
            mControlStreamEnable = controlStreamEnable;
            mVisaAddressMap = visaAddressMap;
            mFromProcToCtrl = fromProcToCtrl;

            // Assigning through the setter also writes 1 to the control stream enable bit and sets
            // the master driver's Record to false.
            Record = false;
            mStatus = RecordingStatus.NotRecording;
            mCurrentIteration = 0;

            // Sizing from the enum keeps the array length equal to the number of outcomes (six),
            // so every enum value has a handle.
            int cNumberOfWaitHandleEvents = Enum.GetValues(typeof(WaitHandleEvents)).Length;
            mWaitEvents = new EventWaitHandle[cNumberOfWaitHandleEvents];
            for (int i = 0; i < cNumberOfWaitHandleEvents; i++)
            {
                mWaitEvents[i] = new EventWaitHandle(false, EventResetMode.AutoReset);
            }

            mActiveBuffer = driver.RecordingBuffer;
        }

        public bool Record
        {
            get
            {
                return mMasterDriver.Record;
            }
            set
            {
                // Polling first lets a playback that has already finished leave the Playing state,
                // so a completed run does not block recording; it also rethrows an error a failed
                // playback reported.
                UpdateStatus();
                if (value && mStatus == RecordingStatus.Playing)
                    throw new InternalApplicationException("Cannot start register recording while playing");
                // The enable bit is written as 1 whether recording is being switched on or off.
                mControlStreamEnable.Write(1);
                mMasterDriver.Record = value;
                mStatus = (value) ? RecordingStatus.Recording : RecordingStatus.NotRecording;
            }
        }

        public void Clear()
        {
            mActiveBuffer.Clear();
        }

        public IRecordingBuffer Buffer
        {
            get
            {
                return mActiveBuffer;
            }
        }

        public IRecordingBuffer Copy()
        {
            return mActiveBuffer.GetCopy();
        }

        /// <summary>
        /// Stream layout: Int32 header constant, Int32 pair count, one (key, value) Int32 pair per
        /// address-map entry, then whatever the buffer writes. The writer is flushed but not
        /// disposed, so writeStream stays open for the caller.
        /// </summary>
        public void Save(Stream writeStream)
        {
            BinaryWriter bw = new BinaryWriter(writeStream);

            bw.Write(IMPLEMENTATION_ID_AND_VERSION);
            bw.Write(mVisaAddressMap.Count);
            foreach (int hw in mVisaAddressMap.Keys)
            {
                bw.Write(hw);                       // hardware ID
                bw.Write(mVisaAddressMap[hw]);      // visa address
            }

            mActiveBuffer.Save(bw);
            bw.Flush();
        }

        public void Load(Stream readStream)
        {
            BinaryReader br = new BinaryReader(readStream);

            // A stream whose first Int32 is not 0x00010001 is rejected before anything else is
            // read.
            if (br.ReadInt32() != IMPLEMENTATION_ID_AND_VERSION)
                throw new InvalidParameterException("Invalid file -- does not match RRC implementation and version.");

            // Translation table handed to the buffer. For each saved pair it maps the value saved
            // for a key to the value the current map holds for that key; for example, saved {2: 5}
            // and current {2: 7} give {5: 7}.
            Dictionary<int, int> hwChanged = new Dictionary<int, int>();
            int hwCount = br.ReadInt32();
            // Each pair whose value is not yet in the table must have its key in the current map,
            // or the load throws before the buffer is touched. A pair whose value is already
            // mapped is skipped, so the first key wins.
            for (int i = 0; i < hwCount; i++)
            {
                int sourceWriteHW = br.ReadInt32();     // The hardware index at the time of Save()
                int targetWriteHW = br.ReadInt32();     // The visa address of the hardware at the time of Save()

                // if this hardware id hasn't been remapped...
                if (!hwChanged.ContainsKey(targetWriteHW))
                {
                    // hardware index not found in the current configuration
                    if (!mVisaAddressMap.ContainsKey(sourceWriteHW))
                        throw new InvalidParameterException("Current module configuration does not contain the same modules as when the recording was saved.");

                    // remap the target index to what hardware the source wrote to.
                    hwChanged[targetWriteHW] = mVisaAddressMap[sourceWriteHW];
                }
            }

            // The buffer reads its own data from the same reader, right after the header and
            // table.
            mActiveBuffer.Load(br, hwChanged);
        }

        public void Start(int timeout)
        {
            // Single-iteration shorthand.
            Start(1, timeout);
        }

        public void Start(int iterations, int timeout)
        {
            // Playback runs from what Copy() returns, not from the active buffer object itself.
            IRecordingBuffer csb = Copy();
            Start(csb, iterations, timeout);
        }

        public void Start(IRecordingBuffer csb, int iterations, int msTimeout)
        {
            // Polling first moves a finished run out of Playing; if that run failed, its error is
            // thrown here.
            UpdateStatus();
            if (mStatus == RecordingStatus.Recording)
                throw new InternalApplicationException("Cannot Start() recordingControl stream while recording.");
            // The 5-second wait covers a worker still winding down after the status has left
            // Playing, for example after Abort. Because of the short-circuit, it is not waited on
            // while the status is still Playing.
            if (mStatus == RecordingStatus.Playing || !mWorkerFinished.WaitOne(5000))
                throw new InternalApplicationException("Cannot Start() recordingControl stream -- previous instance still running");

            // WaitUntilStarted and WaitUntilFinished also lock this, so they cannot see the run
            // half set up.
            lock (this)
            {
                mCurrentIteration = 0;
                mStatus = RecordingStatus.Playing;
                mFromProcToCtrl.Write(1);

                // Clears any outcome left signaled by an earlier run, so the next WaitAny sees
                // only this run's result.
                foreach (EventWaitHandle h in mWaitEvents)
                {
                    h.Reset();
                }

                // mWorkerFinished is reset before queuing so WaitForWorker cannot mistake the
                // previous run's signal for this one.
                mWorkerStarted.Reset();
                mWorkerFinished.Reset();

                mActiveThreadPoolData = new ThreadPoolData
                {
                    mBuffer = csb,
                    mIterations = iterations,
                    mTimeoutMillisec = msTimeout,
                    mAbort = false
                };

                // Start returns without waiting for the pool thread to begin.
                ThreadPool.QueueUserWorkItem(SendWorkerThread, mActiveThreadPoolData);
            }
        }

        [Obfuscation(Feature = "controlflow=false")]
        public RecordingStatus WaitUntilStarted(int timeoutMillisecs, int notStartedStatusValue)
        {
            lock (this)
            {
                if (mStatus != RecordingStatus.Playing)
                    return mStatus;

                // Time is measured from entry, so timeoutMillisecs bounds the worker-start wait
                // and the register polling together.
                long t0 = HiPerfTimer.TimeStamp;

                if (!mWorkerStarted.WaitOne(timeoutMillisecs))
                    return RecordingStatus.Timeout;

                // The worker wrote -1 to this register before signaling started, so reads here see
                // that reset value or later hardware progress.
                while (mRegCntrlStreamStatus.Read32() == notStartedStatusValue)
                {
                    double elapsed = HiPerfTimer.ElapsedTime_mS(t0, HiPerfTimer.TimeStamp);
                    if (elapsed > timeoutMillisecs)
                        return RecordingStatus.Timeout;

                    // Short wait times 
                    if (elapsed < 25.0)
                    {
                        // Backoff: for the first 25 ms each poll yields and spins about 50 µs, up
                        // to 50 ms it sleeps 1 ms, and after that 10 ms; at 30 ms elapsed, for
                        // example, each poll costs about 1 ms.
                        Thread.Sleep(0);
                        HiPerfTimer.BusyWait(50e-6);
                    }
                    else if (elapsed < 50.0)
                    {
                        Thread.Sleep(1);
                    }
                    else
                    {
                        Thread.Sleep(10);
                    }
                }

                return RecordingStatus.Playing;
            }
        }

        /// <summary>
        /// With msTimeout 0 this is a non-blocking poll, which is how UpdateStatus uses it. Done
        /// and Abort are returned, the worker's error and timeout outcomes set mStatus to Error and
        /// throw, and a wait with nothing signaled returns Timeout with mStatus still Playing.
        /// </summary>
        public RecordingStatus WaitUntilFinished(int msTimeout, out int currentIteration, out int currentStatus)
        {
            lock (this)
            {
                // Once playback has ended, the last status is returned without waiting, along with
                // the iteration counter and a fresh register read.
                if (mStatus != RecordingStatus.Playing)
                {
                    currentIteration = mCurrentIteration;
                    currentStatus = mRegCntrlStreamStatus.Read32();
                    return mStatus;
                }

                RecordingStatus returnStatus = RecordingStatus.Error;
                try
                {
                    if (mLogger.IsLoggingEnabledFor(LogLevel.Debug))
                    {
                        mLogger.LogAppend(new LoggingEvent(LogLevel.Debug, "Waiting {0} (ms) for SendWorkerThread", msTimeout));
                    }
                    // The index is a WaitHandleEvents value, or WaitHandle.WaitTimeout if nothing
                    // is signaled within msTimeout; the handles are auto-reset, so this call
                    // consumes the outcome.
                    int whichEvent = WaitHandle.WaitAny(mWaitEvents, msTimeout);
                    if (mLogger.IsLoggingEnabledFor(LogLevel.Debug))
                    {
                        mLogger.LogAppend(new LoggingEvent(LogLevel.Debug, "Wait for SendWorkerThread done. whichEvent={0}", (WaitHandleEvents)whichEvent));
                    }
                    switch (whichEvent)
                    {
                        case (int)WaitHandleEvents.NormalComplete:
                            mStatus = RecordingStatus.Done;
                            returnStatus = RecordingStatus.Done;
                            break;
                        case (int)WaitHandleEvents.Abort:
                            mStatus = RecordingStatus.Abort;
                            returnStatus = RecordingStatus.Abort;
                            break;
                        case (int)WaitHandleEvents.WaitTimeout:
                            mStatus = RecordingStatus.Error;
                            // The message quotes the run's own timeout from ThreadPoolData, not
                            // the msTimeout given to this wait.
                            var errWaitTimeOut = string.Format("Register recording playback WaitTimeout after {0} mS.", mActiveThreadPoolData.mTimeoutMillisec);
                            mLogger.LogAppend(new LoggingEvent(LogLevel.Error, errWaitTimeOut));
                            throw new HardwareTimeoutException(errWaitTimeOut);
                        case (int)WaitHandleEvents.VisaTimeOut:
                            mStatus = RecordingStatus.Error;
                            var errVisaTimeout = string.Format("Register recording playback VisaTimeout after {0} mS.", mActiveThreadPoolData.mTimeoutMillisec);
                            mLogger.LogAppend(new LoggingEvent(LogLevel.Error, errVisaTimeout));
                            throw new HardwareTimeoutException(errVisaTimeout);
                        case (int)WaitHandleEvents.VisaUnknown:
                            mStatus = RecordingStatus.Error;
                            var errVisaUnknown = "Unknown VISA exception occurred during RecordingControl.Send() DMA write.";
                            mLogger.LogAppend(new LoggingEvent(LogLevel.Error, errVisaUnknown));
                            throw new VisaNS.VisaException(errVisaUnknown);
                        case (int)WaitHandleEvents.ErrorUnknown:
                            mStatus = RecordingStatus.Error;
                            var errUnknown = "Unknown exception occurred during RecordingControl.Send() DMA write.";
                            mLogger.LogAppend(new LoggingEvent(LogLevel.Error, errUnknown));
                            throw new InternalApplicationException(errUnknown);
                        case WaitHandle.WaitTimeout: /* WaitHandle.WaitAny returns WaitTimeout (258) if no event was signaled */
                            returnStatus = RecordingStatus.Timeout;
                            break;
                    }
                }
                finally
                {
                    // Runs on return and on throw. Whenever this call ended playback, it clears
                    // the processor-to-control bit and joins the worker before the result or
                    // exception reaches the caller.
                    if (mStatus != RecordingStatus.Playing)
                    {
                        mFromProcToCtrl.Write(0);
                        WaitForWorker("RecordingControl.Send()");
                    }
                }

                // Reached only for Done, Abort and Timeout; the error cases have already thrown.
                currentIteration = mCurrentIteration;
                currentStatus = mRegCntrlStreamStatus.Read32();

                return returnStatus;
            }
        }

        /// <summary>
        /// Marks Abort, clears the processor-to-control bit and sets the Abort event itself, since
        /// the worker's abort path sets no event. It then blocks until the worker ends and throws
        /// if that takes longer than about 5.1 s.
        /// </summary>
        public void Abort()
        {
            if (mLogger.IsLoggingEnabledFor(LogLevel.Fine))
            {
                mLogger.LogAppend(new LoggingEvent(LogLevel.Fine, "+Abort"));
            }

            mStatus = RecordingStatus.Abort;
            mFromProcToCtrl.Write(0);
            mWaitEvents[(int)WaitHandleEvents.Abort].Set();

            WaitForWorker("RecordingControl.Abort()");
        }

        public void WaitForEvent(ICoreWaitObject waitForEventObject, int timeout)
        {
            mMasterDriver.WaitForEvent(waitForEventObject, timeout);
        }

        public void Wait(double sec)
        {
            mMasterDriver.Wait(sec);
        }

        public void WaitForRead(IRecordingDriver driver, int offset, int anyMask, int matchMask, int matchValue)
        {
            // Always throws.
            throw new NotImplementedException("WaitForRead is not supported.");
        }

        public void Synchronize()
        {
            mMasterDriver.Synchronize();
        }

        /// <summary>
        /// Allowed only while recording; the step goes to the progress register, with the master
        /// driver passed along with the value.
        /// </summary>
        public void RecordCurrentStep(int step)
        {
            if (!Record)
                throw new InternalApplicationException("To record the step, the recording control's Record property has to be true.");

            mRegCtrlStreamProgress.Write32(mMasterDriver, step);
        }

        /// <summary>
        /// The worker sets this register to -1 at the start of each pass, so a reading of -1 can be
        /// that reset value.
        /// </summary>
        public int ReadCurrentStep
        {
            get
            {
                return mRegCtrlStreamProgress.Read32();
            }
        }

        /// <summary>
        /// Invoked on the worker's pool thread, not on the thread that called Start.
        /// </summary>
        public delegate void PlaybackCompleteDelegate(CompleteStatus status);

        public PlaybackCompleteDelegate OnControlBufferPlaybackComplete { get; set; }

        /// <summary>
        /// Mirrors WaitHandleEvents member for member; the worker passes one of these to
        /// OnControlBufferPlaybackComplete at the end of every run.
        /// </summary>
        public enum CompleteStatus
        {
            NormalComplete,
            Abort,
            VisaTimeOut,
            VisaUnknown,
            ErrorUnknown,
            WaitTimeout
        }

        /// <summary>
        /// Sets both abort flags and gives the worker 100 ms to finish. If needed, it then logs and
        /// writes the general-purpose event status register before waiting 5 s more, and throws
        /// with context prefixed if the worker still has not ended. If no run has been started,
        /// mWorkerFinished is already signaled and this returns at once.
        /// </summary>
        protected void WaitForWorker(string context)
        {
            mAbortWorker = true;
            if (mActiveThreadPoolData != null)
            {
                mActiveThreadPoolData.mAbort = true;
            }

            // WorkerFinished is set by SendWorkerThread
            const int milliseconds = 100;
            if (!mWorkerFinished.WaitOne(milliseconds))
            {
                // if the event became not signaled try to read it
                if (mRegIntGpEventStatus != null)
                {
                    int RegIntGpEventStatusValue = mRegIntGpEventStatus.DriverRead();
                    mLogger.LogAppend(new LoggingEvent(LogLevel.Error, "Control stream worker thread not terminated ... IntGpEventStatus=0x{0:x}... Attempt kernel interrupt recovery", RegIntGpEventStatusValue));
                    mRegIntGpEventStatus.Value = unchecked((int)0x80000003); // Clear kernel event
                    mRegIntGpEventStatus.DriverWrite();
                }

                if (!mWorkerFinished.WaitOne(5000))
                {
                    var err = string.Format("{0}: Control stream worker thread not terminated.", context);
                    mLogger.LogAppend(new LoggingEvent(LogLevel.Error, err));
                    throw new InternalApplicationException(err);
                }
            }
        }

        /// <summary>
        /// Sends the buffer once per iteration and waits for the stream-status register to reach
        /// the buffer's complete value. Each outcome calls the completion delegate, and every
        /// outcome except abort sets its matching wait event. The finally block sets
        /// mWorkerFinished on all paths, exceptions included.
        /// </summary>
        private void SendWorkerThread(object o)
        {
            try
            {
                if (mLogger.IsLoggingEnabledFor(LogLevel.Debug))
                {
                    mLogger.LogAppend(new LoggingEvent(LogLevel.Debug, "+SendWorkerThread"));
                }

                ThreadPoolData tpd = (ThreadPoolData)o;
                // Both registers are reset to -1 before mWorkerStarted is set, so WaitUntilStarted
                // polls only after the reset.
                mRegCntrlStreamStatus.Write32(-1);
                mRegCtrlStreamProgress.Write32(-1);

                mWorkerStarted.Set();

                RecordingMasterDriver mdriver = mMasterDriver;
                IRecordingBuffer csb = tpd.mBuffer;
                int timeoutInMilliseconds = tpd.mTimeoutMillisec;

                // Clears an abort flag left by an earlier run's WaitForWorker; an abort requested
                // for this run is still seen through tpd.mAbort.
                mAbortWorker = false;
                mControlStreamEnable.Write(1);
                mFromProcToCtrl.Write(1);

                // Passes run 1 to n; if n is zero or less the body never runs and the run reports
                // NormalComplete at once.
                for (int i = 1; i <= tpd.mIterations; i++)
                {
                    mCurrentIteration = i;

                    if (i > 1)
                    {
                        mRegCntrlStreamStatus.Write32(-1);
                        mRegCtrlStreamProgress.Write32(-1);
                    }

                    if (mLogger.IsLoggingEnabledFor(LogLevel.Debug))
                    {
                        mLogger.LogAppend(new LoggingEvent(LogLevel.Debug,
                            "SendWorkerThread executing SendControlBuffer(buffer[{0}],...)",
                            tpd.mBuffer.BufferLength)
                            );
                    }

                    // The stopwatch starts before SendControlBuffer, so both the per-pass timeout
                    // and the backoff bands include the send time; a 12 ms send, for example,
                    // starts polling in the 1 ms sleep band.
                    var s = new Stopwatch();
                    s.Start();

                    try
                    {
                        mdriver.SendControlBuffer(tpd.mBuffer, timeoutInMilliseconds);
                    }
                    catch (VisaNS.VisaException e)
                    {
                        mLogger.LogAppend(new LoggingEvent(LogLevel.Error, "SendWorkerThread VISA Exception. Error code: {0}", e.ErrorCode));
                        // Each failure path clears this bit before calling the delegate and
                        // setting its event.
                        mFromProcToCtrl.Write(0);

                        // timeout
                        if (e.ErrorCode == -1073807339)
                        {
                            // The one error code checked here is reported as VisaTimeOut; every
                            // other VISA error is reported as VisaUnknown.
                            CallPlaybackCompleteDelegate(CompleteStatus.VisaTimeOut);
                            mWaitEvents[(int)WaitHandleEvents.VisaTimeOut].Set();
                        }
                            // other visadrv error
                        else
                        {
                            CallPlaybackCompleteDelegate(CompleteStatus.VisaUnknown);
                            mWaitEvents[(int)WaitHandleEvents.VisaUnknown].Set();
                        }

                        return;
                    }
                    catch (Exception e)
                    {
                        // Any non-VISA exception from the send lands here, and only its message is
                        // logged.
                        mLogger.LogAppend(new LoggingEvent(LogLevel.Error, "SendWorkerThread unknown exception: {0}", e.Message));
                        mFromProcToCtrl.Write(0);
                        CallPlaybackCompleteDelegate(CompleteStatus.ErrorUnknown);
                        mWaitEvents[(int)WaitHandleEvents.ErrorUnknown].Set();
                        return;
                    }

                    if (mLogger.IsLoggingEnabledFor(LogLevel.Debug))
                    {
                        mLogger.LogAppend(new LoggingEvent(LogLevel.Debug,
                            "SendWorkerThread finished SendControlBuffer(), checking for value: {0}",
                            csb.StreamCompleteValue)
                            );
                    }

                    // Abort and timeout are checked after each wait, so an abort is noticed within
                    // about one backoff step of at most 10 ms plus scheduling delay.
                    while (mRegCntrlStreamStatus.Read32() != csb.StreamCompleteValue)
                    {
                        double elapsed = s.ElapsedMilliseconds;
                        if (elapsed < 10.0)
                        {
                            // Backoff by time since the send started: under 10 ms it yields and
                            // spins about 250 µs, under 25 ms it sleeps 1 ms, and beyond that 10
                            // ms.
                            Thread.Sleep(0);
                            HiPerfTimer.BusyWait(250e-6);
                        }
                        else if (elapsed < 25.0)
                        {
                            Thread.Sleep(1);
                        }
                        else
                        {
                            Thread.Sleep(10);
                        }

                        // The abort exit writes no bit and sets no event; Abort and
                        // WaitUntilFinished's finally block handle both.
                        if (mAbortWorker || tpd.mAbort)
                        {
                            if (mLogger.IsLoggingEnabledFor(LogLevel.Debug))
                            {
                                mLogger.LogAppend(new LoggingEvent(LogLevel.Debug,
                                    "SendWorkerThread ({0}) exiting due to abort",
                                    csb.StreamCompleteValue)
                                    );
                            }

                            CallPlaybackCompleteDelegate(CompleteStatus.Abort);
                            return;
                        }

                        // The timeout applies to each pass, not to the whole run; with 3
                        // iterations and 1000 ms, for example, the run can last about 3 s without
                        // timing out.
                        if (s.ElapsedMilliseconds > timeoutInMilliseconds)
                        {
                            mLogger.LogAppend(new LoggingEvent(LogLevel.Error,
                                "SendWorkerThread exiting due playback timeout."));

                            mFromProcToCtrl.Write(0);
                            CallPlaybackCompleteDelegate(CompleteStatus.WaitTimeout);
                            mWaitEvents[(int)WaitHandleEvents.WaitTimeout].Set();
                            return;
                        }
                    }

                    // Checked again after the status matches, so an abort raised during the send
                    // or just as the pass completed stops the run before the next pass and reports
                    // Abort.
                    if (mAbortWorker || tpd.mAbort)
                    {
                        if (mLogger.IsLoggingEnabledFor(LogLevel.Debug))
                        {
                            mLogger.LogAppend(new LoggingEvent(LogLevel.Debug,
                                "SendWorkerThread ({0}) exiting due to abort",
                                csb.StreamCompleteValue)
                                );
                        }
                        CallPlaybackCompleteDelegate(CompleteStatus.Abort);
                        return;
                    }
                }

                // Reached only when every pass has reached the complete value.
                mFromProcToCtrl.Write(0);
                CallPlaybackCompleteDelegate(CompleteStatus.NormalComplete);
                mWaitEvents[(int)WaitHandleEvents.NormalComplete].Set();
            }
            finally
            {
                // Always set, even if the delegate or a register access throws, so WaitForWorker
                // and the next Start are not left blocked.
                mWorkerFinished.Set();

                if (mLogger.IsLoggingEnabledFor(LogLevel.Debug))
                {
                    mLogger.LogAppend(new LoggingEvent(LogLevel.Debug, "-SendWorkerThread"));
                }
            }
        }

        /// <summary>
        /// A zero-timeout poll that lets mStatus leave Playing when the worker has already signaled
        /// an outcome; an error outcome's exception propagates to the caller of Record or Start.
        /// </summary>
        private void UpdateStatus()
        {
            if (mStatus == RecordingStatus.Playing)
            {
                // mStatus will get updated to the correct values
                // if the recording control has completed, or if there was
                // a playback error.
                int currentIteration, currentStatus;
                WaitUntilFinished(0, out currentIteration, out currentStatus);
            }
        }
        private void CallPlaybackCompleteDelegate(CompleteStatus status)
        {
            // Runs on the worker thread, synchronously, before the matching wait event is set.
            if (OnControlBufferPlaybackComplete != null) OnControlBufferPlaybackComplete.Invoke(status);
        }

        #region Workers

        /// <summary>
        /// Per-run settings handed to the worker; mAbort gives each run its own abort flag, which
        /// WaitForWorker sets on the most recent run's instance.
        /// </summary>
        private class ThreadPoolData
        {
            internal IRecordingBuffer mBuffer;
            internal int mIterations;
            internal int mTimeoutMillisec;
            internal bool mAbort;
        }

        /// <summary>
        /// Member order defines the handle indices, and WaitAny's result is cast back to this enum;
        /// the constructor sizes the handle array from this enum, so a new member gets a handle
        /// automatically.
        /// </summary>
        protected enum WaitHandleEvents
        {
            NormalComplete,
            Abort,
            VisaTimeOut,
            VisaUnknown,
            ErrorUnknown,
            WaitTimeout
        }
        #endregion
    }
}
