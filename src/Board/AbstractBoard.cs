/*
 * Provides the shared base for a board that owns one or more FPGAs, a flash device, a nonvolatile
 * file system and board information. Constructors either build the FPGA array through the
 * overridable CreateFpgas factory or accept a ready array, then build the board info from the
 * first FPGA through CreateBoardInfo. Bit-file programming is routed to the board's
 * AbstractFpgaBitFile object. Power cycling is routed to a delegate that starts out null and must
 * be assigned before PowerCyclePlugIn is called.
 */
using System;
using Keysight.ModularInstruments.Core.Fpga;
using Keysight.ModularInstruments.Core.Register;
using Keysight.ModularInstruments.Core.Module;
using Keysight.ModularInstruments.Core.Flash;

namespace Keysight.ModularInstruments.Core.Board
{
    /// <summary>
    /// Derived boards must supply BoardModelName and WriteBitFileToFlashWithValidate, and must
    /// override CreateFpgas when they use the constructors that take FPGA version bit fields.
    /// </summary>
    public abstract class AbstractBoard : ICoreBoard, IBoard
    {
        /// <summary>
        /// These fields are assigned only by the constructors and are read by derived boards;
        /// nothing else in this class reassigns them.
        /// </summary>
        protected ICoreModule mParent = null;
        protected AbstractFlash mFlash = null;
        protected INonvolatileFileSystem mFileSystem = null;
        protected IBoardInfo mBoardInfo = null;
        protected AbstractFpgaBitFile mFpgaBitFile = null;

        #region Constructor

        /// <summary>
        /// Uses the default flash data swapping of BitReversing16Bits and no board version format,
        /// then continues through the chain that wraps the flash in an FpgaBitFileFlash.
        /// </summary>
        protected AbstractBoard(   INonvolatileFileSystem boardInfoFiles
                                 , AbstractFlash flash
                                 , uint blocksUsedForFpgaBitFile
                                 , IBitField fpgaVersionMajor
                                 , IBitField fpgaVersionMinor
                                 , IBitField fpgaVersionRev
                                 , ICoreModule parent
                                 , string minimumFpgaVersion)
            :
                    this(boardInfoFiles
                        , flash
                        , blocksUsedForFpgaBitFile
                        , fpgaVersionMajor
                        , fpgaVersionMinor
                        , fpgaVersionRev
                        , parent
                        , DataSwapping.BitReversing16Bits
                        , minimumFpgaVersion
                        , BoardVersionFormats.None)
        { }

        /// <summary>
        /// Same as the shorter overload, but lets the caller choose the board version format; flash
        /// data swapping still defaults to BitReversing16Bits.
        /// </summary>
        protected AbstractBoard(   INonvolatileFileSystem boardInfoFiles
                                 , AbstractFlash flash
                                 , uint blocksUsedForFpgaBitFile
                                 , IBitField fpgaVersionMajor
                                 , IBitField fpgaVersionMinor
                                 , IBitField fpgaVersionRev
                                 , ICoreModule parent
                                 , string minimumFpgaVersion
                                 , BoardVersionFormats boardVersionFormat)
            :
                    this(boardInfoFiles
                        , flash
                        , blocksUsedForFpgaBitFile
                        , fpgaVersionMajor
                        , fpgaVersionMinor
                        , fpgaVersionRev
                        , parent
                        , DataSwapping.BitReversing16Bits
                        , minimumFpgaVersion
                        , boardVersionFormat)
        { }

        /// <summary>
        /// Constructs a new AbstractBoard
        /// </summary>
        /// <param name="boardInfoFiles"></param>
        /// <param name="flash"></param>
        /// <param name="blocksUsedForFpgaBitFile"></param>
        /// <param name="fpgaVersionMajor"></param>
        /// <param name="fpgaVersionMinor"></param>
        /// <param name="fpgaVersionRev"></param>
        /// <param name="parent"></param>
        /// <param name="minimumFpgaVersion"></param>
        /// <param name="boardVersionFormat">The board version format class representing the in-memory and in-flash board version format of this board</param>
        protected AbstractBoard(   INonvolatileFileSystem boardInfoFiles
                                 , AbstractFlash flash
                                 , uint blocksUsedForFpgaBitFile
                                 , IBitField fpgaVersionMajor
                                 , IBitField fpgaVersionMinor
                                 , IBitField fpgaVersionRev
                                 , ICoreModule parent
                                 , DataSwapping flashDataSwapping
                                 , string minimumFpgaVersion
                                 , BoardVersionFormats boardVersionFormat)
            :
                    this(boardInfoFiles
                    , flash
                    , new FpgaBitFileFlash(flash, blocksUsedForFpgaBitFile, flashDataSwapping)
                    , fpgaVersionMajor
                    , fpgaVersionMinor
                    , fpgaVersionRev
                    , parent
                    , minimumFpgaVersion
                    , boardVersionFormat)
        { }

