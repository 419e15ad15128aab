#region #using Directives

using System;
using System.Diagnostics;
using System.Text;
using System.Threading;
using Keysight.ModularInstruments.Core.Register;
using Keysight.ModularInstruments.Core.Utility;
using Keysight.ModularInstruments.Core.Utility.Log;


#endregion

namespace Keysight.ModularInstruments.Core.Flash
{
    /// <summary>
    /// Base for flash access: subclasses issue the hardware commands, and this class adds busy
    /// polling, timeouts, size limits and read-back verification.
    /// </summary>
    public abstract class AbstractFlash
    {
        #region Protected Members

        Register.Buffer32 mFlashBuffer;
        #region protected members

        /// <summary>
        /// Sleep interval used once the polling time passes totalDelay_mS; see PollingDelayLoop.
        /// </summary>
        protected struct DelayTime
        {
            public DelayTime(int total, int delay)
            {
                totalDelay_mS = total;
                sleepDelay_ms = delay;
            }

            public int totalDelay_mS;
            public int sleepDelay_ms;
        }

        protected EndFlashDmaRead EndFlashDmaReadFunc;

        protected uint mBlockSize1Bytes;
        protected uint mBlockSize2Bytes;
        protected uint mBlockCount1;
        protected uint mBlockCount2;

        protected DelayTime[] mWriteDelayTimes;
        private int BUFF_SIZE_bytes;
        private readonly uint mFlashSizeBytes;
        #endregion
        protected readonly Stopwatch mTimer = new Stopwatch();
        protected readonly ILogger mLogger = LogManager.RootLogger;

        //used for verification of written data with log level == Finest
        protected byte[] mVerifyArray;
        #endregion

        #region abstract methods...

        public abstract void UniqueFlashID(out ulong id);
        protected abstract void UnLockBlock(int addressInBlock);
        protected abstract void LockBlock(int addressInBlock);
        protected abstract void EraseBlock(int addressInBlock);
        protected abstract void InitiateFlashWrite(int numBytesToWrite, int startingFlashAddr);
        protected abstract void InitiateFlashBufferRead(Int32 numBytesToRead, int nextFlashAddr);
        protected abstract void InitiateFlashDmaRead(Int32 numBytesToRead, int nextFlashAddr);
        #endregion // abstract methods...

        /// <param name="flashSizeInBytes">This parameter is only used to check that:
        /// numBlocks * blockSize == flashSize (if not the program will crash.</param>
        protected AbstractFlash(uint flashSizeInBytes, uint blockSize1, uint numBlocks1,
            uint blockSize2, uint numBlocks2, Register.Buffer32 flashBuf, Register.IBitField flashBusy,
            Register.IBitField flashError, Register.Buffer32 flashDmaBuf, bool supportsDma)
            : this(flashSizeInBytes, blockSize1, numBlocks1, blockSize2, numBlocks2)
        {
            // all these memebers should always be non null...
            if (flashBuf == null || flashBusy == null || flashError == null
                || (supportsDma && flashDmaBuf == null))
            {
                // flashDmaBuf may be null only when supportsDma is false.
                throw new InternalApplicationException(
                    "One or more parameters to AbstractFlash() are null");
            }

            FlashBuffer = flashBuf;
            FlashReadDmaBuffer = flashDmaBuf;
            SupportsDma = supportsDma;
            BusyBit = flashBusy;
            ErrorBit = flashError;
            if (ErrorBit != null)
            {
                ErrorBit.Write(1);
            }

            // The buffer size is taken from FlashBuffer and overrides the 2048 set by the chained
            // constructor.
            BUFF_SIZE_bytes = FlashBuffer.SizeInBytes;
        }

