namespace Keysight.ModularInstruments.Core.Board
{
    using System;
    using System.IO;
    using System.Text;
    using System.Threading;
    using Fpga;
    using Flash;
    using Module;
    using Register;
    using Keysight.ModularInstruments.Core.Utility;

    /// <summary>
    /// Board information for a NumberOne plugin - similar to a mezzanine but with some fundamental differences.
    /// </summary>
    public class BoardPlugIn : BoardSimplePlugIn
    {
        #region Private data

        /// <summary>
        /// Object to perform slug JTAG operations.
        /// </summary>
        private readonly SlugJTAG mSlugJtag;

        /// <summary>
        /// Override of the bit file which uses SlugJtag for operations
        /// </summary>
        private readonly FpgaBitFileJTAG mFpgaBitFileJtag;

        private readonly AbstractCoreModule mCommonModule;
        #endregion

        #region Construction

        /// <summary>
        /// Initializes a new instance of the <see cref="BoardPlugIn"/> class.
        /// </summary>
        /// <param name="boardInfoFiles">Non-volatile file system for board data.</param>
        /// <param name="flash">Direct access to flash for blank-FPGA reading.</param>
        /// <param name="bitFile">.bit file program-er routine.</param>
        /// <param name="blocksUsedForFpgaBitFile">Number of blocks used for the flash programming.</param>
        /// <param name="fpgaVersionMajor">Major revision bitfield.</param>
        /// <param name="fpgaVersionMinor">Minor revision bitfield.</param>
        /// <param name="fpgaVersionRev">Rev revision bitfield.</param>
        /// <param name="parent">Parent hardware object we reside in.</param>
        /// <param name="jtagEnable">Enables FPGA JTAG access.</param>
        /// <param name="refreshShadowCommand">The bit field that, once </param>
        /// <param name="refreshShadowBusy">The bit field that, until cleared by the FPGA, indicates </param>
        /// <param name="minimumFpgaVersion">Minimum supported FPGA version (Major, Minor, Rev).</param>
        /// <param name="boardVersionFormat">Specifies validation for the board version format.</param>
        /// <param name="jtagLoopPosition">Position in the JTAG loop (starting at 0).</param>
        /// <param name="jtagLoopLength">Length of the JTAG loop.</param>
        public BoardPlugIn(
            INonvolatileFileSystem boardInfoFiles, AbstractFlash flash, AbstractFpgaBitFile bitFile, uint blocksUsedForFpgaBitFile,
            IBitField fpgaVersionMajor, IBitField fpgaVersionMinor, IBitField fpgaVersionRev, ICoreModule parent,
            IBitField jtagEnable, IBitField refreshShadowCommand, IBitField refreshShadowBusy, string minimumFpgaVersion, BoardVersionFormats boardVersionFormat,
            int jtagLoopPosition, int jtagLoopLength)
            : base(
            boardInfoFiles, flash, blocksUsedForFpgaBitFile, fpgaVersionMajor, fpgaVersionMinor, fpgaVersionRev,
            parent, DataSwapping.Endian32bitSwap,
            new IBitField[] { refreshShadowCommand },
            new IBitField[] { refreshShadowBusy }, minimumFpgaVersion, boardVersionFormat)
        {
            // The JTAG object is created first because the bit-file wrapper and the FPGA ID read
            // below both use it. CreateSlugJtag relies on mParent already being set by the base
            // constructor.
            mSlugJtag = this.CreateSlugJtag(jtagEnable, jtagLoopPosition, jtagLoopLength);
            if (bitFile != null)
            {
                // When bitFile is null, the bit-file object already set up by the base class stays
                // in place.
                this.mFpgaBitFile = bitFile;
            }

            this.mFpgaBitFileJtag = this.CreateFpgaBitFileJtag(mSlugJtag);
            this.mCommonModule = parent as AbstractCoreModule;
            CommonFpga commonFpga = this.Fpgas[0] as CommonFpga;
            if (commonFpga != null)
            {
                try
                {
                    string lit = string.Empty;
                    // The ID read is attempted during construction; any JTAG failure marks the
                    // device ID as Unknown so that construction still succeeds.
                    commonFpga.DeviceID = mSlugJtag.FpgaIDCode(ref lit);
                }
                catch
                {
                    commonFpga.DeviceID = FpgaDeviceID.Unknown;
                }
            }
        }

