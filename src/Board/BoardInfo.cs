namespace Keysight.ModularInstruments.Core.Board
{
    using System;
    using System.Globalization;
    using Flash;
    using Keysight.ModularInstruments.Core.Utility;
    using Utility.Log;

    /// <summary>
    /// Implements a common functionality for reading/writing fields in the EEPROM of the hardware
    /// </summary>
    /// <remarks>
    /// The EEPROM contains a map of fields which are at specific addresses.  This class works with a nonvolatile file system
    /// to delegate the read/write.  However higher-level access is supported here for commonly used fields.
    /// </remarks>
    public class BoardInfo : IBoardInfo
    {
        #region Private Data

        /// <summary>
        /// byte [] information such as board version, notes, etc.
        /// </summary>
        protected readonly INonvolatileFileSystem mFlashInfoFiles;

        /// <summary>
        /// Object which reads flash directly so that the device can be identified, even if the FPGA isn't ready.
        /// </summary>
        private readonly AbstractFlash mFlash;

        /// <summary>
        /// An object used to retrieve version info from the FPGA.
        /// </summary>
        private readonly ICoreFpga mFpga;

        /// <summary>
        /// This caches the board version the first time we read it from flash.  
        /// This mechanism assumes that once the board is programmed, nothing 
        /// will change the value in flash (it can still be read directly from flash).
        /// </summary>
        private string mCachedBoardVersion;

        /// <summary>
        /// This caches the BoardSerialNumber the first time we read it.
        /// </summary>
        private string mCachedSerialNumber;

        /// <summary>
        /// This caches the ModuleSerialNumber the first time we read it. 
        /// </summary>
        private string mCachedModuleSerialNumber;

        /// <summary>
        /// This caches the notes the first time we read it.  
        /// </summary>
        private string mCachedNotes;

        /// <summary>
        /// This caches the max temperature the first time we read it.  
        /// </summary>
        private string mCachedMaximumTemperature;

        /// <summary>
        /// This caches the model number backup the first time we read it.  
        /// </summary>
        private string mCachedModelNumberBackup;

        /// <summary>
        /// Fallback for MaximumTemperature when the flash value is missing or does not parse, and
        /// the floor ResetMaximumTemperature writes back; the constructor copies it into
        /// DefaultMaximumTemperature, which callers may override.
        /// </summary>
        private const int DEFAULT_MAX_RECORDED_TEMPERATURE = 55; // Keep this at 55

        // We have several modules hitting this temperature value that cannot be identified
        // by serial number due to flash/eeprom reads speed.  These modules will return -20-ish 
        // as the max temp.  Both of these constants will have to be adjusted accordingly anytime
        // a new model with an operating range of < -20 degrees would be introduced, most likely
        // a chassis.
        private const int DEFAULT_MIN_VALID_TEMPERATURE = -20; // and keep this at -20
        /// <summary>
        /// IsTemperatureValid accepts -20 through 120 inclusive; the setter silently drops any
        /// value outside that range, so a reading of -25 or 121 is never stored.
        /// </summary>
        private const int DEFAULT_MAX_VALID_TEMPERATURE = 120;  // and keep this at 120
        #endregion

        #region Construction

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="flashInfoFiles">A nonvolatile file object which stores info in flash memory.</param>
        /// <param name="fpga">An fpga through which we can read various version info.</param>
        /// <param name="flash">An object which can access flash directly if the FPGA isn't ready.</param>
        public BoardInfo(INonvolatileFileSystem flashInfoFiles, ICoreFpga fpga, AbstractFlash flash)
            : this(flashInfoFiles, fpga, flash, BoardVersionFormats.None)
        {
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="flashInfoFiles">A nonvolatile file object which stores info in flash memory.</param>
        /// <param name="fpga">An fpga through which we can read various version info.</param>
        /// <param name="flash">An object which can access flash directly if the FPGA isn't ready.</param>
        /// <param name="boardVersionFormat">Specifies validation for the board version format.</param>
        public BoardInfo(INonvolatileFileSystem flashInfoFiles, ICoreFpga fpga, AbstractFlash flash, BoardVersionFormats boardVersionFormat)
        {
            // Must be set before anything reads MaximumTemperature, because the getter falls back
            // to this value when flash holds no parsable integer.
            this.DefaultMaximumTemperature = DEFAULT_MAX_RECORDED_TEMPERATURE;
            this.BoardVersionFormat = boardVersionFormat;
            mFlashInfoFiles = flashInfoFiles;
            mFlash = flash;
            mFpga = fpga;

            // After the Clear call all of the tests would pass because Pending == original.  
            // However doing this gets tests further along when we're trying to test validation since
            // Pending configurably becomes different than the original values.
            this.PendingBoardVersion = string.Empty;
            // Pending values start empty rather than null so that Validate can take their Length
            // before Clear has run.
            this.PendingModelNumberBackup = string.Empty;
            this.PendingNotes = string.Empty;
            this.PendingSerialNumber = string.Empty;
        }
        #endregion

        #region Public Interface

        /// <summary>
        /// This resets all of the "Pending" properties back to the original values of the hardware.
        /// </summary>
        public virtual void Clear()
        {
            // A mezzanine is built with null version fields, so an FPGA object may be absent here;
            // Clear must still work without one.
            if (mFpga != null)
            {
                mFpga.Clear();
            }

            // For each of the properties below, we check to see if it's included.  Some cards
            // don't include all properties. for example a mezzanine may not have serial number.

            if (mFlashInfoFiles.IsIncluded((int)BoardInfoFile.BoardVersion))
            {
                // Reading the property fills the cache on first use, so after Clear each pending
                // value matches what flash held or what was last written.
                this.PendingBoardVersion = this.BoardVersion;
            }

            if (mFlashInfoFiles.IsIncluded((int)BoardInfoFile.Notes))
            {
                this.PendingNotes = this.Notes;
            }

            if (mFlashInfoFiles.IsIncluded((int)BoardInfoFile.SerialNumber))
            {
                this.PendingSerialNumber = this.SerialNumber;
            }

            if (mFlashInfoFiles.IsIncluded((int)BoardInfoFile.ModelNumberBackup))
            {
                this.PendingModelNumberBackup = this.ModelNumberBackup;
            }
        }

        /// <summary>
        /// Use this method to apply the changes made to the "Pending" properties.
        /// </summary>
        public virtual void Apply()
        {
            // Validation runs over every pending field before any write, so a size failure in one
            // field leaves all fields in flash untouched.
            this.Validate();
            this.WritePendingValues();
        }

        /// <summary>
        /// Writes the "Pending" properties to the hardware without validating them first.
        /// </summary>
        public virtual void Write()
        {
            this.WritePendingValues();
        }
        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets the notes for this hardware.
        /// </summary>
        public virtual string Notes
        {
            get
            {
                // A null cache means flash has not been read yet; once a string is cached, later
                // reads never go back to flash.
                if (mCachedNotes == null)
                {
                    mCachedNotes = mFlashInfoFiles.ReadFileAsString((int)BoardInfoFile.Notes);
                }

                return mCachedNotes;
            }

            set
            {
                // Throws on a null value. Writing only when the value differs from the cache
                // avoids a flash write on every Apply; if the cache is still null, the comparison
                // is false and the value is always written.
                if (!value.Equals(mCachedNotes))
                {
                    mFlashInfoFiles.WriteFile((int)BoardInfoFile.Notes, value);
                    mCachedNotes = value;
                }

                // Keeps the pending value in step, so a later Apply does not write back an older
                // pending value.
                this.PendingNotes = value;
            }
        }

        /// <summary>
        /// Gets the maximum number of characters the Notes property can hold.
        /// </summary>
        /// <remarks>
        /// This is a constant after the first read.  Only access when using Notes!
        /// </remarks>
        public virtual int NotesSize
        {
            get
            {
                return mFlashInfoFiles.FileSize((int)BoardInfoFile.Notes);
            }
        }

        /// <summary>
        /// Gets or sets the pending notes
        /// </summary>
        public string PendingNotes
        {
            get; set;
        }

        /// <summary>
        /// Gets or sets the serial number for this hardware.
        /// </summary>
        public virtual string SerialNumber
        {
            get
            {
                if (mCachedSerialNumber == null)
                {
                    mCachedSerialNumber = mFlashInfoFiles.ReadFileAsString((int)BoardInfoFile.SerialNumber);
                }

                return mCachedSerialNumber;
            }

            set
            {
                // Same rule as Notes: a null value throws, and flash is written only when the
                // value differs from the cached one.
                if (!value.Equals(mCachedSerialNumber))
                {
                    mFlashInfoFiles.WriteFile((int)BoardInfoFile.SerialNumber, value);
                    mCachedSerialNumber = value;
                }

                this.PendingSerialNumber = value;
            }
        }

        /// <summary>
        /// Gets the maximum number of characters the BoardSerialNumber property can hold.
        /// </summary>
        /// <remarks>
        /// This is a constant after the first read.  Only access when using BoardSerialNumber!
        /// </remarks>
        public int SerialNumberSize
        {
            get { return mFlashInfoFiles.FileSize((int)BoardInfoFile.SerialNumber); }
        }

        public string PendingSerialNumber { get; set; }

        public BoardVersionFormats BoardVersionFormat
        {
            get;
            set;
        }

        /// <summary>
        /// Gets the hardware version of this board. This often represents the assembly/spin of the PCB.
        /// </summary>
        public virtual string BoardVersion
        {
            get
            {
                if (mCachedBoardVersion == null)
                {
                    mCachedBoardVersion = mFlashInfoFiles.ReadFileAsString((int)BoardInfoFile.BoardVersion);
                }

                return mCachedBoardVersion;
            }

            set
            {
                // The format check runs before the compare and before the write, so a badly formed
                // version never reaches flash or the cache.
                this.ValidateBoardVersion(value);
                if (!value.Equals(mCachedBoardVersion))
                {
                    mFlashInfoFiles.WriteFile((int)BoardInfoFile.BoardVersion, value);
                    mCachedBoardVersion = value;
                }

                this.PendingBoardVersion = value;
            }
        }

        /// <summary>
        /// Gets the maximum number of characters the BoardVersion property can hold.
        /// </summary>
        /// <remarks>
        /// This is a constant after the first read.  Only access when using BoardVersion!
        /// </remarks>
        public virtual int BoardVersionSize
        {
            get
            {
                return mFlashInfoFiles.FileSize((int)BoardInfoFile.BoardVersion);
            }
        }

        /// <summary>
        /// Gets the pending BoardVersion
        /// </summary>
        public string PendingBoardVersion
        {
            get;
            set;
        }

        /// <summary>
        /// Gets the exact version of the FPGA bit text file.
        /// </summary>
        public virtual string FpgaVersion
        {
            get
            {
                return mFpga.Version;
            }
        }

        public string MinimumFpgaVersion
        {
            get
            {
                return mFpga.MinimumVersion;
            }
            set
            {
                mFpga.MinimumVersion = value;
            }
        }
        /// <summary>
        /// Gets the build date/time reported by the FPGA (if supported by firmware).
        /// </summary>
        public virtual string FpgaBuildDate
        {
            get
            {
                return mFpga.BuildDate;
            }
        }

        /// <summary>
        /// Gets an FPGA description (if supported by a .bit file)
        /// </summary>
        public virtual string FpgaDescription
        {
            get
            {
                return mFpga.Description;
            }
        }

        /// <summary>
        /// Gets the unique ID written to flash memory at the factory.
        /// </summary>
        /// <remarks>If can't be retrieved, this will be 0 .</remarks>
        public virtual ulong FlashID
        {
            get
            {
                // Stays 0 when there is no direct flash object or the read throws; failures are
                // logged and never passed to the caller.
                ulong retval = 0;
                if (mFlash != null)
                {
                    try
                    {
                        LogManager.RootLogger.LogAppend(new LoggingEvent(LogLevel.Debug, "Calling flash.UniqueFlashID"));
                        mFlash.UniqueFlashID(out retval);
                        LogManager.RootLogger.LogAppend(new LoggingEvent(LogLevel.Debug, "UniqueFlashID returned 0x{0:x}", retval));
                    }
                    catch (Exception e)
                    {
                        LogManager.RootLogger.LogAppend(new LoggingEvent(LogLevel.Error, "Failure reading UniqueFlashID - {0}", e.Message));
                    }
                }

                return retval;
            }
        }

        /// <summary>
        /// Gets the serial number of the board within the module.
        /// </summary>
        [Obsolete("ModuleSerialNumber is not secure -- please use ISecureSettings.SerialNumber")]
        public string ModuleSerialNumber
        {
            get
            {
                if (mCachedModuleSerialNumber == null)
                {
                    mCachedModuleSerialNumber = mFlashInfoFiles.ReadFileAsString((int)BoardInfoFile.ModuleSerialNumber);
                }

                return mCachedModuleSerialNumber;
            }

            set
            {
                // Unlike the other setters, this one keeps no pending copy; it is written directly
                // and skipped by Clear, Validate and Apply.
                if (!value.Equals(mCachedModuleSerialNumber))
                {
                    mFlashInfoFiles.WriteFile((int)BoardInfoFile.ModuleSerialNumber, value);
                    mCachedModuleSerialNumber = value;
                }
            }
        }

        /// <summary>
        /// Gets or sets the maximum recorded temperature of this hardware during operation.  
        /// </summary>
        /// <remarks>
        /// This is only stored and read on non-volatile memory(flash).  Callers will have to implement readers and updating of the
        /// maximum temperature.  The setter only stores values that are valid and greater than the current value.
        /// </remarks>
        public int MaximumTemperature
        {
            get
            {
                if (mCachedMaximumTemperature == null)
                {
                    mCachedMaximumTemperature = mFlashInfoFiles.ReadFileAsString((int)BoardInfoFile.MaxTemperature);
                }

                int temp;
                // A blank or corrupt flash file gives the default rather than an exception, so
                // every board reports a usable maximum.
                if (!int.TryParse(mCachedMaximumTemperature, out temp))
                {
                    temp = DefaultMaximumTemperature; // if something went wrong, return the default for hardware that is not heated or doesn't maintain the value
                }

                return temp;
            }

            set
            {
                // Stores a value only if it is in range and higher than the current maximum. With
                // the default of 55, a reading of 60 is stored and a later 58 is ignored.
                if (IsTemperatureValid(value) && value > MaximumTemperature)
                {
                    string str = value.ToString(CultureInfo.InvariantCulture);
                    mFlashInfoFiles.WriteFile((int)BoardInfoFile.MaxTemperature, str);
                    // The getter trusts the cache, so the cache must get the exact string written;
                    // otherwise a later read would show the old value.
                    mCachedMaximumTemperature = str; // since the read uses the cache, the set should also use the cache
                }
            }
        }


        public void ResetMaximumTemperature()
        {
            // Writes only when the stored maximum is above the default. If flash already reads 55
            // or lower, or unparsable, nothing is written.
            if (DefaultMaximumTemperature < MaximumTemperature)
            {
                string str = DefaultMaximumTemperature.ToString(CultureInfo.InvariantCulture);
                mFlashInfoFiles.WriteFile((int)BoardInfoFile.MaxTemperature, str);
                mCachedMaximumTemperature = str;
            }
        }

        public int DefaultMaximumTemperature
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the model number backup of the board.
        /// </summary>
        public string ModelNumberBackup
        {
            get
            {
                if (mCachedModelNumberBackup == null)
                {
                    // A board whose file system lacks this file, or has no file system, reports an
                    // empty backup instead of failing.
                    mCachedModelNumberBackup = (mFlashInfoFiles != null && mFlashInfoFiles.IsIncluded((int)BoardInfoFile.ModelNumberBackup)) ? mFlashInfoFiles.ReadFileAsString((int)BoardInfoFile.ModelNumberBackup) : string.Empty;
                }

                return mCachedModelNumberBackup;
            }

            set
            {
                if (!value.Equals(mCachedModelNumberBackup))
                {
                    mFlashInfoFiles.WriteFile((int)BoardInfoFile.ModelNumberBackup, value);
                    mCachedModelNumberBackup = value;
                }

                this.PendingModelNumberBackup = value;
            }
        }

        /// <summary>
        /// Returns the pending model number backup.
        /// </summary>
        public string PendingModelNumberBackup
        {
            get;
            set;
        }

        /// <summary>
        /// Gets the maximum number of characters the ModelNumberBackup property can hold.
        /// </summary>
        public int ModelNumberBackupSize
        {
            get
            {
                if (!mFlashInfoFiles.IsIncluded((int)BoardInfoFile.ModelNumberBackup))
                {
                    // A board without the file reports a fixed capacity of 64 rather than asking
                    // the file system for a size.
                    return 64;
                }

                return mFlashInfoFiles.FileSize((int)BoardInfoFile.ModelNumberBackup);
            }
        }

        #endregion

        #region Non Public Interface

        /// <summary>
        /// This method validates the pending fields before writing them to the hardware.
        /// </summary>
        protected virtual void Validate()
        {
            // For each of the properties below, we check to see if it's included.  Some cards
            // don't include all properties. for example a mezzanine may not have serial number.

            if (mFlashInfoFiles.IsIncluded((int)BoardInfoFile.Notes) && this.NotesSize <= this.PendingNotes.Length)
            {
                throw new InvalidParameterException(string.Format("Notes exceeds maximum size of {0}", this.NotesSize));
            }

            // Only the length is checked here; the format of the board version is checked later,
            // inside the BoardVersion setter.
            if (mFlashInfoFiles.IsIncluded((int)BoardInfoFile.BoardVersion) && this.BoardVersionSize <= this.PendingBoardVersion.Length)
            {
                throw new InvalidParameterException(string.Format("Version exceeds maximum size of {0}", this.BoardVersionSize));
            }

            if (mFlashInfoFiles.IsIncluded((int)BoardInfoFile.SerialNumber) && this.SerialNumberSize <= this.PendingSerialNumber.Length)
            {
                throw new InvalidParameterException(string.Format("Serial Number exceeds maximum size of {0}", this.SerialNumberSize));
            }

            if (mFlashInfoFiles.IsIncluded((int)BoardInfoFile.ModelNumberBackup) && this.ModelNumberBackupSize <= this.PendingModelNumberBackup.Length)
            {
                throw new InvalidParameterException(string.Format("Model Number Backup exceeds maximum size of {0}", this.ModelNumberBackupSize));
            }
        }

        /// <summary>
        /// This method writes the Pending information to the EEPROM.
        /// </summary>
        protected virtual void WritePendingValues()
        {
            // For each of the properties below, we check to see if it's included.  Some cards
            // don't include all properties. for example a mezzanine may not have serial number.

            if (mFlashInfoFiles.IsIncluded((int)BoardInfoFile.Notes))
            {
                this.Notes = this.PendingNotes;
            }

            if (mFlashInfoFiles.IsIncluded((int)BoardInfoFile.SerialNumber))
            {
                this.SerialNumber = this.PendingSerialNumber;
            }

            if (mFlashInfoFiles.IsIncluded((int)BoardInfoFile.BoardVersion))
            {
                // Each setter writes only if its value changed, and BoardVersion may still throw
                // on format; by then Notes and SerialNumber are already written.
                this.BoardVersion = this.PendingBoardVersion;
            }

            if (mFlashInfoFiles.IsIncluded((int)BoardInfoFile.ModelNumberBackup))
            {
                this.ModelNumberBackup = this.PendingModelNumberBackup;
            }
        }

        private void ValidateBoardVersion(string value)
        {
            switch (this.BoardVersionFormat)
            {
                case BoardVersionFormats.None:
                    break;

                case BoardVersionFormats.ModLevel:
                    this.ValidateBoardVersionModLevel(value);
                    break;

                case BoardVersionFormats.ModBits:
                    this.ValidateBoardVersionModBits(value);
                    break;

                case BoardVersionFormats.ModLevelOrEmpty:
                    // The "OrEmpty" formats accept null or "" unchecked, so a board version can be
                    // cleared without failing validation.
                    if (!string.IsNullOrEmpty(value))
                    {
                        this.ValidateBoardVersionModLevel(value);
                    }
                    break;

                case BoardVersionFormats.ModBitsOrEmpty:
                    if (!string.IsNullOrEmpty(value))
                    {
                        this.ValidateBoardVersionModBits(value);
                    }
                    break;

                default:
                    throw new InternalApplicationException(string.Format("Unhandled BoardVersionFomrats: {0}", this.BoardVersionFormat));
            }
        }

        private void ValidateBoardVersionModLevel(string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                throw new InvalidParameterException(string.Format("BoardVersion must be in the form of Major, PCB, ModLevel [, Reserved] where each is an integer. Value='{0}'", value));
            }
            char[] SplitBy = { ',' };
            string[] parts = value.Split(SplitBy);
            // Three or four comma-separated integers with surrounding spaces allowed, for example
            // "1, 2, 3" or "1,2,3,0".
            if (parts.Length != 3 && parts.Length != 4)
            {
                throw new InvalidParameterException(string.Format("BoardVersion must be in the form of Major, PCB, ModLevel [, Reserved] where each is an integer. Value='{0}'", value));
            }

            int x;
            foreach (var part in parts)
            {
                if (!int.TryParse(part.Trim(), out x))
                {
                    throw new InvalidParameterException(string.Format("BoardVersion must be in the form of Major, PCB, ModLevel [, Reserved] where each is an integer. Value='{0}'", value));
                }
            }
        }

        private void ValidateBoardVersionModBits(string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                throw new InvalidParameterException(string.Format("BoardVersion must be in the form of Major, PCB, ModBits, Reserved where each is an integer. Value='{0}'", value));
            }
            char[] SplitBy = { ',' };
            string[] parts = value.Split(SplitBy);
            // Exactly four parts are required. Only the third, ModBits, may be hex with a 0x
            // prefix, for example "1,2,0x1F,0" passes; hex in any other part is rejected.
            if (parts.Length != 4)
            {
                throw new InvalidParameterException(string.Format("BoardVersion must be in the form of Major, PCB, ModBits, Reserved where each is an integer. Value='{0}'", value));
            }
            int x;
            for (int i = 0; i < parts.Length; i++)
            {
                string part = parts[i].Trim();
                if (i == 2 && part.StartsWith("0x", StringComparison.InvariantCultureIgnoreCase))
                {
                    // The 0x prefix is removed first because NumberStyles.HexNumber does not
                    // accept it.
                    if (!int.TryParse(part.Substring(2), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out x))
                    {
                        throw new InvalidParameterException(string.Format("BoardVersion must be in the form of Major, PCB, ModBits, Reserved where each is an integer. Value='{0}'", value));
                    }
                }
                else
                {
                    if (!int.TryParse(part, out x))
                    {
                        throw new InvalidParameterException(string.Format("BoardVersion must be in the form of Major, PCB, ModBits, Reserved where each is an integer. Value='{0}'", value));
                    }
                }
            }
        }

        private static bool IsTemperatureValid(int value)
        {
            return (DEFAULT_MIN_VALID_TEMPERATURE <= value && value <= DEFAULT_MAX_VALID_TEMPERATURE);
        }

        #endregion
    }
}