        /// <summary>
        /// All version-field constructors end here. CreateFpgas and CreateBoardInfo are virtual
        /// calls made during construction, so an override runs before the derived constructor body
        /// and cannot rely on fields that body sets.
        /// </summary>
        protected AbstractBoard(   INonvolatileFileSystem boardInfoFiles
                                 , AbstractFlash flash
                                 , AbstractFpgaBitFile fpgaBitFile
                                 , IBitField fpgaVersionMajor
                                 , IBitField fpgaVersionMinor
                                 , IBitField fpgaVersionRev
                                 , ICoreModule parent
                                 , string minimumFpgaVersion
                                 , BoardVersionFormats boardVersionFormat)
        {
            Name = string.Empty;
            // mFlash must be assigned before CreateBoardInfo runs, because the default
            // CreateBoardInfo passes mFlash to BoardInfo.
            mFlash = flash;
            mFileSystem = boardInfoFiles;
            this.PowerCyclePlugInDelegate = null;
            mFpgaBitFile = fpgaBitFile;
            mParent = parent;
            // Fpgas must be set before the next line, which reads Fpgas[0]; an empty array from
            // CreateFpgas makes that index throw.
            this.Fpgas = CreateFpgas(fpgaVersionMajor, fpgaVersionMinor, fpgaVersionRev, minimumFpgaVersion, fpgaBitFile);
            mBoardInfo = this.CreateBoardInfo(boardInfoFiles, this.Fpgas[0], boardVersionFormat);
        }

        /// <summary>
        /// Takes an FPGA array that is already built, so CreateFpgas is not called; the array must
        /// hold at least one FPGA because the board info is built from Fpgas[0].
        /// </summary>
        protected AbstractBoard(ICoreFpga[] fpgas
                                 , INonvolatileFileSystem boardInfoFiles
                                 , AbstractFlash flash
                                 , ICoreModule parent
                                 , BoardVersionFormats boardVersionFormat)
        {
            Name = string.Empty;
            this.Fpgas = fpgas;
            mFlash = flash;
            mFileSystem = boardInfoFiles;
            this.PowerCyclePlugInDelegate = null;
            // With no block count supplied, the bit-file object is created over the same flash
            // with zero blocks and no data swapping.
            mFpgaBitFile = new FpgaBitFileFlash(flash, 0, DataSwapping.None);
            mParent = parent;
            mBoardInfo = CreateBoardInfo(boardInfoFiles, this.Fpgas[0], boardVersionFormat);
        }

        #endregion Constructor

        #region Factory Methods

        /// <summary>
        /// Factory method to and creates an FPGA array. Subclasses can override this method to create an array with different
        /// types of FPGAs or multiple FPGAS
        /// </summary>
        /// <param name="fpgaVersionMajor"></param>
        /// <param name="fpgaVersionMinor"></param>
        /// <param name="fpgaVersionRev"></param>
        /// <param name="fpgaBitFileDelegate"></param>
        protected virtual ICoreFpga[] CreateFpgas(IBitField fpgaVersionMajor, IBitField fpgaVersionMinor, IBitField fpgaVersionRev, string fpgaMinimumVersion, AbstractFpgaBitFile fpgaBitFileDelegate)
        {
            // The base version throws, so any board built through the bit-field constructors fails
            // unless a subclass overrides this.
            throw new NotImplementedException("CreateFpgas must be overridden");
        }

        /// <summary>
        /// Factory method to create a board's BoardInfo class. Subclasses can override this method to create a different BoardInfo.
        /// </summary>
        /// <param name="boardInfoFiles"></param>
        /// <param name="fpga"></param>
        /// <param name="boardVersionFormat"></param>
        /// <returns>A new BoardInfo class instance</returns>
        protected virtual IBoardInfo CreateBoardInfo(INonvolatileFileSystem boardInfoFiles, ICoreFpga fpga, BoardVersionFormats boardVersionFormat)
        {
            // Reads mFlash, which the constructors set before calling this method.
            return new BoardInfo(boardInfoFiles, fpga, mFlash, boardVersionFormat);
        }

