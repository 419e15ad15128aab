/*
 * Drives an FPGA's JTAG port through hardware registers for clock count, TMS, TDI and read-back
 * TDO, plus a bit field that hands the port to software. Each operation is bracketed by
 * EnableJtagControl and DisableJtagControl, which both force Test-Logic-Reset. GotoTapState walks
 * the TAP state machine in software and emits the TMS bits, so mTapStateCurrent must match the
 * hardware. WriteJtagCmd loads BYPASS into every chained device except the one at
 * mJtagLoopPosition, and reads and writes add clocks for the other devices' bypass bits. Bitstream
 * loading spans InitalizeFpgaConfig, repeated BitArrayWrite calls and CompleteFpagConfiguration,
 * with one session open throughout.
 */
using System;
using System.IO;
using System.Globalization;
using System.Threading;
using Keysight.ModularInstruments.Core.Register;
using Keysight.ModularInstruments.Core.Utility;

namespace Keysight.ModularInstruments.Core.Fpga
{
    public class SlugJTAG 
    {
        //--------------------------------------------------------------
        //             Build Parameters (if needed)                    |          
        //--------------------------------------------------------------
        #region Build Parameters (if needed)
        #endregion Constants (if needed)

        //-------------------------------------------------
        //			  Constants (if needed)	 			|
        //-------------------------------------------------
        #region Constants
        private const bool GoTo_Exit1Dr_OnLastClock = true;
        private const bool StayInShiftStateOnAllClocks = false;
        /// <summary>
        /// Instruction-register opcodes shifted in by WriteJtagCmd and WriteIR.
        /// </summary>
        private enum JTAGcmd
        {
            NONE =              0,
            CFG_IN =            5,
            CFG_OUT =           4,
            IDCODE =            9,
            JPROGRAM =          11,
            JSTART =            12,
            JSHUTDOWN =         13,
            ISC_ENABLE =        16,
            ISC_DISABLE =       22,
            ISC_DNA =           48,
            SAMPLE_PRELOAD =    1,
            BYPASS =            63,
            /// <summary>
            /// IRWIDTH is not an opcode: it is the instruction length in bits, passed as numCmdBits
            /// or IRsizeInBits throughout.
            /// </summary>
            IRWIDTH =           6
        }
        /// <summary>
        /// Sets how a transfer is packed in the 32-bit registers. With right, clock k uses bit k,
        /// so the last of N clocks is bit N-1. With left, WriteJtagRegs sets bit 31 of the clock
        /// count and the last of N clocks is bit 32-N.
        /// </summary>
        private enum ShiftDirection
        {
            left = 0,
            right = 1
        }
        /// <summary>
        /// Several names alias one value, for example RESET and TLR are both 0, so comparisons and
        /// switch cases treat them as one state. The values 0 to 15 are the sixteen standard TAP
        /// states, DR states below 9 and IR states from 9 up.
        /// </summary>
        private enum TAPstate
        {
            RESET       = 0,
            TLR         = 0,
            RUNTEST     = 1,
            RTI         = 1,
            SelectDR    = 2,
            SELECTDR    = 2,
            CaptureDR   = 3,
            CAPTUREDR   = 3,
            ShiftDR     = 4,
            SHIFTDR     = 4, /* Same as ShiftDR */
            Exit1DR     = 5,
            EXIT1DR     = 5, /* Same as Exit1DR */
            PauseDR     = 6,
            Exit2DR     = 7,
            UpdateDR    = 8,
            UPDATEDR    = 8, /* Same as UpdateDR */
            SelectIR    = 9,
            SELECTIR    = 9, /* Same as SelectIR */
            IRSTATES    = 9, /* Same as SelectIR */
            CaptureIR   = 10,
            CAPTUREIR   = 10,
            ShiftIR     = 11,
            SHIFTIR     = 11, /* Same as ShiftIR */
            Exit1IR     = 12,
            EXIT1IR     = 12, /* Same as Exit1IR */
            PauseIR     = 13,
            Exit2IR     = 14,
            UpdateIR    = 15,
            UPDATEIR    = 15, /* Same as UpdateIR */
        }
        #endregion Constants

        //-------------------------------------------------
        //		Private Types and Enumerations 			|
        //-------------------------------------------------
        #region Enumerations
        #endregion Private Types and Enumerations

        #region Constructor / Destructor
        public SlugJTAG(	IRegister   jtagTCK,
                            IRegister   jtagTDI,
                            IRegister   jtagTDO,
                            IRegister   jtagTMS,
                            IBitField   jtagEnable,
                            int         jtagLoopPosition,
                            int         jtagLoopLength)
        {
            // The enable bit is cleared first so the port stays off until EnableJtagControl;
            // mTapStateCurrent keeps its default 0, which is RESET.
            mEnableJtagBitField = jtagEnable;
            mEnableJtagBitField.Write(0);
            mRegJTagNumTCKs     = jtagTCK;
            mRegJTagTDI         = jtagTDI;
            mRegJTagTDO         = jtagTDO;
            mRegJTagTMS         = jtagTMS; 
            m_ShiftDirection    = ShiftDirection.right;
            mJtagLoopPosition   = jtagLoopPosition;  
            mJtagLoopLength     = jtagLoopLength;  
        }
        #endregion Constructor / / Destructor

        //-----------------------------------------------
        //		    Private Methods (in alpha order)	|
        //-----------------------------------------------
        #region Static Helper Functions
        #endregion Static Helper Functions

        #region Private Methods (in alpha order)