        protected AbstractFlash(uint flashSizeInBytes, uint blockSize1, uint numBlocks1,
            uint blockSize2, uint numBlocks2, int readWriteBufferSize)
        {
            // 10 / 1e6 s = 10 microseconds.
            BusyLatencyDelay = (double)10 / (double)1000000;

            LockBlockTimeout = 1 * 1000;
            UnlockBlockTimeout = 1 * 1000;
            EraseBlockTimeout = 5 * 1000;
            ReadBlockTimeout = 2 * 1000;
            WriteBlockTimeout = 2 * 1000;
            ReadUniqueIdTimeout = 2 * 1000;
            GeneralOperationTimeout = 1 * 1000;

            mBlockSize1Bytes = blockSize1;
            mBlockSize2Bytes = blockSize2;
            mBlockCount1 = numBlocks1;
            mBlockCount2 = numBlocks2;
            mFlashSizeBytes = flashSizeInBytes;

            ExtendedAddress = null; // start with no extended addressing...

            // a run time check of parameters...
            if ((mBlockSize1Bytes * mBlockCount1 + mBlockSize2Bytes * mBlockCount2) != mFlashSizeBytes)
            {
                throw new ApplicationException("Flash initialization error");
            }

            // Entries are checked in order, and the first entry whose total has been exceeded
            // wins, so the longest totals must come first: after 700 ms sleep 10 ms, after 575 ms
            // 25 ms, after 400 ms 50 ms.
            mWriteDelayTimes = new DelayTime[]
            {
                new DelayTime(700, 10),
                new DelayTime(575, 25),
                new DelayTime(400, 50)
            };

            BUFF_SIZE_bytes = readWriteBufferSize;
        }

        protected AbstractFlash(uint flashSizeInBytes, uint blockSize1, uint numBlocks1,
            uint blockSize2, uint numBlocks2)
            : this(flashSizeInBytes, blockSize1, numBlocks1, blockSize2, numBlocks2, 2048)
        {

        }
        public bool SupportsDma { get; set; }
        public IBitField BusyBit { get; set; }
        public IBitField ErrorBit { get; set; }

        public Register.Buffer32 FlashBuffer
        {
            get
            {
                return mFlashBuffer;
            }
            set
            {
                mFlashBuffer = value;
                // Keeps the read/write size limit in step with the buffer, so the buffer must not
                // be set to null.
                BUFF_SIZE_bytes = mFlashBuffer.SizeInBytes;
            }
        }
        public Register.Buffer32 FlashReadDmaBuffer { get; set; }
        public uint Block1Size { get { return mBlockSize1Bytes; } }
        public uint Block2Size { get { return mBlockSize2Bytes; } }
        public uint Block1Count { get { return mBlockCount1; } }
        public uint Block2Count { get { return mBlockCount2; } }
        public uint FlashSize { get { return mFlashSizeBytes; } }
        public uint FlashBufSize_Bytes { get { return (uint)BUFF_SIZE_bytes; } }

        /// <summary>
        /// This property is used to allow each instrument to dial in their own specific amount of -
        /// delay (following a BlockingFastPoll() until IsBusy() == false) to ensure that any -
        /// updated BusyBit's will have been synchronized to the busy bit Status register before -
        /// IsBusy() is called.
        /// Units is in seconds.  Default value is 1.0e-5 (10 microseconds).
        /// </summary>
        public Double BusyLatencyDelay { get; set; }

        public Int32 LockBlockTimeout { get; set; }
        public Int32 UnlockBlockTimeout { get; set; } 
        public Int32 EraseBlockTimeout { get; set; } 
        public Int32 ReadBlockTimeout { get; set; } 
        public Int32 WriteBlockTimeout { get; set; }
        public Int32 ReadUniqueIdTimeout { get; set; }
        public Int32 GeneralOperationTimeout { get; set; }

        internal bool SupportsDMA
        {
            get
            {
                return SupportsDma;
            }
        }

        #region extended addressing
        public IBitField ExtendedAddress { get; set; }
        public uint ExtendedAddressMask { get; set; }
        #endregion
        #region public methods...

        /// <summary>
        /// This method is designed to be called once and used for the -
        /// driver constructor code to initiate a polling loop for flash.
        /// 
        /// The use of repeated calls to BlockingFastPoll() is not supported.
        /// </summary>
        protected void BlockingFastPoll()
        {
            if (ErrorBit != null)
                ErrorBit.Read(); // implicit read on this property
            // Spins without sleeping until the busy bit clears, and has no timeout.
            while (IsBusy(true)) { }
            if (ErrorBit != null)
                ErrorBit.Read(); // implicit read on this property
        }

        public FlashMemRegion OpenRegion(UInt32 firstBlock, UInt32 numBlocks)
        {
            return new FlashMemRegion(firstBlock, numBlocks, this);
        }

        #endregion // public methods...

        #region protected methods...

