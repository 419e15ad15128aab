/*
 * Specializes the board base for carrier boards. Constructors pass straight through to the base,
 * the model name comes from the parent module's hardware model code, and a license store is read
 * and written as a file in the board's nonvolatile file system. The main work is the validating
 * bit-file write: it asks the parent module to validate and opens the bit file, reading its header
 * fields. It then checks FPGA type, board version and optionally FPGA source against those fields,
 * and only then hands the open reader to the FPGA bit-file object for writing.
 */
using System;
using System.IO;
using System.Linq;
using Keysight.ModularInstruments.Core.Flash;
using Keysight.ModularInstruments.Core.Module;
using Keysight.ModularInstruments.Core.Fpga;
using Keysight.ModularInstruments.Core.Register;
using Keysight.ModularInstruments.Core.Utility;

namespace Keysight.ModularInstruments.Core.Board
{
    /// <summary>
    /// Unlike the base, this class supplies BoardModelName and WriteBitFileToFlashWithValidate, so
    /// concrete carriers still need CreateFpgas when they use the bit-field constructors.
    /// </summary>
    public abstract class AbstractCarrier : AbstractBoard
    {
        #region Constructor

        /// <summary>
        /// Fixes the board version format to BoardVersionFormats.None.
        /// </summary>
        protected AbstractCarrier(   INonvolatileFileSystem boardInfoFiles
                                   , AbstractFlash flash
                                   , uint blocksUsedForFpgaBitFile
                                   , IBitField fpgaVersionMajor
                                   , IBitField fpgaVersionMinor
                                   , IBitField fpgaVersionRev
                                   , ICoreModule parent
                                   , string minimumFpgaVersion)
            : base(  boardInfoFiles
                   , flash
                   , blocksUsedForFpgaBitFile
                   , fpgaVersionMajor
                   , fpgaVersionMinor
                   , fpgaVersionRev
                   , parent
                   , minimumFpgaVersion
                   , BoardVersionFormats.None)
        { }

        protected AbstractCarrier(   INonvolatileFileSystem boardInfoFiles
                                   , AbstractFlash flash
                                   , uint blocksUsedForFpgaBitFile
                                   , IBitField fpgaVersionMajor
                                   , IBitField fpgaVersionMinor
                                   , IBitField fpgaVersionRev
                                   , ICoreModule parent
                                   , string minimumFpgaVersion
                                   , BoardVersionFormats boardVersionFormat)
            : base(  boardInfoFiles
                   , flash
                   , blocksUsedForFpgaBitFile
                   , fpgaVersionMajor
                   , fpgaVersionMinor
                   , fpgaVersionRev
                   , parent
                   , minimumFpgaVersion
                   , boardVersionFormat)
        { }

        protected AbstractCarrier(   INonvolatileFileSystem boardInfoFiles
                                   , AbstractFlash flash
                                   , AbstractFpgaBitFile fpgaBitFile
                                   , IBitField fpgaVersionMajor
                                   , IBitField fpgaVersionMinor
                                   , IBitField fpgaVersionRev
                                   , ICoreModule parent
                                   , string minimumFpgaVersion
                                   , BoardVersionFormats boardVersionFormat)
            : base(  boardInfoFiles
                   , flash
                   , fpgaBitFile
                   , fpgaVersionMajor
                   , fpgaVersionMinor
                   , fpgaVersionRev
                   , parent
                   , minimumFpgaVersion
                   , boardVersionFormat)
        { }


        /// <summary>
        /// Takes a ready FPGA array, so no CreateFpgas override is needed on this path.
        /// </summary>
        protected AbstractCarrier(ICoreFpga[] fpgas
                                  , INonvolatileFileSystem boardInfoFiles
                                  , AbstractFlash flash
                                  , ICoreModule parent
                                  , BoardVersionFormats boardVersionFormat)
            : base(  fpgas
                   , boardInfoFiles
                   , flash
                   , parent
                   , boardVersionFormat)
        { }

        #endregion Constructor

        #region Properties
        
        /// <summary>
        /// No caching: each get reads the whole license store file, and each set writes the given
        /// bytes back to the same file index.
        /// </summary>
        public byte[] LicenseStore { get { return this.FileSystem.ReadFileAsBinary(NonvolatileFileIndex.LicenseStore); } set { this.FileSystem.WriteFile(NonvolatileFileIndex.LicenseStore, value); } }
        #endregion Properties

        #region Methods
        /// <summary>
        /// Derived from hardware on every read, not stored.
        /// </summary>
        public override string BoardModelName
        {
            get 
            {
                string boardModelName;
                // The model code comes from the parent module's BAR0 session, so mParent must be
                // non-null.
                int boardIDcode = mParent.PxiSessionBAR0.ModelCode;
                // Only codes defined in ModuleNameDeviceID are accepted. Any other code throws
                // with the code in lowercase hex, so a code of 26 gives "0x1a".
                if(Enum.IsDefined(typeof(Module.ModuleNameDeviceID), boardIDcode))
                    boardModelName = ((Module.ModuleNameDeviceID)Module.ModuleNameDeviceID.ToObject(typeof(Module.ModuleNameDeviceID), boardIDcode)).ToString();
                else throw new BoardIDcodeNotRecognizedException(string.Format("0x{0:x}", boardIDcode));
                return boardModelName;
            }
        }