        public int DiscoverLoopConfiguration(int maxDevices, ref int[] fpgaIds, ref int[] boardIds )
        {
            // Replaces both arrays and returns the number of devices that gave a non-zero ID. Any
            // exception yields arrays holding one zero and a return of 1, the same as when no
            // device answers.
            try
            {
                EnableJtagControl();

                // initially we only have access to the first board.
                // so load IDCODE into the IRs of all the other boards too
                mJtagLoopLength = 1;
                // With length 1 and position 0 the helpers add no bypass clocks and treat the
                // whole chain as one shift path, since its length is not yet known.
                mJtagLoopPosition = 0;
                GotoTapState( TAPstate.ShiftIR );
                // Each pass shifts 6 IDCODE bits with TMS 0 and stays in Shift-IR; WriteIR adds
                // one more with TMS on its last bit. Example: maxDevices 4 gives three passes plus
                // WriteIR, 24 clocks.
                for(int i = 1; i < maxDevices; i++)
                    WriteJtagRegs((int)JTAGcmd.IRWIDTH, 0, (int)JTAGcmd.IDCODE );

                WriteIR( (int)JTAGcmd.IDCODE , (int)JTAGcmd.IRWIDTH);
                GotoTapState( TAPstate.UpdateIR );
                GotoTapState( TAPstate.ShiftDR );

                int loopLength = 0;
                fpgaIds = new int[maxDevices];
                for(int i = 0; i < maxDevices; i++)
                {
                    // Only the last read raises TMS, so the maxDevices reads form one continuous
                    // shift.
                    bool lastClk = (i + 1 == maxDevices);
                    // A word that is zero after masking the top 4 bits is not counted.
                    fpgaIds[i]  = ReadJtagTDO(32, lastClk) & 0x0FFFFFFF;
                    if( fpgaIds[i] != 0)
                        ++loopLength;
                }
                // downsize fpga Ids if required
                if( loopLength < fpgaIds.Length )
                    Array.Resize( ref fpgaIds, loopLength );

                // now get board ID make now assumption of 1 or more board IDs
                // in a chain..  
                boardIds    = new int[loopLength];
                // Each position is now addressed on its own; HardwareBoardID opens and closes its
                // own session per call.
                mJtagLoopLength = loopLength;
                for (int i = 0; i < loopLength; i++) 
                {
                    mJtagLoopPosition = i;
                    boardIds [i] = this.HardwareBoardID;
                }                
                DisableJtagControl();

                // default to 1
                if( loopLength < 1)
                {
                    // The arrays become a single zero and 1 is returned, while mJtagLoopLength
                    // keeps the 0 set above.
                    boardIds = new int[1];
                    fpgaIds = new int[1];
                    loopLength = 1;
                }

                return loopLength;
            }
            catch
            {
                boardIds = new int[1];
                fpgaIds = new int[1];
                return 1;
            }
        }
        /// <summary>
        /// Compares 32 consecutive 32-bit boundary-scan reads, taken after SAMPLE_PRELOAD, with the
        /// previous call's. Returns "initial scan" the first time, "no change" when all match, else
        /// one entry per changed word, for example [3]=0x10|0x30 when word 3 went from 0x10 to
        /// 0x30.
        /// </summary>
        public string TestScanDelta()
        {
            // Query the TestScan Registers
            EnableJtagControl();
            WriteJtagCmd(JTAGcmd.SAMPLE_PRELOAD, (int)JTAGcmd.IRWIDTH, true);
            GotoTapState(TAPstate.ShiftDR);

            int[]  TestScan = new int[32];
            for(int i = 0; i < 32; i++)
                TestScan[i] = ReadJtagTDO( 32, false );
            // Every read above kept TMS low, so this step is what leaves Shift-DR.
            GotoTapState(TAPstate.Exit1DR);

            this.m_ShiftDirection = ShiftDirection.right;
            GotoTapState( TAPstate.RUNTEST );
            DisableJtagControl();

            // A null or differently sized previous scan counts as a first call; the new scan is
            // stored either way.
            if (mPreviousTestScan == null || mPreviousTestScan.Length != TestScan.Length)
            {
                mPreviousTestScan = TestScan;
                return "initial scan";
            }

            System.Text.StringBuilder stb = new System.Text.StringBuilder();
            for (int i = 0; i < TestScan.Length; i++)
            {
                if (TestScan[i] != mPreviousTestScan[i])
                    stb.AppendFormat("[{0}]=0x{1:x}|0x{2:x}, ", i, mPreviousTestScan[i], TestScan[i]);
            }
            mPreviousTestScan = TestScan;

            if (stb.Length != 0)
                return stb.ToString();

            return "no change";
        }
        #endregion Private Methods (in alpha order)

        //-----------------------------------------------
        //		    Private Data Members (m...)			|
        //-----------------------------------------------
        #region Private Data Members (m...)
        private readonly IRegister  mRegJTagTMS, mRegJTagTDI, mRegJTagTDO, mRegJTagNumTCKs;
        private readonly IBitField  mEnableJtagBitField;
        /// <summary>
        /// Software copy of the TAP state that GotoTapState plans from; WriteIR, RawReadJtagTDO,
        /// BitArrayWrite, EnableJtagControl and DisableJtagControl, which clock TMS themselves, set
        /// it to the state they reach.
        /// </summary>
        private TAPstate    mTapStateCurrent;
        /// <summary>
        /// Scratch for GotoTapState, reset on each call: bit n of mTMS is the TMS value for clock
        /// n.
        /// </summary>
        private int         mSize;              // number of bits in TMS Word
        private long        mTMS;               // The TMS word 
        private ShiftDirection m_ShiftDirection;// The shift direction

        // Defines the TAP ring topology 
        // example :  
        // before calling SlugJTAG : set length = 3, position = 1
        // within SlugJTAG commands are targeted to only position 1 by writing 0xff.. to the other positions
        // within analysis ock only data from position 1 is analyzed.
        private int         mJtagLoopLength, mJtagLoopPosition;