        /// <summary>
        /// As this is a low sampling delay issue a loop and delay 1ms only (versus 10ms)
        /// </summary>
        protected virtual void PollingDelayLoop(int sleepDelay_mS, int maxDelay_mS,
            string exceptionString, DelayTime[] sleepArrayTimes = null)
        {
            // Waits so the status register can reflect a newly set busy bit before the first
            // check.
            if ((BusyLatencyDelay) > 0)
            {
                HiPerfTimer.BusyWait(BusyLatencyDelay);
            }
            if ((ErrorBit != null))
                ErrorBit.Read(); // implicit read on this property

            // we should always poll at least once after the busy bit has been deasserted for long enough to force -
            // the busy/error information to be updated in the Status_high and Status_low registers...

            if (IsBusy(false))
            {
                // Prevents Sleep(0) from spinning when a sleep table will supply later intervals.
                if (sleepDelay_mS == 0 && sleepArrayTimes != null)
                    sleepDelay_mS = 1;

                mTimer.Reset();
                mTimer.Start();

                do
                {
                    Thread.Sleep(sleepDelay_mS);

                    // stop waiting once the timer goes over the max delay...
                    // This is to prevent lockup in case of programming error or firmware/driver issue.
                    if (mTimer.ElapsedMilliseconds > maxDelay_mS)
                    {
                        //if the 'someone' knows that the firmware did not yet update status-low and -high register, it would prevent the 'do-while(IsBusy)' exit on time.
                        if (!IsBusy(false)) 
                            break;
                        // oops - tooo jong
                        throw new HardwareTimeoutException(
                            string.Format("{0}: {1} Elapsed time: {2:g3} sec", BusyBit.Name, exceptionString,
                            mTimer.Elapsed.TotalSeconds));

                    }

                    // The sleep table changes the interval only once enough time has passed;
                    // before that, the initial sleepDelay_mS is used.
                    if (sleepArrayTimes != null)
                    {
                        foreach (DelayTime dt in sleepArrayTimes)
                        {
                            if (mTimer.ElapsedMilliseconds > dt.totalDelay_mS)
                            {
                                sleepDelay_mS = dt.sleepDelay_ms;
                                break;
                            }
                        }
                    }

                } while ((IsBusy(true)));
            } // end first if and check when programming finished...

            if ((ErrorBit != null))
                ErrorBit.Read(); // implicit read on this property

        }

        internal void Verify32BitAlignment(uint flashAddress)
        {
            // Rejects any address whose low two bits are not zero, such as 0x1002.
            if ((flashAddress & 0x3) != 0)
            {
                throw new ApplicationException(
                    "starting read/write address to Flash memory must always be 32bit aligned");
            }
        }

        #region flash read/write

        internal void ReadFlashUsingDMA(byte[] buf, uint numBytesToRead, uint addressInFlashToReadFrom)
        {
            Verify32BitAlignment(addressInFlashToReadFrom);
            InitiateFlashDmaRead((Int32)numBytesToRead, (int)addressInFlashToReadFrom);

            FlashReadDmaBuffer.ReadFifo(buf, 0, (Int32)(numBytesToRead));

            if (null != EndFlashDmaReadFunc) EndFlashDmaReadFunc();
        }

        /// <exception cref="HardwareTimeoutException">Will throw a HardwareTimeoutException -
        /// will occur if the IsBusy() flag takes too long to pull low after the flash-write.</exception>
        public virtual void ReadFlashBuf(byte[] buf, uint index, uint numBytesToRead, uint addressInFlashToReadFrom)
        {
            Verify32BitAlignment(addressInFlashToReadFrom);
            // One buffered read can transfer at most FlashBufSize_Bytes bytes.
            if (numBytesToRead > BUFF_SIZE_bytes)
            {
                throw new ArgumentOutOfRangeException(
                    string.Format("Max Buffer Size for flash read is {0} bytes.", BUFF_SIZE_bytes));
            }
            // Initiate the flash read...
            InitiateFlashBufferRead((Int32)numBytesToRead, (Int32)addressInFlashToReadFrom);

            // Do a delay loop until the busy bit is set high indicating that the controller is busy and
            // not ready to accept the next command.
            PollingDelayLoop(0, ReadBlockTimeout, "Flash Block Read Timeout", null);
            // Buffer Read Next Flash Address Register value here-on is already incremented for us BY the FPGA

            FlashBuffer.Read(buf, (Int32)index, (Int32)numBytesToRead);
        }

        internal byte[] ReadFlashBuf(uint startingAddress, uint numBytesToRead)
        {
            byte[] buf = new byte[numBytesToRead];
            ReadFlashBuf(buf, 0, numBytesToRead, startingAddress);
            return buf;
        }