        #endregion Factory Methods

        #region ICoreBoard Members

        /// <summary>
        /// Read Only BoardInfo Property
        /// </summary>
        public IBoardInfo BoardInfo { get { return mBoardInfo; } }
        public INonvolatileFileSystem FileSystem { get { return mFileSystem; } }
        public AbstractFpgaBitFile FpgaBitFile { get { return this.mFpgaBitFile; } }
        /// <summary>
        /// Returns the flash held by the bit-file object rather than reading the mFlash field.
        /// </summary>
        public AbstractFlash Flash { get { return this.mFpgaBitFile.Flash; } }
        public ICoreFpga[] Fpgas { get; private set; }
        /// <summary>
        /// A null array counts as zero FPGAs.
        /// </summary>
        public int FpgaCount { get { if (this.Fpgas != null) return Fpgas.Length; return 0; } }
        /// <summary>
        /// Returns an empty string when the array is null or the index is out of range. For a board
        /// with two FPGAs, indexes 0 and 1 return names and index 2 returns empty.
        /// </summary>
        public string GetFpgaName(int index) { if (this.Fpgas != null) if (index >= 0 && index < this.Fpgas.Length) return this.Fpgas[index].Name; return string.Empty; }
        public abstract string BoardModelName { get; }

        /// <summary>
        /// A null flashWriter selects the bit-file overload that takes no writer; otherwise the
        /// writer is passed through along with both callbacks.
        /// </summary>
        protected virtual void WriteBitFileToFlash(string filePath, string boardTypeVersion, FlashWriter flashWriter, BitFileWriteProgressDelegate progressFunc, BitFileWriteFinishedDelegate writeFinishedFunc)
        {
            if (flashWriter == null)
                this.mFpgaBitFile.WriteBitFileToFlash(filePath, progressFunc, writeFinishedFunc);
            else
                this.mFpgaBitFile.WriteBitFileToFlash(filePath, flashWriter, progressFunc, writeFinishedFunc);
        }

        /// <summary>
        /// Passes a null writer, so the write goes through the bit-file object's writer-less
        /// overload.
        /// </summary>
        public virtual void WriteBitFileToFlash(string filePath, string boardTypeVersion, BitFileWriteProgressDelegate progressFunc, BitFileWriteFinishedDelegate writeFinishedFunc)
        {
            WriteBitFileToFlash(filePath, boardTypeVersion, null, progressFunc, writeFinishedFunc);
            
        }
    

        public abstract void WriteBitFileToFlashWithValidate(string filePath, string boardTypeVersion
                                                            , BitFileWriteProgressDelegate progressFunc
                                                            , BitFileWriteFinishedDelegate writeFinishedFunc
                                                            , bool validate);

        /// <summary>
        /// Reports FpgaDeviceID.INVALID when there are no FPGAs; otherwise only the first FPGA's
        /// device ID is reported, even on boards with several.
        /// </summary>
        public virtual FpgaDeviceID FpgaDeviceID
        {
            get
            {
                if (this.Fpgas == null || this.Fpgas.Length == 0) return FpgaDeviceID.INVALID;
                return Fpgas[0].DeviceID;
            }
        }

        /// <summary>
        /// The delegate is null after every constructor, so this throws NotImplementedException
        /// naming the board model until a caller or subclass assigns PowerCyclePlugInDelegate.
        /// </summary>
        public virtual void PowerCyclePlugIn(int  powerOffTimeMillisec, int delayAfterPowerOnMillisec, BitFileWriteProgressDelegate bitFileWriteProgressFunc)
        {
            if (this.PowerCyclePlugInDelegate == null)
                throw new NotImplementedException(string.Format("PowerCyclePlugIn() is not implemented in board '{0}'", this.BoardModelName));
            PowerCyclePlugInDelegate(powerOffTimeMillisec, delayAfterPowerOnMillisec, bitFileWriteProgressFunc);
        }

        /// <summary>
        /// Does nothing here; subclasses can override it.
        /// </summary>
        public virtual void RegisterRefresh() { }

        #endregion ICoreBoard Members

        /// <summary>
        /// The public setter lets the power-cycle behaviour be supplied from outside the board
        /// after construction.
        /// </summary>
        public PowerCyclePlugInDelegate PowerCyclePlugInDelegate{get; set;}

        /// <summary>
        /// Starts as an empty string; only this class or its subclasses can change it.
        /// </summary>
        public string Name { get; protected set; }
    }
}