        #endregion

        #region Properties

        /// <summary>
        /// Creates the FPGA objects appropriate to this board.
        /// </summary>
        /// <param name="fpgaVersionMajor">Major version field</param>
        /// <param name="fpgaVersionMinor">Minor version field</param>
        /// <param name="fpgaVersionRev">Rev version field</param>
        /// <param name="fpgaMinimumVersion">String representing minimum supported FPGA version.</param>
        /// <param name="fpgaBitFileDelegate">Provides the bit file structure</param>
        /// <returns>FPGA object(s)</returns>
        protected override ICoreFpga[] CreateFpgas(IBitField fpgaVersionMajor, IBitField fpgaVersionMinor, IBitField fpgaVersionRev, string fpgaMinimumVersion, AbstractFpgaBitFile fpgaBitFileDelegate)
        {
            return new ICoreFpga[] { new CommonFpga("FPGA", fpgaVersionMajor, fpgaVersionMinor, fpgaVersionRev, fpgaMinimumVersion, fpgaBitFileDelegate) };
        }

        /// <summary>
        /// Creates the JTAG interface object for communicating with the FPGA.
        /// </summary>
        /// <param name="jtagEnable">Bitfield which enables/disables the JTAG interface.</param>
        /// <param name="jtagLoopPosition">Position of this FPGA in the JTAG ring</param>
        /// <param name="jtagLoopLength">Length of the JTAG ring</param>
        /// <returns>SlugJTAG object</returns>
        protected virtual SlugJTAG CreateSlugJtag(IBitField jtagEnable, int jtagLoopPosition, int jtagLoopLength)
        {
            CommonReg comReg = this.mParent.RegManager as CommonReg;

            if (comReg == null)
            {
                throw new InternalApplicationException("RegManager must be a CommonReg");
            }

            return new SlugJTAG(
                    comReg.GetRegJtag(JtagReg.JtagTCK),
                    comReg.GetRegJtag(JtagReg.JtagTDI),
                    comReg.GetRegJtag(JtagReg.JtagTDO),
                    comReg.GetRegJtag(JtagReg.JtagTMS),
                    jtagEnable,
                    jtagLoopPosition,
                    jtagLoopLength);
        }

        /// <summary>
        /// Creates a bit file interface object which knows how to talk to the SlugJTAG object
        /// </summary>
        /// <param name="slugJtag">SLUG JTAG object used for communication.</param>
        /// <returns>A bit file interface which knows how to communicate through the SLUG as JTAG.</returns>
        protected virtual FpgaBitFileJTAG CreateFpgaBitFileJtag(SlugJTAG slugJtag)
        {
            return new FpgaBitFileJTAG(slugJtag);
        }

        /// <summary>
        /// Gets the SlugJtag JTAG interface object.
        /// </summary>
        public SlugJTAG SlugJtag
        {
            get { return this.mSlugJtag; }
        }

        public string TestJTAG()
        {
            StringBuilder output = new StringBuilder();

            output.Append(mSlugJtag.FpgaDoneBit ? "Done" : "Not done");
            output.Append(", Scan Delta: ");
            output.Append(mSlugJtag.TestScanDelta());

            return output.ToString();
        }

        /// <summary>
        /// Gets the FPGA-based bit-file programming routine.
        /// </summary>
        public FpgaBitFileJTAG FpgaBitFileJtag
        {
            get { return this.mFpgaBitFileJtag; }
        }

        /// <summary>
        /// Gets the board's hardware ID from the slug FPGA
        /// </summary>
        public BoardID_PlugIn SlugBoardID
        {
            get
            {
                int id = this.mSlugJtag.HardwareBoardID;
                // Without a core-module parent the hardware ID cannot be mapped, so the board
                // reports BoardID_Not_Recognized.
                return this.mCommonModule != null ? this.mCommonModule.ConvertHardwareIDToBoardID(id) : BoardID_PlugIn.BoardID_Not_Recognized;
            }
        }