        // Test analysis
        private int[]       mPreviousTestScan;
        #endregion Private Data Members

        #region Private Methods - Bitstream configuration

        /// <summary>
        /// Loads IDCODE after a reset and keeps the low 28 bits of a 32-bit read. Throws when that
        /// is not a member of FpgaDeviceID; otherwise returns it and, only when fpgaDeviceID is
        /// non-null, replaces it with the member's name.
        /// </summary>
        internal FpgaDeviceID FpgaIDCode(ref string fpgaDeviceID)
        {
            EnableJtagControl();

            Type fpgaID = typeof(FpgaDeviceID);

            WriteJtagCmd(JTAGcmd.IDCODE, (int)JTAGcmd.IRWIDTH, true);
            GotoTapState(TAPstate.ShiftDR);
            int value = ReadJtagTDO(32);
            value &= (0x0FFFFFFF);			// ignore tapId(4 bits), only supports one device, so ignore mfgID (11 bits) //
            DisableJtagControl();

            // have a valid device on the JTAG port?
            if (!Enum.IsDefined(fpgaID, value))
            {
                throw new XilinxFpgaIDcodeNotRecognizedException(string.Format("0x{0:x}", value));
            }

            if (fpgaDeviceID != null)
                fpgaDeviceID = Enum.GetName(fpgaID, value);

            return (FpgaDeviceID)Enum.ToObject(fpgaID, value);
        }

        /// <summary>
        /// After JSHUTDOWN, moves from Update-IR to Run-Test/Idle; the 30 clocks with TMS 0 keep it
        /// there.
        /// </summary>
        internal void FpgaJShutdown()
        {
            // Query the CONFIG Reg
            EnableJtagControl();

            this.WriteJtagCmd(JTAGcmd.JSHUTDOWN, (int)JTAGcmd.IRWIDTH, true);

            GotoTapState(TAPstate.RUNTEST);
            this.WriteJtagRegs(30, 0);      // 30 extra clocks, this is just a side case where we didnt get JSHUTDOWN on the first JTAG transfer
            DisableJtagControl();
        }

        #region Helper Methods for JTAG
        /// <summary>
        /// True only when every bit of bitToTest is set in value.
        /// </summary>
        private bool BitTest(int value, int bitToTest)
        {
            if ((value & bitToTest) != bitToTest) return false;
            return true;
        }
        #endregion
        /// <summary>
        /// Shifts a 12-byte sequence in after CFG_IN, then loads CFG_OUT and returns the TDO
        /// register after a 16-bit read.
        /// </summary>
        internal int FpgaStatusReg
        {
            get
            {
                // Query the CONFIG Reg
                EnableJtagControl();
                WriteJtagCmd(JTAGcmd.CFG_IN, (int)JTAGcmd.IRWIDTH, false);
                GotoTapState(TAPstate.ShiftDR);

                // Set directly because BitArrayWrite writes only TDI for full words: bit 31, the
                // flag WriteJtagRegs sets for left shifting, plus 0x20 = 32 clocks, with no TMS
                // bit.
                mRegJTagNumTCKs.Write32(unchecked((int)0x80000020));
                mRegJTagTMS.Write32(0);
                this.m_ShiftDirection = ShiftDirection.left;
                // 12 bytes: two words go out as TDI-only writes, the third with TMS on its last
                // clock, ending in Exit1-DR.
                this.BitArrayWrite(new byte[] { 0xAA, 0x99, 0x55, 0x66, 
                                                0x29, 0x01, 0x20, 0x00, 
                                                0x20, 0x00, 0x20, 0x00}, true);

                // Right again because WriteJtagCmd's TAP moves are packed from bit 0. Without a
                // reset it walks from Exit1-DR through Update-DR, Select-DR, Select-IR and
                // Capture-IR to Shift-IR, TMS 1,1,1,0,0.
                this.m_ShiftDirection = ShiftDirection.right;
                this.WriteJtagCmd(JTAGcmd.CFG_OUT, (int)JTAGcmd.IRWIDTH, false);
                GotoTapState(TAPstate.ShiftDR);
                int value = ReadJtagTDO(16);
                GotoTapState(TAPstate.ShiftIR);
                
                DisableJtagControl();
				return value;
            }
        }

        /// <summary>
        /// Reads 570 bits after SAMPLE_PRELOAD. RawReadJtagTDO keeps only the final transfer: 570 =
        /// 17 x 32 + 26, so on a single device the word tested is the register after the last 26
        /// clocks, checked for bit 31.
        /// </summary>
        internal bool FpgaDoneBit
        {
            get
            {
                // Query the DONE status reg
                EnableJtagControl();
                WriteJtagCmd(JTAGcmd.SAMPLE_PRELOAD, (int)JTAGcmd.IRWIDTH, true);
                GotoTapState(TAPstate.ShiftDR);
                long value = ReadJtagTDO(570);

                this.m_ShiftDirection = ShiftDirection.right;
                GotoTapState(TAPstate.RUNTEST);                
                DisableJtagControl();

                return ((value & (long)0x80000000) == (long)0x80000000);
            }
        }

        /// <summary>
        /// Shifting BYPASS into the instruction registers shifts out what they held after
        /// Capture-IR; the TDO register is read right after, and bits 25 to 30 are returned as a
        /// 6-bit value.
        /// </summary>
        internal int FpgaIRCapture
        {
            get
            {
                // Get the current IR Capture value (last command issued)
                EnableJtagControl();

                GotoTapState(TAPstate.ShiftIR);  
                this.m_ShiftDirection = ShiftDirection.right;

                WriteJtagCmd( JTAGcmd.BYPASS, 6, false); 
                int returnValue = mRegJTagTDO.Read32();

                this.m_ShiftDirection = ShiftDirection.right;
                DisableJtagControl();

                returnValue = ((returnValue >> 25) & 0x3f);
                return returnValue;
            }
        }