        /// <summary>
        /// Written data is read back and verified unless the session is simulated. Returns true if the data was flashed successfully, false otherwise.
        /// </summary>
        /// <returns>true if the data was flashed successfully, false otherwise</returns>
        /// <exception cref="HardwareTimeoutException">Will throw a HardwareTimeoutException -
        /// will occur if the IsBusy() flag takes too long to pull low after the flash-write.</exception>
        public virtual bool WriteFlashBuf(byte[] data, int arrayStartIndex, int numBytesToWrite,
            uint startingAddressOfFlashWrite)
        {
            Verify32BitAlignment(startingAddressOfFlashWrite);
            if (numBytesToWrite > BUFF_SIZE_bytes)
            {
                throw new ArgumentOutOfRangeException(
                    string.Format("Max Buffer Size for flash read is {0} bytes.", BUFF_SIZE_bytes));
            }
            if (mLogger.IsLoggingEnabledFor(LogLevel.Fine))
                mLogger.LogAppend(new LoggingEvent(LogLevel.Fine, string.Format("WriteFlashBuf(data[], {0}, {1}, 0x{2:x}",arrayStartIndex, numBytesToWrite, startingAddressOfFlashWrite)));
            // first write data into flash buffer...
            // Write the data into the write flash buffer...
            FlashBuffer.Write(data, arrayStartIndex, numBytesToWrite);

            // At Finest log level, the buffer contents are read back before programming.
            if (mLogger.IsLoggingEnabledFor(LogLevel.Finest))
            {
                if (mVerifyArray == null || mVerifyArray.Length < numBytesToWrite)
                    mVerifyArray = new byte[numBytesToWrite];

                FlashBuffer.Read(mVerifyArray, 0, numBytesToWrite);
            }

            // Initiates flash block programming sequence.
            InitiateFlashWrite(numBytesToWrite, (int)startingAddressOfFlashWrite);

            // Do a delay loop until the busy bit is set high indicating that the controller is busy and
            // not ready to accept the next command.
            PollingDelayLoop(0, WriteBlockTimeout, "Flash Block Program Timeout", null);           
            Boolean writeOk = true;
            // Read-back verification is skipped when there is no driver or session, or when the
            // session is simulated; writeOk then stays true.
            if ((FlashBuffer.Driver != null) && (FlashBuffer.Driver.ActiveSession != null) &&
                !FlashBuffer.Driver.ActiveSession.IsSimulated)
            {
                if (mVerifyArray == null || mVerifyArray.Length < numBytesToWrite)
                    mVerifyArray = new byte[numBytesToWrite];

                const Int32 MAX_FAILED_ATTEMPTS = 3;
                const int MS_DELAY = 20;
                // Up to 3 read-back attempts, 20 ms apart, allow for data that settles late; a
                // mismatch on every attempt returns false without throwing.
                for (Int32 failedAttempts = 0; failedAttempts < MAX_FAILED_ATTEMPTS; failedAttempts++)
                {
                    ReadFlashBuf(mVerifyArray, 0, (uint)numBytesToWrite, startingAddressOfFlashWrite);
                    writeOk = true;
                    for (Int32 i = 0; i < numBytesToWrite; i++)
                        if (mVerifyArray[i] != data[arrayStartIndex + i])
                        {
                            mLogger.LogAppend(new LoggingEvent(LogLevel.Error,
                                string.Format(
                                    "WriteFlashBuf() verify failed at index {0} (0x{1:x2} (actual) <> 0x{2:x2} (expected))",
                                    i, mVerifyArray[i], data[arrayStartIndex + i])));
                            StringBuilder sbExpected = new StringBuilder();
                            sbExpected.Append("Expected (hex): ");
                            StringBuilder sbActual = new StringBuilder();
                            sbActual.Append("Actual (hex):   ");
                            // Only the first 32 bytes of the block are logged, no matter where the
                            // mismatch is.
                            for (Int32 j = 0, n = Math.Min(32, numBytesToWrite); j < n; j++)
                            {
                                sbExpected.AppendFormat(" {0:x2},", data[arrayStartIndex + j]);
                                sbActual.AppendFormat(" {0:x2},", mVerifyArray[j]);
                            }
                            mLogger.LogAppend(new LoggingEvent(LogLevel.Error, "WriteFlashBuf() {0}",
                                sbExpected.ToString()));
                            mLogger.LogAppend(new LoggingEvent(LogLevel.Error, "WriteFlashBuf() {0}",
                                sbActual.ToString()));
                            writeOk = false;
                            break;
                        }
                    if (writeOk) break;
                    Thread.Sleep(MS_DELAY);
                }
            }            
            return writeOk;
        }