        /// <summary>
        /// Gets the plug-in name based on the slug ID value
        /// </summary>
        public override string BoardModelName
        {
            get
            {
                int id = this.mSlugJtag.HardwareBoardID;
                return (this.mCommonModule != null ? this.mCommonModule.ConvertHardwareIDToBoardID(id) : BoardID_PlugIn.BoardID_Not_Recognized).ToString();
            }
        }

        #endregion

        #region Non-Public Interface

        /// <summary>
        /// Starts downloading a bit file into the flash via JTAG. 
        /// </summary>
        /// <param name="filePath">bit file coming from Xilinx which includes headers and the actual configuration image</param>
        /// <param name="progressFunc">Callback function which will be called with progress updates.</param>
        /// <param name="writeFinishedFunc">Callback function called once writing the .bit file is complete.</param>
        /// <remarks>
        /// Since we need to power cycle specify the FPGA we do that ourselves, rather than allowing the board to program the flash
        /// with the wrong flash page size and try to power cycle later.  
        /// </remarks>
        protected void WriteBitFileToFlashWithSlugTests(string filePath, BitFileWriteProgressDelegate progressFunc, BitFileWriteFinishedDelegate writeFinishedFunc)
        {
            this.WriteBitFileToFlashWithSlugTests(filePath, null, progressFunc, writeFinishedFunc, true);
        }

        /// <summary>
        /// Starts downloading a bit file into the flash via JTAG. 
        /// </summary>
        /// <param name="filePath">bit file coming from Xilinx which includes headers and the actual configuration image</param>
        /// <param name="boardTypeVersion">Board type to validate against</param>
        /// <param name="progressFunc">Callback function which will be called with progress updates.</param>
        /// <param name="writeFinishedFunc">Callback function called once writing the .bit file is complete.</param>
        /// <param name="validate">True to validate the bit file before programming, false to skip</param>
        public override void WriteBitFileToFlashWithValidate(string filePath, string boardTypeVersion, BitFileWriteProgressDelegate progressFunc, BitFileWriteFinishedDelegate writeFinishedFunc, bool validate)
        {
            this.WriteBitFileToFlashWithSlugTests(filePath, null, progressFunc, writeFinishedFunc, validate);
        }