        internal bool FpgaIRCaptureDoneBit
        {
            get
            {
                // 0x20 is the top bit of that 6-bit value, bit 30 of the TDO word (25 + 5).
                return ((this.FpgaIRCapture & 0x20) > 0);
            }
        }

        /// <summary>
        /// Reads 64 bits in two transfers, the first staying in Shift-DR and the second exiting to
        /// Exit1-DR. The first word fills bits 0-31 and the low 25 bits of the second fill bits
        /// 32-56, so at most 57 bits are set.
        /// </summary>
        internal long FpgaDeviceDNA
        {
            get
            {
                // Query the CONFIG Reg
                EnableJtagControl();
                WriteJtagCmd(JTAGcmd.ISC_ENABLE, (int)JTAGcmd.IRWIDTH, true);
                // No reset between the commands: Test-Logic-Reset would reset the instruction
                // register.
                WriteJtagCmd(JTAGcmd.ISC_DNA, (int)JTAGcmd.IRWIDTH, false);
                GotoTapState(TAPstate.ShiftDR);

                // The uint cast stops sign extension; otherwise a word with bit 31 set would put
                // ones in bits 32-63 before the second word is ORed in.
                long returnValue = (long)(uint)ReadJtagTDO(32, false);
                returnValue |= ((long)(ReadJtagTDO(32) & 0x01ffffff)) << 32;

                WriteJtagCmd(JTAGcmd.ISC_DISABLE, (int)JTAGcmd.IRWIDTH, true);
                DisableJtagControl();

                return returnValue;
            }
        }

        /// <summary>
        /// Builds a 4-bit ID from the final TDO transfer after SAMPLE_PRELOAD. On a single device
        /// 366 = 11 x 32 + 14, so only the word after the last 14 clocks is examined.
        /// </summary>
        internal int HardwareBoardID
        {
            get
            {             
                int returnValue = 0;

                // Sample the boundary scan for the board ID pins
                EnableJtagControl();
                
                WriteJtagCmd(JTAGcmd.SAMPLE_PRELOAD, (int)JTAGcmd.IRWIDTH, true);
                GotoTapState(TAPstate.ShiftDR);
                int value   = ReadJtagTDO(366);
                GotoTapState(TAPstate.RUNTEST);

                // Bit 22 gives 0x4, bit 25 gives 0x8, bit 28 gives 0x1 and bit 31 gives 0x2.
                // Example: bits 22 and 31 set yield 0x6.
                if (BitTest(value, 0x00400000)) returnValue |= 0x4;
                if (BitTest(value, 0x02000000)) returnValue |= 0x8;
                if (BitTest(value, 0x10000000)) returnValue |= 0x1;
                if (BitTest(value, unchecked((int)0x80000000))) returnValue |= 0x2;
                

                DisableJtagControl();

                return returnValue;
            }
        }

        /// <summary>
        /// Opens the bit file, checks its device name against the detected FPGA, then erases and
        /// prepares the device and passes the reader to WriteBitFileInThread with BitArrayWrite as
        /// writer and CompleteFpagConfiguration as cleanup.
        /// </summary>
        internal void ConfigXilinxFpgaWithBitFile(string filePath, BitFileWriteProgressDelegate progressFunc, BitFileWriteFinishedDelegate writeFinishedFunc)
        {
    
            // FpgaId, FPGA bitDevice (reported in bit file)
            string fromBitFpgaDeviceId, bitDevice, designName, designDate, designTime;
            int writeArrayLength;

            // throws XilinxFpgaIDcodeNotRecognizedException
            // throws ApplicationException -- file could not be opened
            BinaryReader bitReader = XilinxBitFile.OpenBitFileAsBinaryReader(
                                filePath, true,
                                out fromBitFpgaDeviceId, out designName, out bitDevice, 
                                out designDate, out designTime, out writeArrayLength);

            string fpgaIdCode  = String.Empty;  // FPGA (reported from the JTAG IDCODE command)
            FpgaDeviceID fpgaId = FpgaIDCode(ref fpgaIdCode);

            // bit device_type[JtagLoopPosition] to Fpga device code..
            // bit file should match device position where we will download sequentially..
            if (String.Compare(bitDevice, 0, 
                fpgaIdCode, 0, fpgaIdCode.Length, true, CultureInfo.InvariantCulture) != 0)
            {
                // Reached when the first fpgaIdCode.Length characters of bitDevice differ from the
                // detected name, ignoring case; a longer bitDevice with that prefix passes.
                throw new XilinxFpgaIDcodeNotRecognizedException(string.Format("Fpga ID code: 0x{0:x} does not match file device type of {1}", fpgaId, bitDevice));
            }

            // The port stays enabled from here until CompleteFpagConfiguration; another call on
            // this instance would first reset the TAP controller.
            InitalizeFpgaConfig();
            XilinxBitFile.WriteBitFileInThread(bitReader, DataSwapping.Endian32bitSwap,
                new BitArrayWriteDelegate(this.BitArrayWrite),
                new CleanupDelegate(this.CompleteFpagConfiguration), progressFunc, writeFinishedFunc, 
                "Config fpga over JTAG.");

        }
        
        internal void ExecuteJPROGRAMcmd()
        {
            EnableJtagControl();
            
            // the default instruction upon entry is the IDCODE, issue the JPROGRAM cmd
            WriteJtagCmd(JTAGcmd.JPROGRAM, (int)JTAGcmd.IRWIDTH, true);
            
            // return to a bypass state, if we dont do this the user can screw up the fpga by leaving the
            // JTAG in a non-valid IR register 
            DisableJtagControl(); 
        }