        /// <summary>
        /// Clears the 'ErrorBit'.
        /// </summary>
        /// <remarks>Because we keep the ErrorBit.Clear signal pulsed most of the time
        /// an error will be cleared in the same interval of time that the Error Bit is
        /// keeping ahold of the Busy bit (by keeking the hardware write enable -
        /// signal active).</remarks>
        internal void ClearErrorBit()
        {
            if (ErrorBit != null)
            {
                ErrorBit.Write(1);
                ErrorBit.Read(); // implicit read on this property
            }
        }

        /// <exception cref="HardwareTimeoutException">Will throw a
        /// HardwareTimeoutException if the busy-bit doesn't -
        /// not become de-asserted within a reasonable amount of time.</exception>
        protected void UnLockBlockAndWait(int addressInBlock)
        {
            UnLockBlock(addressInBlock);
            PollingDelayLoop(1, UnlockBlockTimeout, "Un-Locking Block", null);
        }

        /// <summary>
        /// A block must be unlocked before it can be erased; the erase polls from 100 ms and uses
        /// mWriteDelayTimes to change the interval.
        /// </summary>
        internal void EraseFlashBlockAndWait(int flashAddressInBlock, bool bReLock)
        {
            UnLockBlockAndWait(flashAddressInBlock);

            EraseBlock(flashAddressInBlock);
            PollingDelayLoop(100, EraseBlockTimeout, "Flash Block Erase Timeout", mWriteDelayTimes);

            if (bReLock)
            {
                LockBlockAndWait(flashAddressInBlock);
            }
        }

        internal void LockBlockAndWait(int NextFlashAddr)
        {
            LockBlock(NextFlashAddr);
            PollingDelayLoop(1, LockBlockTimeout, "Locking Block", null);
        }

        #endregion // flash read/write 

        protected void InitiateFlashBufferRead(UInt32 numByteToRead, UInt32 nextFlashAddr)
        {
            InitiateFlashBufferRead((Int32)numByteToRead, (Int32)nextFlashAddr);
        }
        protected void InitiateFlashDmaRead(UInt32 numByteToRead, UInt32 nextFlashAddr)
        {
            InitiateFlashDmaRead((Int32)numByteToRead, (Int32)nextFlashAddr);

        }
        #endregion // protected methods...

        /// <summary>
        /// Call to determine if the flash is busy or not...
        /// Higher level member functions call flash commands 
        /// </summary>
        /// <param name="suppressLogging">True if the IsBusy method should suppress logging mesages during execution.</param>
        protected virtual bool IsBusy(bool suppressLogging)
        {
            if (BusyBit == null)
                return false;

            if (suppressLogging)
            {
                // The logger's level is changed for every user of this logger, so the lock keeps
                // concurrent IsBusy calls from restoring the wrong level.
                lock (mLogger)
                {
                    LogLevel saveLevel = mLogger.LoggingLevel;
                    try
                    {
                        mLogger.LoggingLevel = LogLevel.Off;
                        // A busy result returns early; otherwise the bit is read a second time
                        // below, with logging back on.
                        if (BusyBit.Read() == 1) return true;
                    }
                    finally
                    {
                        mLogger.LoggingLevel = saveLevel;
                    }
                }
            }
            return BusyBit.Read() == 1;
        }

        /// <summary>
        /// Tests reading from extended flash memory. Returns an exception if either one
        /// of the implicitly specified extended flash address fails.         
        /// </summary>
        public Exception TestExtendedAddress(int[] addresses)
        {
            try
            {
                byte[] buffer = new byte[32];

                // try upper extended memory first
                ExtendedAddress.Value = addresses[0];
                ReadFlashBuf(buffer, 0, 4, 0);
                // extended memory was successfully read...
                ExtendedAddress.Value = 0;
                return null;

            }
            catch (Exception ex)
            {
                try
                {
                    byte[] buffer = new byte[32];

                    // now try the other extended flash memory                  
                    ExtendedAddress.Value = addresses[1];
                    ReadFlashBuf(buffer, 0, 4, 0);
                    ExtendedAddress.Value = 0;
                    // A failure on the first address but success on the second still returns an
                    // exception, meaning extended flash is disabled.
                    return
                        (new HardwareInitializationException(
                            string.Format(
                                "Error reading extended flash memory - extended flash will be disabled. {0}",
                                ex.Message)));
                }

                catch
                {
                    ExtendedAddress.Value = 0;
                    return
                        (new HardwareInitializationException(
                            string.Format(
                                "Error reading flash memory.  {0}",
                                ex.Message)));
                }
            }
        }
    }
}