        /// <summary>
        /// Starts downloading an FPGA .bit file into slug's flash via JTAG. 
        /// </summary>
        /// <param name="filePath">bit file coming from Xilinx which includes headers and the actual configuration image</param>
        /// <param name="flashWriter">Optional, provided when a test hook needs to be inserted</param>
        /// <param name="progressFunc">Callback function which will be called with progress updates.</param>
        /// <param name="writeFinishedFunc">Callback function called once writing the .bit file is complete.</param>
        /// <param name="validate">True to validate the bit file before programming, false to skip</param>
        /// <remarks>
        /// Since we may need to power cycle specify the FPGA we do that ourselves, rather than allowing the board to program the flash
        /// with the wrong flash page size and try to power cycle later.  
        /// </remarks>
        private void WriteBitFileToFlashWithSlugTests(string filePath, FlashWriter flashWriter, BitFileWriteProgressDelegate progressFunc, BitFileWriteFinishedDelegate writeFinishedFunc, bool validate)
        {
            ModuleErrors issuesFound = ModuleErrors.PlugInNotPresent;

            if (validate)
            {
                // A plug-in that is not present is always checked. The device and carrier mismatch
                // checks are added only when validating.
                issuesFound |= ModuleErrors.DeviceIdCreatedModuleMismatch | ModuleErrors.PlugInCarrierMismatch;
            }
            ModuleErrors initialMismatch = this.mParent.ValidateModule(this, issuesFound);

            string fileType;
            string version;
            string deviceType;
            string compatBoardType;
            string createdTimeStamp;
            int dataLength;

            BinaryReader fileStream = XilinxBitFile.OpenBitFileAsBinaryReader(filePath, this.mFpgaBitFile.IsFileInfoSupported, out fileType, out version, out deviceType, out compatBoardType, out createdTimeStamp, out dataLength);

            // Reading the header moves the stream; it is rewound so that BaseStream.Length below
            // measures the whole file. Only the length is used before the stream is closed.
            fileStream.BaseStream.Seek(0, SeekOrigin.Begin);

            if (this.mFpgaBitFile.IsFileInfoSupported)
            {
                string slugFpgaId = string.Empty;
                this.SlugJtag.FpgaIDCode(ref slugFpgaId);
                // 1) slugFpgaId gives you 0x636d7363, and 2) in the .bit file, fpgaId gives you only 0x03636d73 (notice the missing leading 0x0c - Xilinx specific),
                // so we need to strip off the leading '0x' from slugFpgaId before comparing to see if contained within the .bit file
                slugFpgaId = slugFpgaId.Substring(2);
                // 3) convert to lower case
                slugFpgaId = slugFpgaId.ToLower();
                if (validate && !deviceType.Contains(slugFpgaId))
                {
                    throw new BitFileProgrammingException(string.Format("Programming aborted. Fpga Type mismatch between .bit file({0}) and plug-in fpga({1})", deviceType, slugFpgaId));
                }
            }

            BoardSimplePlugIn.ThreadParameters parms;
            // An unconfigured FPGA cannot drive the flash directly, so that path first configures
            // it over JTAG; otherwise the file goes straight to flash.
            if ((initialMismatch & ModuleErrors.PlugInFpgaNotConfigured) != 0)
            {
                parms = new ThreadParameters(
                (int)fileStream.BaseStream.Length,
                flashWriter,
                progressFunc,
                writeFinishedFunc,
                filePath,
                this.WriteBitFileWithJTAGConfig_ThreadWorkingFunc,
                validate);
            }
            else
            {
                parms = new ThreadParameters(
                        (int)fileStream.BaseStream.Length,
                        flashWriter,
                        progressFunc,
                        writeFinishedFunc,
                        filePath,
                        this.WriteBitFileToFlashWithPowerCycle,
                        validate);
            }

            fileStream.Close();

            if (this.mAutoEvent == null)
            {
                this.mAutoEvent = new AutoResetEvent(false);
            }

            // The work runs on a pool thread, so this method returns at once. Progress and
            // completion come only through the callbacks.
            System.Threading.ThreadPool.QueueUserWorkItem(new WaitCallback(this.ThreadPoolCallbackWriteBitFile), parms);
        }