        /// <summary>
        /// Opens a session it does not close: JPROGRAM, 100 ms in Run-Test/Idle, CFG_IN, then
        /// Shift-DR with the registers preset to 32 left-shifted clocks and no TMS bit, which
        /// BitArrayWrite's TDI-only writes depend on.
        /// </summary>
        internal void InitalizeFpgaConfig()
        {
            EnableJtagControl();
            // clear the fpga devices, they will be in an unknown state when we start JTAG stuff
            WriteJtagCmd(JTAGcmd.JPROGRAM, (int)JTAGcmd.IRWIDTH, true);

            GotoTapState(TAPstate.RUNTEST);
            Thread.Sleep(100);  // without this the CFG_IN cmd is not accepted ...
            
            WriteJtagCmd(JTAGcmd.CFG_IN, (int)JTAGcmd.IRWIDTH, false);

            GotoTapState(TAPstate.ShiftDR);

            // write 32 bits of zeros clocked into right end
            int value = 0x20;

            value |= unchecked((int)0x80000000);     // Send TMS on the last clock cycle (goto Exit1DR)
            mRegJTagNumTCKs.Write32(value);
            mRegJTagTMS.Write32(0);
            
            // Write 64 bits of 0xff lsb clocked into left end
            this.m_ShiftDirection = ShiftDirection.left;
        }

        /// <summary>
        /// Shifting goes back to right for WriteJtagCmd's TAP moves. JSTART is loaded without a
        /// reset from the Exit1-DR left by the last BitArrayWrite. Then 30 TMS-0 clocks pass from
        /// Update-IR into Run-Test/Idle and stay there, and the finally block releases the port
        /// even if a write throws.
        /// </summary>
        internal void CompleteFpagConfiguration()
        {
            try
            {
                m_ShiftDirection = ShiftDirection.right;

                // Send JSTART and cycle clock 30 times
                WriteJtagCmd(JTAGcmd.JSTART, (int)JTAGcmd.IRWIDTH, false);
                WriteTMS(0, 30);
            }
            finally
            {
                DisableJtagControl();
            }
        }

        /// <summary>
        /// Sends bitstream as 32-bit TDI words, each int taking 4 bytes in the platform's byte
        /// order. Non-final chunks write TDI only and rely on the clock-count and TMS registers
        /// already preset. In the final chunk the tail is held back and sent with TMS on its last
        /// clock, leaving Exit1-DR.
        /// </summary>
        internal void BitArrayWrite(Byte[] bitArray, Boolean bLastArray)
        {
            int[] swap = new int[1];            // copy bitArray into an int value

            // JTAG writes are 4 bytes, so break the writes into 4 bytes for the TDI line
            int length = bitArray.Length;

            // iff last bitstream write 'JSTART' cmd and load the final bits
            // Note : the bitstreamfile has already been formatted with zeros and FE
            // These zeros are transmitted on this last jtag transfer...
            if (bLastArray)
            {
                // check that we dont have to pad the transfer with 0xff FAFF
                // array must be divisible by 4 bytes
                    if ((length & 0x03) == 00)
                        length -= 4;
                    else if ((length & 0x01) == 00)
                        length -= 2;
                    else
                        throw new ApplicationException("Bit Write array must be divisible by 2 or 4 bytes");
            }
                
            // For a final chunk length excludes the tail, 4 bytes for a multiple of 4 or else 2
            // when even. Example: 12 bytes loops over 0 and 4 and sends the word at 8 below; 10
            // bytes loops over 0 and 4 and sends a 2-byte tail at 8.
            int bitArrayPointer;
            for (bitArrayPointer = 0; bitArrayPointer < length ; bitArrayPointer += 4)
            {
                // Convert from a 32b array to a 32b int.  The fpga endian order must be swapped.
                Buffer.BlockCopy(bitArray, bitArrayPointer, swap, 0, 4);
                mRegJTagTDI.Write32(swap[0]);
            }

            if (bLastArray)
            {
                // Last set of 4b writes
                if (bitArrayPointer == (bitArray.Length - 4))
                {
                    Buffer.BlockCopy(bitArray, bitArrayPointer, swap, 0, 4);

                    // Position 0 has no bypass bits to cross, so TMS goes on the word's own last
                    // clock: bit 0 shifting left (32 - 32), bit 31 shifting right.
                    if ( mJtagLoopPosition == 0 )
                    {
                        if( this.m_ShiftDirection == ShiftDirection.left)
                            this.WriteJtagRegs(32, 0x01, swap[0]);
                        else
                            this.WriteJtagRegs(32, unchecked((int)0x80000000), swap[0]);
                    }
                    else
                    {
                        // Other positions send the word as a TDI-only write, then one extra TDI-0
                        // clock per device WriteJtagCmd placed in BYPASS below this position, TMS
                        // on the last. Example: position 2 left gives 2 clocks and 0x80000000 >>
                        // 1, bit 30 = 32 - 2.
                        mRegJTagTDI.Write32(swap[0]);
                        Int32 loopPosition = mJtagLoopPosition;
                        if( this.m_ShiftDirection == ShiftDirection.left)
                        {
                            UInt32 mask = (uint)0x80000000 >> (mJtagLoopPosition - 1);
                            this.WriteJtagRegs(loopPosition, (int)mask, 0x0);
                        }
                        else
                        {
                            int mask = 0x01 << (mJtagLoopPosition - 1);
                            this.WriteJtagRegs(loopPosition, mask, 0x0);
                        }
                    }
                }
                else
                {
                    // 16 data clocks plus one per lower position, TMS on the last. Example:
                    // position 1 left gives 17 clocks and 0x10000 >> 1 = 0x8000, bit 15 = 32 - 17;
                    // right gives 0x8000 << 1, bit 16 = 17 - 1.
                    Buffer.BlockCopy(bitArray, bitArrayPointer, swap, 0, 2);
                    int JTAGtckCount = (16 + mJtagLoopPosition) ;
                    if( this.m_ShiftDirection == ShiftDirection.left)
                    {
                        Int32 mask = (0x00010000 >> mJtagLoopPosition);
                        WriteJtagRegs(JTAGtckCount, mask, swap[0]);
                    }                        
                    else
                    {
                        Int32 mask = 0x00008000 << mJtagLoopPosition;
                        WriteJtagRegs(JTAGtckCount, mask, swap[0]);
                    }

                }

                mTapStateCurrent = TAPstate.Exit1DR;
            }
        }