        public override void WriteBitFileToFlashWithValidate(string filePath, string boardTypeVersion
                                                           , BitFileWriteProgressDelegate progressFunc
                                                           , BitFileWriteFinishedDelegate writeFinishedFunc
                                                           , bool validate)
        {
            // Flag value handed to the parent as ModuleErrors when validation is requested.
            const int kCheckValidation = 0x21;

            string fileCarrierID, fileUserID, fileRevisionID, fileDate, fileTime;

            string fpgaType = string.Empty;
            ModuleErrors validationCheck = validate ? (ModuleErrors)kCheckValidation : ModuleErrors.None;
            // Module validation runs before the bit file is opened whether or not validate is set;
            // with validate false it is called with ModuleErrors.None.
            this.mParent.ValidateModule(validationCheck);

            int bitFileLength;
            // Opening the file also fills the carrier ID, user ID, revision ID, date, time and
            // length from the file header, depending on whether the bit-file object supports file
            // info.
            BinaryReader bitFileReader = XilinxBitFile.OpenBitFileAsBinaryReader(filePath,
                                                                                 this.mFpgaBitFile.IsFileInfoSupported,
                                                                                 out fileRevisionID,
                                                                                 out fileUserID,
                                                                                 out fileCarrierID, out fileDate, out fileTime,
                                                                                 out bitFileLength);
            // Rewinds the reader so the later flash write starts at the first byte of the file
            // rather than after the header that was just parsed.
            bitFileReader.BaseStream.Seek(0, SeekOrigin.Begin);

            // All three checks below apply only when the bit-file object supports file info;
            // otherwise the file is written after module validation alone.
            if (this.mFpgaBitFile.IsFileInfoSupported)
            {
                // The device ID enum name loses its first two characters and is lowercased, so a
                // name like k_Abc becomes abc, which must then occur in the file's carrier ID.
                fpgaType = this.FpgaDeviceID.ToString();
                fpgaType = fpgaType.Substring(2); // remove the "k_" part
                fpgaType = fpgaType.ToLower();
                if (fileCarrierID.Contains(fpgaType) == false)
                {
                    string msg = string.Format("Programming aborted. Fpga Type mismatch between .bit file({0}) and carrier fpga({1})", fileCarrierID, fpgaType);
                    // The reader is closed before each throw in this method so the file is not
                    // left open.
                    bitFileReader.Close();
                    throw new BitFileProgrammingException(msg);
                }
                // The board version check is skipped when either the caller's version or the
                // file's user ID is empty.
                if (string.IsNullOrEmpty(boardTypeVersion) == false && string.IsNullOrEmpty(fileUserID) == false)
                {
                    string boardTypeVersionFromUserId;
                    // Only the last character of the user ID, uppercased, selects the expected
                    // version: 0 gives C01, 1 and 2 both give C02, and 3 through 8 give C03
                    // through C08.
                    switch (fileUserID.ToUpper()[fileUserID.Length - 1])
                    {
                        case '0':
                            boardTypeVersionFromUserId = "C01";
                            break;
                        case '1':
                        case '2':
                            boardTypeVersionFromUserId = "C02";
                            break;
                        case '3':
                            boardTypeVersionFromUserId = "C03";
                            break;
                        case '4':
                            boardTypeVersionFromUserId = "C04";
                            break;
                        case '5':
                            boardTypeVersionFromUserId = "C05";
                            break;
                        case '6':
                            boardTypeVersionFromUserId = "C06";
                            break;
                        case '7':
                            boardTypeVersionFromUserId = "C07";
                            break;
                        case '8':
                            boardTypeVersionFromUserId = "C08";
                            break;
                        // An empty result skips the comparison below.
                        case 'F':
                            boardTypeVersionFromUserId = string.Empty; // unknown
                            break;
                        default:
                            // Any other last character yields a text that cannot equal a plain
                            // version such as C03, so a non-empty caller version then fails the
                            // check with this text in the message.
                            boardTypeVersionFromUserId = string.Format("C??, UserId={0}", fileUserID);
                            break;
                    }
                    // The comparison ignores case, so a caller version of c02 matches a user ID
                    // ending in 2.
                    if (string.IsNullOrEmpty(boardTypeVersionFromUserId) == false && boardTypeVersion.Equals(boardTypeVersionFromUserId, StringComparison.InvariantCultureIgnoreCase) == false)
                    {
                        bitFileReader.Close();
                        throw new BitFileProgrammingException(String.Format("The board version ({0}) does not match the board version specified by the FPGA bit file ({1})", boardTypeVersion, boardTypeVersionFromUserId));
                    }
                }
                if (validate)
                {
                    try
                    {
                        // The parent checks the revision ID read from the header, using the same
                        // validation flags that were passed to ValidateModule.
                        this.mParent.ValidateFpgaSource(fileRevisionID, validationCheck);
                    }
                    catch
                    {
                        bitFileReader.Close();
                        // Rethrows the original exception after closing the reader.
                        throw;
                    }
                }
            }
            // On success the open reader, positioned at the start, is handed to the bit-file
            // object along with both callbacks.
            mFpgaBitFile.WriteBitFileToFlash(bitFileReader, progressFunc, writeFinishedFunc);
        }
        #endregion Methods
    }
}