        /// <summary>
        /// Reprograms FPGA via JTAG in order to program a .bit file from scratch.
        /// </summary>
        /// <param name="parms">Specifies the flash-writer, .bit data, progress function, finished function, etc.</param>
        /// <remarks>
        /// This method will power cycle the module if needed.
        /// </remarks>
        private void WriteBitFileWithJTAGConfig_ThreadWorkingFunc(BoardSimplePlugIn.ThreadParameters parms)
        {
            string archiveFilePath = parms.FilePath;

            AtmelFlash atmelflash = this.mFpgaBitFile.Flash as AtmelFlash;
            if (atmelflash == null)
            {
                throw new ApplicationException("unexpected flash type.");
            }

            // The first JTAG configure loads the image into the FPGA so that the Atmel flash can
            // be reached and its page size checked.
            this.mFpgaBitFileJtag.ConfigFpga(archiveFilePath, parms.ProgressFunc, this.IntermediateStepFinishedFunc);

            this.WaitOnEvent(30, this.mFpgaBitFileJtag.Description);
            System.Threading.Thread.Sleep(1);

            if (this.mIntermediateError != null)
            {
                throw this.mIntermediateError;
            }

            // First configure must leave the FPGa in a codition so that the Atmel can be programmed.
            int boardDoneWaitMs = 0;
            const int kBOARD_DONE_POLL_INTERVAL = 100;
            const int kBOARD_DONE_WAIT_MAX = 10000;
            // Polls DONE every 100 ms for up to 10000 ms, which gives at most 100 polls before the
            // step fails.
            while ((boardDoneWaitMs < kBOARD_DONE_WAIT_MAX) && !this.mSlugJtag.FpgaDoneBit)
            {
                System.Threading.Thread.Sleep(kBOARD_DONE_POLL_INTERVAL);
                boardDoneWaitMs += kBOARD_DONE_POLL_INTERVAL;
            }

            if (!this.mSlugJtag.FpgaDoneBit)
            {
                throw new BitFileProgrammingException("Fpga Config cycle 1 via JTAG failed.");
            }

            // When the page size has to be changed, the board is power cycled and the FPGA
            // configured again before the flash is written.
            if (!atmelflash.PageSizeIs1024Bytes)
            {
                atmelflash.SetPageSizeTo1024Bytes();
                System.Threading.Thread.Sleep(1);

                if (!atmelflash.PageSizeIs1024Bytes)
                {
                    throw new BitFileProgrammingException("could not set slug flash page size to 1024 bytes.");
                }

                // Changing the page size needs a power cycle, so the path fails here if no
                // power-cycle delegate was given.
                if (this.PowerCyclePlugInDelegate != null)
                {
                    this.PowerCyclePlugInDelegate.Invoke(1000, 1500, parms.ProgressFunc);
                }
                else
                {
                    throw new InternalApplicationException("The Plugin can't power cycle the board because no delegate was provided.");
                }

                this.mFpgaBitFileJtag.ConfigFpga(archiveFilePath, parms.ProgressFunc, this.IntermediateStepFinishedFunc);

                this.WaitOnEvent(30, this.mFpgaBitFileJtag.Description);
                System.Threading.Thread.Sleep(1);

                if (this.mIntermediateError != null)
                {
                    throw this.mIntermediateError;
                }

                // Second configure must leave the FPGa in a codition to write the Atmel's PROM.
                boardDoneWaitMs = 0;
                while ((boardDoneWaitMs < kBOARD_DONE_WAIT_MAX) && !this.mSlugJtag.FpgaDoneBit)
                {
                    System.Threading.Thread.Sleep(kBOARD_DONE_POLL_INTERVAL);
                    boardDoneWaitMs += kBOARD_DONE_POLL_INTERVAL;
                }

                if (!this.mSlugJtag.FpgaDoneBit)
                {
                    throw new BitFileProgrammingException("Fpga Config cycle 1 via JTAG failed.");
                }

                if (!atmelflash.PageSizeIs1024Bytes)
                {
                    throw new BitFileProgrammingException("could not set slug flash page size to 1204 bytes.");
                }
            }

            // fast .bit download off the card should work now.
            this.WriteBitFileToFlashWithPowerCycle(parms);
        }

        protected override void WriteBitFileToFlashWithPowerCycle(BoardSimplePlugIn.ThreadParameters parms)
        {
            FlashWriter userSpecifiedFlashWriter = parms.OptionalUserSpecifiedFlashWriter;
            string archiveFilePath = parms.FilePath;

            if (userSpecifiedFlashWriter == null)
            {
                this.mFpgaBitFile.WriteBitFileToFlash(archiveFilePath, parms.ProgressFunc, this.IntermediateStepFinishedFunc);
            }
            else
            {
                this.mFpgaBitFile.WriteBitFileToFlash(archiveFilePath, userSpecifiedFlashWriter, parms.ProgressFunc, this.IntermediateStepFinishedFunc);
            }

            WaitOnEvent(12, "Writing .bit file to Plug-In flash");

            if (this.mIntermediateError != null)
            {
                throw this.mIntermediateError;
            }
            // Without a power-cycle delegate, the FPGA is reloaded with the JPROGRAM command. DONE
            // is checked every 500 ms for up to 5000 ms; the loop does not throw if DONE never
            // appears.
            if (PowerCyclePlugInDelegate == null)
            {
                this.mSlugJtag.ExecuteJPROGRAMcmd();
                for (int i = 0; i <= 5000; i += 100)
                {
                    parms.ProgressFunc("Reloading Fpga from new flash .bit file", i, 5000);
                    if ((i % 500) == 0 && this.mSlugJtag.FpgaDoneBit)
                    {
                        break;
                    }
                    System.Threading.Thread.Sleep(100);
                }
            }
            else
            {
                this.PowerCyclePlugInDelegate.Invoke(1000, 2500, parms.ProgressFunc);
            }

            if (parms.Validate)
            {
                // The full module check runs only after the FPGA has been reloaded from the new
                // image.
                mParent.ValidateModule(ModuleErrors.All);
            }
        }
        #endregion
    }
}