        private void ApplyJtagRegs()
        {
            // Apply change to hw without using any buffers 
            mRegJTagNumTCKs.Apply(true);
            mRegJTagTMS.Apply(true);
            mRegJTagTDI.Apply(true);
        }
        /// <summary>
        /// Every TMS or TDI transfer except BitArrayWrite's TDI-only words and the direct preset
        /// writes goes through here; bit 31 of numClks is ORed in for left shifting.
        /// </summary>
        private void WriteJtagRegs(int numClks, int TMS, int TDI)
        {
            if( m_ShiftDirection == ShiftDirection.left)
                numClks |= unchecked((int)0x80000000);// -- trigger FPGA hardware to move between the states here ..

            // Apply the TDI/TMS, then numTCKs for data integrity
            mRegJTagNumTCKs.Value32 = numClks;
            mRegJTagTMS.Value32 = TMS;
            mRegJTagTDI.Value32 = TDI;
            ApplyJtagRegs();
        }

        internal void WriteJtagRegs(int numClks, int TMS)
        {
            WriteJtagRegs(numClks, TMS, 0);
        }

        private void WriteTMS(int TMSvalue, int numBits)
        {
            WriteJtagRegs(numBits, TMSvalue);
        }
        private void WriteTMS(int TMSvalue)
        {
            WriteTMS(TMSvalue, 1);
        }

        /// <summary>
        /// TMS rises on the last IR bit to reach Exit1-IR. Example: 6 bits gives 0x20 shifting
        /// right, or 1 &lt;&lt; 26 = 0x04000000 shifting left.
        /// </summary>
        private void WriteIR(int cmd, int IRsizeInBits)
        {
            Int32 TMS = 0x1;
            if (this.m_ShiftDirection == ShiftDirection.right)
            {
                for (int i = 1; i < IRsizeInBits; i++) TMS <<= 1;
            }
            else
            {
                for (int i = 1; i <= (32 - IRsizeInBits); i++) TMS <<= 1;
            }
            WriteJtagRegs(IRsizeInBits, TMS , cmd);
            mTapStateCurrent = TAPstate.Exit1IR;
        }

        private int ReadJtagTDO(int numClks)
        {
            return ReadJtagTDO(numClks, true);
        }
        /// <summary>
        /// Adds length - position - 1 clocks: length 3 gives 2 extra at position 0 and none at
        /// position 2.
        /// </summary>
        private int ReadJtagTDO(int numClks, bool bTransitionTo_Exit1Dr_OnLastClock)
        {
            int zeroFlops = (mJtagLoopLength - mJtagLoopPosition) - 1;
            return RawReadJtagTDO(numClks + zeroFlops, bTransitionTo_Exit1Dr_OnLastClock);
        }

        /// <summary>
        /// Returns only the TDO register after the last transfer. Up to 32 clocks are one transfer,
        /// TMS optionally high on the last. Longer reads first clock whole 32-clock blocks with TMS
        /// 0, staying in Shift-DR and discarding their data, then recurse on the remaining 1 to 32.
        /// </summary>
        private int RawReadJtagTDO(int numClks, bool bTransitionTo_Exit1Dr_OnLastClock)
        { 
            int returnValue;
            if (numClks <= 32)
            {
                int TMS = 0;
                if (bTransitionTo_Exit1Dr_OnLastClock)
                {
                    // TMS starts as a single set bit here, and the loops below move it to the
                    // last-clock position for the current shift direction.
                    TMS = 1;  // set bit, moved to the last clock for transition to Exit1DR
                    if (this.m_ShiftDirection == ShiftDirection.right)
                    {
                        for (int i = 1; i < numClks; i++) TMS <<= 1;
                    }
                    else
                    {
                        for (int i = 1; i <= (32 - numClks); i++) TMS <<= 1;
                    }
                }

                // fill the read register w/ TMS & TDO read request
                WriteTMS(TMS, numClks);
                if (bTransitionTo_Exit1Dr_OnLastClock) mTapStateCurrent = TAPstate.Exit1DR;
                // the hardware needs a short delay before the TDO register is read
                Thread.Sleep(1);
                returnValue =  mRegJTagTDO.Read32();              
                
            }
            else
            {
                // Example: 366 leaves 14, so eleven blocks then a 14-clock read; 64 leaves 0,
                // taken as 32, so one block then a 32-clock read.
                int clksLeft = numClks % 32;
                if (clksLeft == 0) clksLeft = 32;
                numClks -= clksLeft;

                for (; numClks > 0; numClks -= 32)
                {
                    WriteTMS(0, 32);
                }
                returnValue = RawReadJtagTDO(clksLeft, bTransitionTo_Exit1Dr_OnLastClock);                
            }
            return returnValue;
        }

