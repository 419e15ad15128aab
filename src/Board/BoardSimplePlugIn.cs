/*
 * Drives a plug-in board with one FPGA: it writes a bit file to flash on a thread-pool thread,
 * power cycles the plug-in through a register write, and refreshes register shadows.
 * WriteBitFileToFlashWithValidate packs its inputs into ThreadParameters and queues
 * ThreadPoolCallbackWriteBitFile, which runs WriteBitFileToFlashWithPowerCycle and reports through
 * the caller's finished callback. Inside that worker, the flash write signals completion through
 * IntermediateStepFinishedFunc, which stores any error in mIntermediateError and sets mAutoEvent,
 * while WaitOnEvent blocks on that event. After the power cycle, RegisterRefresh pulses the
 * refresh bits and polls the busy bits before the parent module is deactivated and reactivated.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Keysight.ModularInstruments.Core.Flash;
using Keysight.ModularInstruments.Core.Register;
using Keysight.ModularInstruments.Core.Fpga;
using Keysight.ModularInstruments.Core.Utility;
using System.Threading;
using Keysight.ModularInstruments.Core.Module;


namespace Keysight.ModularInstruments.Core.Board
{
    public class BoardSimplePlugIn : AbstractBoard
    {
        /// <summary>
        /// Created on the first WriteBitFileToFlashWithValidate call, so
        /// IntermediateStepFinishedFunc and WaitOnEvent need that call to have run first; being
        /// auto-reset, each Set releases one wait.
        /// </summary>
        protected AutoResetEvent mAutoEvent;
        /// <summary>
        /// Error from the last intermediate step, or null; overwritten by each
        /// IntermediateStepFinishedFunc call and checked right after WaitOnEvent returns.
        /// </summary>
        protected Exception mIntermediateError;


        /// <summary>
        /// Creates a BoardSimplePlugIn object
        /// </summary>
        public BoardSimplePlugIn(INonvolatileFileSystem boardInfoFiles, AbstractFlash flash, uint blocksUsedForFpgaBitFile,
            IBitField fpgaVersionMajor, IBitField fpgaVersionMinor, IBitField fpgaVersionRev, ICoreModule parent,
            DataSwapping dataSwapping, IBitField[] refreshShadowCommand, IBitField[] refreshShadowBusy, string minimumFpgaVersion, 
            BoardVersionFormats boardVersionFormat)
            : this(boardInfoFiles, flash, blocksUsedForFpgaBitFile, fpgaVersionMajor, fpgaVersionMinor, fpgaVersionRev, parent,
            dataSwapping, refreshShadowCommand, refreshShadowBusy, minimumFpgaVersion, boardVersionFormat, true)
        {
        }

        /// <summary>
        /// Creates a BoardSimplePlugIn object
        /// </summary>
        public BoardSimplePlugIn(INonvolatileFileSystem boardInfoFiles, AbstractFlash flash, uint blocksUsedForFpgaBitFile,
            IBitField fpgaVersionMajor, IBitField fpgaVersionMinor, IBitField fpgaVersionRev, ICoreModule parent,
            DataSwapping dataSwapping, IBitField[] refreshShadowCommand, IBitField[] refreshShadowBusy, string minimumFpgaVersion,
            BoardVersionFormats boardVersionFormat, bool isDualBootSupported)
            : base(boardInfoFiles, flash, new FpgaBitFileFlash(flash, blocksUsedForFpgaBitFile, dataSwapping, isDualBootSupported),
            fpgaVersionMajor, fpgaVersionMinor, fpgaVersionRev, parent, minimumFpgaVersion, boardVersionFormat)
        {
            // RegisterRefresh pulses the command fields and then polls the busy fields; either
            // array may be null, which skips that phase.
            RefreshRegisterShadow = refreshShadowCommand;
            RefreshShadowBusy = refreshShadowBusy;
        }

        /// <summary>
        /// Yields one FPGA, named "FPGA", built from the given version fields, minimum version and
        /// bit-file delegate.
        /// </summary>
        protected override ICoreFpga[] CreateFpgas(IBitField fpgaVersionMajor, IBitField fpgaVersionMinor, IBitField fpgaVersionRev, 
            string fpgaMinimumVersion, AbstractFpgaBitFile fpgaBitFileDelegate)
        {
            return new ICoreFpga[] { new CommonFpga("FPGA", fpgaVersionMajor, fpgaVersionMinor, fpgaVersionRev, fpgaMinimumVersion, fpgaBitFileDelegate) };
        }

        /// <summary>
        /// ThreadPoolCallbackWriteBitFile invokes this with the same ThreadParameters it received.
        /// </summary>
        protected delegate void WorkingFuncForThread(ThreadParameters parms);

        /// <summary>
        /// Bundles what the background write needs into the single state object that
        /// QueueUserWorkItem hands to its callback; every property is set once here.
        /// </summary>
        protected class ThreadParameters
        {
            public ThreadParameters(int fileSizeBytes, FlashWriter flashWriter, BitFileWriteProgressDelegate puf,
                BitFileWriteFinishedDelegate writeFinished, String filePath, WorkingFuncForThread workingFunc,
                bool validate)
            {
                // The full length of the bit file in bytes, reported to the finished callback
                // whether the write succeeds or fails.
                FileSizeBytes = fileSizeBytes;
                // A null writer selects the WriteBitFileToFlash overload without a FlashWriter;
                // WriteBitFileToFlashWithValidate always passes null.
                OptionalUserSpecifiedFlashWriter = flashWriter;
                ProgressFunc = puf;
                WriteFinishedFunc = writeFinished;
                FilePath = filePath;
                WorkingFunc = workingFunc;
                Validate = validate;
            }

            public int FileSizeBytes
            {
                get;
                private set;
            }

            public FlashWriter OptionalUserSpecifiedFlashWriter
            {
                get;
                private set;
            }

            public BitFileWriteProgressDelegate ProgressFunc
            {
                get;
                private set;
            }

            public BitFileWriteFinishedDelegate WriteFinishedFunc
            {
                get;
                private set;
            }

            public String FilePath
            {
                get;
                private set;
            }

            public WorkingFuncForThread WorkingFunc
            {
                get;
                private set;
            }

            public bool Validate
            {
                get;
                private set;
            }
        }

        /// <summary>
        /// Returns right after queuing the work, so success or failure reaches the caller only
        /// through writeFinishedFunc, called on a pool thread.
        /// </summary>
        public override void WriteBitFileToFlashWithValidate(string filePath, string boardTypeVersion,
            BitFileWriteProgressDelegate progressFunc, BitFileWriteFinishedDelegate writeFinishedFunc, bool validate)
        {
            string xilinxDesignName, fpgaModel, fpgaVersion, creationDate, creationTime;
            int bitstreamLength;

            ModuleErrors errors = ModuleErrors.None;
            mParent.ValidateModule(errors);

            // Get the necessary info from the file, to pass on to thread.
            var reader = XilinxBitFile.OpenBitFileAsBinaryReader(filePath, mFpgaBitFile.IsFileInfoSupported, out xilinxDesignName, out fpgaModel, out fpgaVersion,
                out creationDate, out creationTime, out bitstreamLength);
            reader.BaseStream.Seek(0, System.IO.SeekOrigin.Begin);
            // The file is opened here only for its header details and its length; the stream
            // length, not the bitstream length, becomes FileSizeBytes, and the worker gets only
            // the path.
            ThreadParameters parameters = new ThreadParameters((int)reader.BaseStream.Length, null, progressFunc, writeFinishedFunc,
                filePath, WriteBitFileToFlashWithPowerCycle, validate);
            reader.Close();

            if (mAutoEvent == null)
                mAutoEvent = new AutoResetEvent(false);

            // Queue the method.
            System.Threading.ThreadPool.QueueUserWorkItem(new WaitCallback(ThreadPoolCallbackWriteBitFile), parameters);
        }

        /// <summary>
        /// Reads the board ID from field 0 of RegFpgaVersion and asks the parent for a name; if the
        /// parent is not an AbstractCoreModule or the lookup throws, the name of
        /// BoardID_Not_Recognized is returned.
        /// </summary>
        public override string BoardModelName
        {
            get
            {
                int boardID = RegFpgaVersion.Fields[0].Read();
                var parent = mParent as AbstractCoreModule;
                string result = BoardID_PlugIn.BoardID_Not_Recognized.ToString();
                if (parent != null)
                {
                    try
                    {
                        result = parent.GetPluginBoardName(boardID);
                    }
                    catch { }
                }
                return result;
            }
        }

        /// <summary>
        /// Calls WriteFinishedFunc once per run, with the seconds measured by HiPerfTimer and
        /// either the caught exception or null, so a worker error goes to the caller instead of
        /// escaping the pool thread.
        /// </summary>
        protected virtual void ThreadPoolCallbackWriteBitFile(Object parameterObject)
        {
            var startTime = HiPerfTimer.TimeStamp;
            ThreadParameters parms = (ThreadParameters)parameterObject;
            try
            {
                parms.WorkingFunc(parms);
            }
            catch (System.Exception exception)
            {
                var endTime = HiPerfTimer.TimeStamp;
                var elapsedSec = HiPerfTimer.ElapsedTime(startTime, endTime);
                parms.WriteFinishedFunc(parms.FileSizeBytes, elapsedSec, exception);
                return;
            }
            var end = HiPerfTimer.TimeStamp;
            var elapsed = HiPerfTimer.ElapsedTime(startTime, end);
            parms.WriteFinishedFunc(parms.FileSizeBytes, elapsed, null);
        }

        /// <summary>
        /// Used as the finished callback of the flash write: it ignores the byte count and time,
        /// keeps only the error, and wakes the thread blocked in WaitOnEvent.
        /// </summary>
        protected void IntermediateStepFinishedFunc(int bytesProgrammed, double time, Exception ex)
        {
            mIntermediateError = ex;
            mAutoEvent.Set();
        }

        protected void WaitOnEvent(double timeToWaitSec, string errorString)
        {
            // Under 0.5 s the timeout is 1500 ms; from 0.5 to 2.5 s it is twice the wait, e.g. 1.0
            // s gives 2000 ms; above 2.5 s it is 1.5 times the wait, e.g. 30 s gives 45000 ms.
            double timeToWaitMillisec = timeToWaitSec * 2000.0;   // timeout is twice actual wait
            if (timeToWaitSec < 0.5)      // lower limit: 1.5 second
            {
                timeToWaitMillisec = 1500;
            }
            else if (timeToWaitSec > 2.5) // above 2.5 sec: timeout is 1.5 times actual wait
            {
                timeToWaitMillisec = timeToWaitSec * 1500.0;
            }

            if (!mAutoEvent.WaitOne((int)timeToWaitMillisec))
            {
                throw new HardwareTimeoutException(String.Format("Timeout after {0:g2} sec waiting for '{1}'", timeToWaitSec, errorString));
            }
        }

        /// <summary>
        /// Runs on the pool thread; every exception here, including a timeout, propagates to
        /// ThreadPoolCallbackWriteBitFile.
        /// </summary>
        protected virtual void WriteBitFileToFlashWithPowerCycle(ThreadParameters parms)
        {
            FlashWriter userFlashWriter = parms.OptionalUserSpecifiedFlashWriter;
            String filePath = parms.FilePath;

            // Write the FPGA Bit File
            if (userFlashWriter == null)
                mFpgaBitFile.WriteBitFileToFlash(filePath, parms.ProgressFunc, IntermediateStepFinishedFunc);
            else
                mFpgaBitFile.WriteBitFileToFlash(filePath, userFlashWriter, parms.ProgressFunc, IntermediateStepFinishedFunc);
            // The write signals completion through IntermediateStepFinishedFunc, so its error can
            // be checked only after this wait; a write that never signals makes this throw after
            // 45 s.
            WaitOnEvent(30.0, "Writing .bit file to Plug-In flash");
            if (mIntermediateError != null)
                throw mIntermediateError;

            // Power Cycle so that the new bit file is used
            if (PowerCyclePlugInDelegate != null)
                PowerCyclePlugInDelegate(10000, 5000, parms.ProgressFunc);
            else
                throw new InternalApplicationException("The Plug-In can't power cycle the board because no delegate was provided.");

            // Validate
            if (parms.Validate)
            {
                // Runs only after the power cycle, and only when the caller asked for validation.
                mParent.ValidateModule(ModuleErrors.All);
            }
        }

        ////// Special for PlugIns
        public IBitField[] RefreshRegisterShadow { get; private set; }
        public IBitField[] RefreshShadowBusy { get; private set; }

        /// <summary>
        /// Register Refreshing
        /// </summary>
        public override void RegisterRefresh()
        {
            // Each command field is set to 1 and applied in array order; with both arrays null the
            // method does nothing.
            if (RefreshRegisterShadow != null)
            {
                foreach (IBitField bitField in RefreshRegisterShadow)
                {
                    bitField.Value = 1;
                    bitField.Apply(false);
                }
            }

            // Polls until no busy field reads 1, yielding with Sleep(0) between passes; the
            // do-while checks at least once, and after more than 0.5 s of busy readings a
            // ModuleCommunicationException naming BoardInfo is thrown.
            if (RefreshShadowBusy != null)
            {
                HiPerfTimer.MarkTime();
                do
                {
                    bool stillBusy = false;
                    foreach (IBitField bitField in RefreshShadowBusy)
                    {
                        if (bitField.Read() == 1)
                            stillBusy = true;
                    }

                    if (!stillBusy)
                        return;

                    System.Threading.Thread.Sleep(0);
                } while (!(HiPerfTimer.ElapsedTime() > 0.5)); // Expect the process to finish shadow 'refreshing' within a half second
                StringBuilder errMsg = new StringBuilder();
                errMsg.AppendLine("PXIe module communications error: Register read failure.");
                errMsg.AppendLine(String.Format("Plugin Registers failed to update on {0} after .5 seconds.", this.BoardInfo));
                throw new ModuleCommunicationException(errMsg.ToString());
            }
        }

        // Special for plug-ins
        public IRegister RegFpgaVersion { get; set; }

        /// <summary>
        /// Power cyles the plugin by writing to the FPGA version register and sleeping for the given times.
        /// The bitFileWriteProgressFunc param does not need to be provided
        /// </summary>
        public override void PowerCyclePlugIn(int powerOffTimeMillisec, int delayAfterPowerOnMillisec, BitFileWriteProgressDelegate bitFileWriteProgressFunc)
        {
            // Without a read-write RegFpgaVersion there is no software power cycle, so the method
            // throws a message asking for a manual power cycle, before any waiting or progress
            // report.
            if (RegFpgaVersion == null || RegFpgaVersion.RegType != RegType.RW)
            {
                throw new Exception("You MUST POWER CYCLE THIS MODULE before proceeding!" + Environment.NewLine + Environment.NewLine +
                    "Failure to do so will leave this module in a non working condition." + Environment.NewLine +
                    "Power Cycling by hand is necessary because this module does not support software " +
                    "controlled power cycling of the plug-in board.");
            }

            // Each phase sleeps in slices of a sixth of the total: with 10000 and 5000 ms the
            // slice is 2500 ms, the first loop runs four times (reporting 0 to 7500) and the
            // second twice (0 and 2500), all against 15000.
            int totalTime = powerOffTimeMillisec + delayAfterPowerOnMillisec;
            int slopPerLoop = totalTime/6;
            int currentTime = 0;

            // Powers the plugin off
            do
            {
                Thread.Sleep(slopPerLoop);
                if (bitFileWriteProgressFunc != null)
                {
                    bitFileWriteProgressFunc("Restarting Plug-In.", currentTime, totalTime);
                }
                currentTime += slopPerLoop;
            } while (currentTime < powerOffTimeMillisec);

            // The fixed value is written only once the power-off time has been slept through; the
            // wait for the plug-in follows it.
            RegFpgaVersion.Write32(unchecked((int)0x87654321));
            // The counter restarts, so progress in this phase is reported from 0 again.
            currentTime = 0;

            // Waits for the plugin to power back on
            do
            {
                Thread.Sleep(slopPerLoop);
                if (bitFileWriteProgressFunc != null)
                {
                    bitFileWriteProgressFunc("Waiting for Plug-In.", currentTime, totalTime);
                }
                currentTime += slopPerLoop;
            } while (currentTime < delayAfterPowerOnMillisec);

            // MUST CALL AT END OF PROGRESS
            if (bitFileWriteProgressFunc != null)
            {
                // The loops never report current equal to total, so this final report marks the
                // end for the caller.
                bitFileWriteProgressFunc("Finished waiting for Plug-In.", totalTime, totalTime);
            }

            // handle internal updates of device
            RegisterRefresh();
            // RegisterRefresh can throw before the parent is touched; the parent is deactivated
            // and then reactivated, in that order.
            mParent.SetActive(false);
            mParent.SetActive(true);
        }

    } // end class
}