        /// <summary>
        /// Loads cmd at mJtagLoopPosition and BYPASS elsewhere, shifting from the highest position
        /// down. Only position 0 goes through WriteIR, so TMS rises only on the final bit. Example:
        /// length 3, position 1 sends BYPASS, cmd, BYPASS. Update-IR then applies the instructions;
        /// without bTLR the move starts from the tracked state.
        /// </summary>
        private void WriteJtagCmd(JTAGcmd cmd, int numCmdBits, bool bTLR)
        {
            if (bTLR) GotoTapState(TAPstate.RESET);  
            GotoTapState(TAPstate.ShiftIR);  

            // for however many boards we need to write BYPASS (63) to all IRs except for the board
            // that we want to talk to, in which case is gets a command..
            for (int i = mJtagLoopLength - 1; i >= 0; i--)
            {
                JTAGcmd writeCmd = (i == mJtagLoopPosition ? cmd : JTAGcmd.BYPASS);
                if (i > 0)
                    WriteJtagRegs(numCmdBits, 0, (int)writeCmd);
                else
                    WriteIR((int)writeCmd, numCmdBits);
            }
            
            GotoTapState(TAPstate.UpdateIR);
        }
 
        /// <summary>
        /// Five TMS ones reach Test-Logic-Reset from any state, giving each session a known start.
        /// </summary>
        private void EnableJtagControl()
        {
            mEnableJtagBitField.Write(1);                
            WriteTMS(0x1F, 5);  // goto Test-Logic-Reset
            mTapStateCurrent = TAPstate.RESET;
        }

        /// <summary>
        /// Right shifting is restored for the next session, and the reset is clocked before the
        /// enable bit is cleared.
        /// </summary>
        private void DisableJtagControl()
        {
            this.m_ShiftDirection = ShiftDirection.right;
            WriteTMS(0x1F, 5);  // goto Test-Logic-Reset
            mTapStateCurrent = TAPstate.RESET;                 
            mEnableJtagBitField.Write(0);
        }
        #endregion

        #region name: LIFTED FROM XILINX tclDLL
            //             name: XSVFDllPort.cpp (April 2008)             |
            //             .jam and .xsvf virtual machine implementation  |
            //             For jam STAPL  Programming Version 2.3         |
            //             STAPL and .xsvf Player JTAG Hardware Interface |
        private void XSVFDBG_PRINTF(int i, string s)
        {
        }
        private void XSVFDBG_PRINTF1(int i, string s, TAPstate tapState)
        {
        }
        private void XSVFDBG_PRINTF2(int i, string s, int mSize, int mTMS)
        {
        }

        /*-----------------------------------------------------------------*/
        private void xsvfTmsTransition(long TMSbit) 
        {
            // Bit mSize of mTMS takes TMSbit, so bits are clocked in the order added.
            mTMS |= (TMSbit << mSize);
            mSize++;
        }

        /*-----------------------------------------------------------------*/
        private void GotoTapState(TAPstate tapStateTarget)
        {
            // Walks the standard TAP transitions from mTapStateCurrent to tapStateTarget one clock
            // at a time, then sends the sequence in one transfer. Example: RESET to ShiftIR gives
            // 0,1,1,0,0, so mTMS is 0x06 with mSize 5.
            mSize = 0;
            mTMS = 0L;

            // Depending on the target state, repeatedly shift the appropriate bits
            // out of TMS until the TAP Controller's state matches the target.

            /* Special case Reset */

            int returnValue = 0;
            // Reset ignores the tracked state: six TMS ones reach Test-Logic-Reset from anywhere.
            if (tapStateTarget == TAPstate.RESET /* Test-Logic-Reset */)
            {
                mTMS = (long)0x3f;
                mSize = 6;
                mTapStateCurrent = TAPstate.RESET;
                XSVFDBG_PRINTF (3, "   TMS Reset Sequence -> Test-Logic-Reset\n");
                XSVFDBG_PRINTF1(3, "   TAP State = %s\n",mTapStateCurrent);
            }
            else if (  (tapStateTarget != mTapStateCurrent) &&
               ( (  ( tapStateTarget == TAPstate.Exit2DR /* Exit2-DR       */ )&&
                  (mTapStateCurrent      != TAPstate.PauseDR) /* Pause-DR */ ) 
               ||
               (  ( tapStateTarget == TAPstate.Exit2IR /* Exit2-IR        */ ) &&
                  (mTapStateCurrent      != TAPstate.PauseIR) /* Pause-IR */ ) )
            )
            {
               // Exit2 states are accepted only from their Pause state; any other start throws
               // below.
               returnValue = -1;
            }
            else
            {
               // Staying in a Pause state: one TMS 1 moves to Exit2, and the loop walks on until
               // it returns to that Pause state.
               if (tapStateTarget == mTapStateCurrent)
               {
                  if (tapStateTarget == TAPstate.PauseDR /* Pause-DR */)
                  {
                     xsvfTmsTransition(1);
                     mTapStateCurrent = TAPstate.Exit2DR;
                     XSVFDBG_PRINTF1(3, "   TAP State = %s\n",mTapStateCurrent);
                  }
                  else if (tapStateTarget == TAPstate.PauseIR /* Pause-IR */)
                  {
                     xsvfTmsTransition(1);
                     mTapStateCurrent = TAPstate.Exit2IR;
                     XSVFDBG_PRINTF1(3, "   TAP State = %s\n",mTapStateCurrent);
                  }
               }

               /* Iteratively check the state transition map to get from */
               /* where we are to where we want to be.                   */
               while (tapStateTarget != mTapStateCurrent)
               {
                  switch (mTapStateCurrent)
                  {
                     case TAPstate.RESET: /* Test-Logic-Reset */            
                        xsvfTmsTransition(0);
                        mTapStateCurrent = TAPstate.RUNTEST;
                        break;
                     case TAPstate.RUNTEST: /* Run-Test/Idle */            
                        xsvfTmsTransition(1);
                        mTapStateCurrent = TAPstate.SelectDR;
                        break;
                     case TAPstate.SelectDR: /* Select-DR */              
                        if ((tapStateTarget == TAPstate.SelectIR ) ||
                            (tapStateTarget == TAPstate.CaptureIR) ||
                            (tapStateTarget == TAPstate.ShiftIR  ) ||
                            (tapStateTarget == TAPstate.Exit1IR  ) ||
                            (tapStateTarget == TAPstate.PauseIR  ) ||
                            (tapStateTarget == TAPstate.Exit2IR  ) ||
                            (tapStateTarget == TAPstate.UpdateIR ) )
                        {
                           xsvfTmsTransition(1);
                           mTapStateCurrent = TAPstate.SelectIR;                           
                        }
                        else
                        {
                           xsvfTmsTransition(0);
                           mTapStateCurrent = TAPstate.CaptureDR;
                        }
                        break;
                     case TAPstate.CaptureDR: /* Capture-DR */              
                        if (tapStateTarget == TAPstate.ShiftDR)
                        {
                           xsvfTmsTransition(0);
                           mTapStateCurrent = TAPstate.ShiftDR;
                        }
                        else
                        {
                           xsvfTmsTransition(1);
                           mTapStateCurrent = TAPstate.Exit1DR;
                        }
                        break;
                     case TAPstate.ShiftDR: /* Shift-DR */               
                        xsvfTmsTransition(1);
                        mTapStateCurrent = TAPstate.Exit1DR;
                        break;
                     case TAPstate.Exit1DR: /* Exit1-DR */               
                        if (tapStateTarget == TAPstate.PauseDR)
                        {
                           xsvfTmsTransition(0);
                           mTapStateCurrent = TAPstate.PauseDR;
                        }
                        else
                        {
                           xsvfTmsTransition(1);
                           mTapStateCurrent = TAPstate.UpdateDR;
                        }
                        break;
                     case TAPstate.PauseDR: /* Pause-DR */
                        xsvfTmsTransition(1);
                        mTapStateCurrent = TAPstate.Exit2DR;
                        break;
                     case TAPstate.Exit2DR: /* Exit2-DR */               
                        if (tapStateTarget == TAPstate.ShiftDR)
                        {
                           xsvfTmsTransition(0);
                           mTapStateCurrent = TAPstate.ShiftDR;
                        }
                        else
                        {
                           xsvfTmsTransition(1);
                           mTapStateCurrent = TAPstate.UpdateDR;
                        }
                        break;
                     case TAPstate.UpdateDR: /* Update-DR */         
                        if (tapStateTarget == TAPstate.RUNTEST)
                        {
                           xsvfTmsTransition(0);
                           mTapStateCurrent = TAPstate.RUNTEST;
                        }
                        else
                        {
                           xsvfTmsTransition(1);
                           mTapStateCurrent = TAPstate.SelectDR;
                        }
                        break;
                     case TAPstate.SelectIR: /* Select-IR */
                        xsvfTmsTransition(0);
                        mTapStateCurrent = TAPstate.CaptureIR;                        
                        break;
                     case TAPstate.CaptureIR: /* Capture-IR */
                        if (tapStateTarget == TAPstate.ShiftIR)
                        {
                           xsvfTmsTransition(0);
                           mTapStateCurrent = TAPstate.ShiftIR;
                        }
                        else
                        {
                           xsvfTmsTransition(1);
                           mTapStateCurrent = TAPstate.Exit1IR;
                        }
                        break;
                     case TAPstate.ShiftIR: /* Shift-IR */
                        xsvfTmsTransition(1);
                        mTapStateCurrent = TAPstate.Exit1IR;
                        break;
                     case TAPstate.Exit1IR: /* Exit1-IR */
                        if (tapStateTarget == TAPstate.PauseIR)
                        {
                           xsvfTmsTransition(0);
                           mTapStateCurrent = TAPstate.PauseIR;
                        }
                        else
                        {
                           xsvfTmsTransition(1);
                           mTapStateCurrent = TAPstate.UpdateIR;
                        }
                        break;
                     case TAPstate.PauseIR: /* Pause-IR */
                        xsvfTmsTransition(1);
                        mTapStateCurrent = TAPstate.Exit2IR;
                        break;
                     case TAPstate.Exit2IR: /* Exit2-IR */               
                        if (tapStateTarget == TAPstate.ShiftIR)
                        {
                           xsvfTmsTransition(0);
                           mTapStateCurrent = TAPstate.ShiftIR;
                        }
                        else
                        {
                           xsvfTmsTransition(1);
                           mTapStateCurrent = TAPstate.UpdateIR;
                        }
                        break;
                     case TAPstate.UpdateIR: /* Update-IR */         
                        if (tapStateTarget == TAPstate.RUNTEST)
                        {
                           xsvfTmsTransition(0);
                           mTapStateCurrent = TAPstate.RUNTEST;
                        }
                        else
                        {
                           xsvfTmsTransition(1);
                           mTapStateCurrent = TAPstate.SelectDR;
                        }
                        break;
                     default:
                        {
                            returnValue = -1;
                            mTapStateCurrent = tapStateTarget;
                        }                     
                        break;
                  }
                  XSVFDBG_PRINTF1(3, "   TAP State = %s\n", mTapStateCurrent);
               }  /* end tap transition while loop */

            } /* end check for single cycle tap moves   */
          
            XSVFDBG_PRINTF2(3, "  Shift TMS(%d)=%lx\n", mSize, (int)mTMS);
           
            if (returnValue != 0)
            {
                Type tap    = typeof(TAPstate);

                string strFromTo = string.Format("{0} -> {1}", Enum.GetName(tap, mTapStateCurrent ), Enum.GetName(tap, tapStateTarget));
                throw new ApplicationException("Invalid TAP state transition:" + strFromTo);
            }

            if (mSize > 0 ) 
            {
                // Write to the underlying Jtag registers
                WriteTMS( (int)mTMS, mSize);
            }
        }// GotoTapState

     #endregion
    }
}
