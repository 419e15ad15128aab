/*
 * Provides a base for module services: register, PCI, ABus, FPGA and LED access are abstract and
 * must come from each module, while the rest of the interface gets defaults here. Optional
 * features such as peek and poke, register recording, board identity, file system, settings,
 * caching and calibration throw NotImplementedException until a derived class overrides them.
 * Licensing, trigger and some file-system queries return fixed empty, zero or false results.
 * Logging does work, and it goes through one static logger, so a level, capacity or on/off change
 * made through any instance applies to every instance.
 */
using System;
using Keysight.ModularInstruments.Core.Utility;
using Keysight.ModularInstruments.Core.Utility.Log;
using Keysight.ModularInstruments.Trigger;

namespace Keysight.ModularInstruments.Core.Module
{
    public abstract class AbstractModuleService : IModuleService
    {
        /// <summary>
        /// Static, so all services share this logger; every logging member below reads or writes it
        /// directly rather than any per-instance state.
        /// </summary>
        protected static ILogger mLogger = LogManager.RootLogger;
        /// <summary>
        /// Level to restore when DriverLogEnabled is set back to true. It starts at Fine, so if the
        /// logger is at Warning and DriverLogEnabled is set to true before any false, the level
        /// becomes Fine. Being static, one service can disable logging and another can re-enable it
        /// with the saved level.
        /// </summary>
        protected static LogLevel mLogLevelMomento = LogLevel.Fine;

        /// <summary>
        /// Register lookup by group and name is supplied by each module, and the layout of the
        /// returned name and definition strings is set by the derived class.
        /// </summary>
        public abstract string GetRegisterNames(string GroupName);
        public abstract string GetRegisterGroups();
        public abstract string GetRegisterDefinition(string GroupName, string Name);
        public abstract void RegisterRefresh();
        /// <summary>
        /// Reads a specific address of a module
        /// </summary>
        /// <param name="Address">Address to read</param>
        /// <returns>Value of the module address</returns>
        public abstract long ReadRegister(int Address);
        /// <summary>
        /// Reads a specific address of a module
        /// </summary>
        /// <param name="GroupName">Group of the register</param>
        /// <param name="Name">Name of the register</param>
        /// <returns>Value read from the register</returns>
        public abstract long ReadRegisterByName(string GroupName, string Name);
        /// <summary>
        /// Writes a specific address of a module
        /// </summary>
        /// <param name="Address">Address of the module to write</param>
        /// <param name="Value">Value to write</param>
        /// <param name="Force">Whether to assume the value is read-only</param>
        public abstract void WriteRegister(int Address, long Value, bool Force);
        /// <summary>
        /// Writes a specific address of a module by name
        /// </summary>
        /// <param name="GroupName">Group of the register</param>
        /// <param name="Name">Name of the register</param>
        /// <param name="Value">Value to write</param>
        /// <param name="Force">Whether to assume the value is read-only</param>
        public abstract void WriteRegisterByName(string GroupName, string Name, long Value, bool Force);
        /// <summary>
        /// Reads a field from a specific register of a module
        /// </summary>
        /// <param name="GroupName">Group of the register</param>
        /// <param name="RegisterName">Name of the register to read</param>
        /// <param name="FieldName">Name of the field to read</param>
        /// <returns>Value of the field</returns>
        public abstract long ReadField(string GroupName, string RegisterName, string FieldName);
        /// <summary>
        /// Writes to a field in a register of a module
        /// </summary>
        /// <param name="GroupName">Group of the register</param>
        /// <param name="RegisterName">Name of the register to write</param>
        /// <param name="FieldName">Name of the field to write</param>
        /// <param name="Value">Value to write to the field</param>
        public abstract void WriteField(string GroupName, string RegisterName, string FieldName, long Value);
        /// <summary>
        /// Executes register script and returns the value from the last read
        /// </summary>
        /// <param name="filepath">Script file to load from</param>
        /// <returns>Value from the last read</returns>
        public abstract string ExecuteRegisterScript(string filepath);
        /// <summary>
        /// PCI configuration-space reads and the reported link speed and width come from the
        /// derived class; the base offers no default.
        /// </summary>
        public abstract int PxiConfigSpaceRead(int address);
        public abstract PxiLinkSpeed PxiLinkSpeed { get; }
        public abstract int PxiLinkWidth { get; }

        public abstract string GetABusNodeNames();
        public abstract string GetABusNodeNamesByCategory(ABusNodeCategory Category);
        public abstract string GetABusNodeUnits(string Name);
        /// <summary>
        /// Returns its five limits through out parameters, so each implementation must assign every
        /// one of them before returning, as C# requires.
        /// </summary>
        public abstract void GetABusLimits(string Name, out double ClockRate, out int MinClockDivisor, out int MaxClockDivisor, out int MaxSamples, out int MaxAverages);

        /// <summary>
        /// Returns an array for the named node; its length and how SamplePeriod, Averages, Ignore
        /// and Points shape it are decided by the implementation.
        /// </summary>
        public abstract double[] MeasureABus(string Name, int SamplePeriod, int Averages, int Ignore, int Points);

        public abstract string GetFpgaVersion(int boardIndex);
        public abstract string GetMinimumFpgaVersion(int boardIndex);
        public abstract string GetAvailableFpgaVersions(int boardIndex);
        /// <summary>
        /// Both FPGA update members work per board and FPGA index and return an
        /// FpgaUpdateStatusEnum; WaitForProgramComplete also hands back a status string and a
        /// progress number through out parameters and takes its timeout in milliseconds.
        /// </summary>
        public abstract FpgaUpdateStatusEnum ProgramFpga(int boardIndex, int fpgaIndex, string FilePath, bool Validate, bool WaitForProgram);
        public abstract FpgaUpdateStatusEnum WaitForProgramComplete(int boardIndex, int fpgaIndex, int timeoutMilliseconds, out string Status, out int Progress);

        public abstract void FrontPanelLed(LedColors color);

        public int[] PeekPokeBars
        {
            get { throw new NotImplementedException(); }
        }
        

        /// <summary>
        /// Plain stored value with no range check and no link to PeekPokeBars; the default peek and
        /// poke members below do not read it.
        /// </summary>
        public int PeekPokeBar { get; set; }

        /// <summary>
        /// Raw 8-, 16- and 32-bit reads and writes at an offset throw until a derived class
        /// overrides them, so a module without such an override raises NotImplementedException on
        /// every access.
        /// </summary>
        public virtual byte Peek8(int Offset)
        {
            throw new NotImplementedException();
        }

        public virtual void Poke8(int Offset, byte Value)
        {
            throw new NotImplementedException();
        }

        public virtual Int16 Peek16(int Offset)
        {
            throw new NotImplementedException();
        }

        public virtual void Poke16(int Offset, Int16 Value)
        {
            throw new NotImplementedException();
        }

        public virtual int Peek32(int Offset)
        {
            throw new NotImplementedException();
        }

        public virtual void Poke32(int Offset, int Value)
        {
            throw new NotImplementedException();
        }

        public virtual void Poke32Multiple(int Offset, Int32 Value, Int32 Count)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Every register-recording member from here to RegisterRecordingWaitUntilDone throws by
        /// default; a module that supports recording must override each member it uses, since none
        /// of them share any state in this class.
        /// </summary>
        public virtual bool RegisterRecordingEnabled
        {
            get
            {
                throw new NotImplementedException("Non-master modules do not implement register recording control.");
            }
            set
            {
                throw new NotImplementedException("Non-master modules do not implement register recording control.");
            }
        }

        public virtual void RegisterRecordingStall(double delay)
        {
            throw new NotImplementedException("Non-master modules do not implement register recording control.");
        }

        public virtual void RegisterRecordingWaitForEvent(ModuleEvent whichEvent, Int32 timeout)
        {
            throw new NotImplementedException("Non-master modules do not implement register recording control.");
        }

        /// <summary>
        /// Unlike the rest of the group, this message states that WaitForRead is not supported at
        /// all rather than tying it to the module type.
        /// </summary>
        public virtual void RegisterRecordingWaitForRead(Int32 offset, Int32 anyMask, Int32 matchMask, Int32 matchValue)
        {
            throw new NotImplementedException("WaitForRead is not supported.");
        }

        public virtual void RegisterRecordingSynchronize()
        {
            throw new NotImplementedException("Non-master modules do not implement register recording control.");
        }

        public virtual string RegisterRecordingBuffer
        {
            get
            {
                throw new NotImplementedException("Non-master modules do not implement register recording control.");
            }
        }

        public virtual void RegisterRecordingClear()
        {
            throw new NotImplementedException("Non-master modules do not implement register recording control.");
        }

        public virtual void RegisterRecordingSave(string path)
        {
            throw new NotImplementedException("Non-master modules do not implement register recording control.");
        }

        public virtual void RegisterRecordingLoad(string path)
        {
            throw new NotImplementedException("Non-master modules do not implement register recording control.");
        }

        /// <summary>
        /// Start takes an iteration count and a timeout, and WaitUntilDone reports a
        /// RecordingStatus; how the two relate is left entirely to the override.
        /// </summary>
        public virtual void RegisterRecordingStart(Int32 iterations, Int32 timeout)
        {
            throw new NotImplementedException("Non-master modules do not implement register recording control.");
        }

        public virtual void RegisterRecordingStop()
        {
            throw new NotImplementedException("Non-master modules do not implement register recording control.");
        }

        /// <summary>
        /// An override must assign currentIteration before returning, as C# requires for out
        /// parameters; the default throws first, so no value is produced.
        /// </summary>
        public virtual RecordingStatus RegisterRecordingWaitUntilDone(Int32 timeout, out Int32 currentIteration)
        {
            throw new NotImplementedException("Non-master modules do not implement register recording control.");
        }

        /// <summary>
        /// Gets and sets the level on the shared static logger, so the change is seen by every
        /// service instance and by DriverLoggingLevel and DriverLogEnabled.
        /// </summary>
        public virtual LogLevel LoggingLevel
        {
            get { return mLogger.LoggingLevel; }
            set { mLogger.LoggingLevel = value; }
        }

        /// <summary>
        /// Integer view of LoggingLevel through the enum's underlying value; it goes through the
        /// virtual LoggingLevel, so an override of that property also governs this one.
        /// </summary>
        public virtual int DriverLoggingLevel
        {
            get { return (int) LoggingLevel; }
            set { LoggingLevel = (LogLevel) value; }
        }

        /// <summary>
        /// Logging counts as enabled whenever the shared level is anything other than Off.
        /// </summary>
        public virtual bool DriverLogEnabled
        {
            get { return (mLogger.LoggingLevel != LogLevel.Off); }
            set
            {
                // Enabling restores the remembered level rather than any fixed one, so a level
                // chosen before disabling comes back.
                if (value)
                {
                    mLogger.LoggingLevel = mLogLevelMomento;
                }
                else
                {
                    // Only a real level is saved. If logging is already Off, setting false again
                    // leaves the saved level alone; without this guard, a second disable would
                    // store Off and a later enable would keep logging off. Example: at Warning,
                    // false saves Warning and sets Off, a second false changes nothing, and true
                    // restores Warning.
                    if (mLogger.LoggingLevel != LogLevel.Off)
                        mLogLevelMomento = mLogger.LoggingLevel;
                    mLogger.LoggingLevel = LogLevel.Off;
                }
            }
        }

        /// <summary>
        /// Capacity of the shared logger, so the limit applies across all services at once.
        /// </summary>
        public virtual int DriverLogMaxItems
        {
            get { return mLogger.Capacity; }
            set { mLogger.Capacity = value; }
        }

        public virtual void DriverLogPrint(string baseFileName)
        {
            // Hands the base file name to the shared logger's Flush; which files are written and
            // what happens to buffered entries is decided by the logger.
            mLogger.Flush(baseFileName);
        }

        public virtual void DriverLogInsert(string value)
        {
            // Text is dropped while logging is Off; otherwise it is appended to the shared logger
            // as an Info-level event.
            if (mLogger.LoggingLevel != LogLevel.Off)
                mLogger.LogAppend(new LoggingEvent(LogLevel.Info, value));
        }

        /// <summary>
        /// Reports zero boards by default; GetBoardName does not check its index against this
        /// count.
        /// </summary>
        public virtual int GetBoardCount()
        {
            return 0;
        }

        public virtual string GetBoardName(int boardIndex)
        {
            // Fixed names for the first four indexes: 0 is CARRIER and 1 is PLUGIN with no number,
            // while 2 and 3 carry their index.
            switch (boardIndex)
            {
                case 0:
                    return "CARRIER";
                case 1:
                    return "PLUGIN";
                case 2:
                    return "PLUGIN2";
                case 3:
                    return "PLUGIN3";
                // Indexes from 4 up follow the PLUGIN{n} pattern, so 5 yields PLUGIN5; a negative
                // index such as -1 throws InternalApplicationException with the index in its
                // message.
                default:
                    if (boardIndex < 0)
                    {
                        throw new InternalApplicationException(String.Format("BoardIndex ({0}) must be >= 0", boardIndex));
                    }
                    return String.Format("PLUGIN{0}", boardIndex);
            }
        }

        /// <summary>
        /// Returns null by default, so callers must handle a missing board object unless the module
        /// overrides this.
        /// </summary>
        public virtual IBoard GetBoard(int BoardIndex)
        {
            return null;
        }
        
        /// <summary>
        /// Board identity, version, serial number, notes, seed, temperature and board-file members
        /// throw by default; each virtual one works only once a derived class overrides it.
        /// </summary>
        public virtual Int64 GetFlashID(Int32 boardIndex)
        {
            throw new NotImplementedException("GetFlashID not implemented");
        }

        public virtual String GetFpgaDate(Int32 boardIndex)
        {
            throw new NotImplementedException("GetFpgaDate not implemented");
        }

        public string GetRecommendedFpgaVersion(Int32 boardIndex)
        {
            throw new NotImplementedException("GetRecommendedFpgaVersion not implemented");
        }

        public virtual String GetFpgaDescription(Int32 boardIndex)
        {
            throw new NotImplementedException("GetFpgaDescription not implemented");
        }

        public virtual String GetBoardVersion(Int32 boardIndex)
        {
            throw new NotImplementedException("GetBoardVersion not implemented");
        }

        public virtual void SetBoardVersion(Int32 boardIndex, String version)
        {
            throw new NotImplementedException("SetBoardVersion not implemented");
        }

        public virtual String GetBoardSerialNumber(Int32 boardIndex)
        {
            throw new NotImplementedException("GetBoardSerialNumber not implemented");
        }

        public virtual void SetBoardSerialNumber(Int32 boardIndex, String serialNumber)
        {
            throw new NotImplementedException("SetBoardSerialNumber not implemented");
        }

        public string GetBoardModelNumberBackup(Int32 boardIndex)
        {
            throw new NotImplementedException("GetBoardModelNumberBackup not implemented");
        }

        public void SetBoardModelNumberBackup(Int32 boardIndex, String ModelNumber)
        {
            throw new NotImplementedException("SetBoardModelNumberBackup not implemented");
        }

        public virtual String GetBoardNotes(Int32 boardIndex)
        {
            throw new NotImplementedException("GetBoardNotes not implemented");
        }

        public virtual String GetSeed(Int32 boardIndex)
        {
            throw new NotImplementedException("GetSeed not implemented");
        }
        
        public virtual void SetBoardNotes(Int32 boardIndex, String notes)
        {
            throw new NotImplementedException("SetBoardNotes not implemented");
        }

        public virtual int GetBoardMaximumTemperature(int BoardIndex)
        {
            throw new NotImplementedException("GetBoardMaximumRecordedTemperature not implemented");
        }

        /// <summary>
        /// Both accessors throw, so even reading the flag fails on a module without an override.
        /// </summary>
        public virtual bool ResetBoardMaximumTemperature
        {
            get
            {
                throw new NotImplementedException("BoardResetMaximumRecordedTemperature not implemented");
            }
            set
            {
                throw new NotImplementedException("BoardResetMaximumRecordedTemperature not implemented");
            }
        }

        public virtual void BoardWrite(Int32  boardIndex, String authorization)
        {
            throw new NotImplementedException("BoardWrite not implemented");
        }

        public virtual String BoardCatalog(Int32 boardIndex, Int32 fileType)
        {
            throw new NotImplementedException("BoardCatalog not implemented");
        }

        /// <summary>
        /// data is passed by ref, so an override can assign a new array to the caller's variable
        /// rather than only filling the one it was given.
        /// </summary>
        public virtual void ReadBoardFile(Int32 boardIndex, string name, ref Byte[] data)
        {
            throw new NotImplementedException("ReadBoardFile not implemented");
        }

        public virtual void WriteBoardFile(Int32 boardIndex, string name, Byte[] data)
        {
            throw new NotImplementedException("WriteBoardFile not implemented");
        }

        /// <summary>
        /// File-system defaults describe an empty store: zero systems, an empty catalog, and zero
        /// available space and capacity, while operations on named files throw.
        /// </summary>
        public virtual int FileSystemCount
        {
            get { return 0; }
        }

        public string FileSystemName(int Index)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Plain stored values with no check against FileSystemCount; setting them has no other
        /// effect in this class.
        /// </summary>
        public int FileSystemActiveIndex { get; set; }

        public string FileSystemActiveName { get; set; }

        public virtual void FileSystemApply()
        {
            throw new NotImplementedException("FileSystemApply not implemented");
        }

        public virtual string FileSystemCatalog
        {
            get { return String.Empty; }
        }

        /// <summary>
        /// Not virtual, so derived classes cannot override these zero results.
        /// </summary>
        public int FileSystemAvailable
        {
            get { return 0; }
        }

        public int FileSystemCapacity
        {
            get { return 0; }
        }

        public virtual bool FileSystemExists(string Filename)
        {
            throw new NotImplementedException("FileSystemExists not implemented");
        }

        public virtual void FileSystemDelete(string Filename)
        {
            throw new NotImplementedException("FileSystemDelete not implemented");
        }

        public virtual void FileSystemLoad(string Source, string Destination)
        {
            throw new NotImplementedException("FileSystemLoad not implemented");
        }

        public virtual byte[] FileSystemRead(string Filename)
        {
            throw new NotImplementedException("FileSystemRead not implemented");
        }

        public virtual void FileSystemSave(string Source, string Destination)
        {
            throw new NotImplementedException("FileSystemSave not implemented");
        }

        /// <summary>
        /// Content is passed by ref, so an override may replace the caller's array.
        /// </summary>
        public virtual void FileSystemWrite(string Filename, ref byte[] Content)
        {
            throw new NotImplementedException("FileSystemWrite not implemented");
        }

        
        /// <summary>
        /// Not virtual and always zero.
        /// </summary>
        public int TriggerCount
        {
            get { return 0; }
        }

        
        public ICoreTrigger GetTrigger(int index)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Licensing members are not virtual and return fixed results: HostId is "unknown", the
        /// license lists are empty strings, restarting the connection does nothing, and every
        /// validate or remove call returns false whatever its arguments.
        /// </summary>
        public string HostId
        {
            get { return "unknown"; }
        }

        public string InstalledLicenses
        {
            get { return String.Empty; }
        }

        public string ModuleAssignments
        {
            get { return String.Empty; }
        }

        public void RestartLicenseConnection()
        {
        }

        public string UpgradeLicenses
        {
            get { return String.Empty; }
        }

        public string CoreReplacementLicenses
        {
            get { return String.Empty; }
        }

        public bool ValidateUpgradeLicense(string Option, string SerialNumber)
        {
            return false;
        }

        public bool ValidateCoreReplacementLicense(string Feature, string SerialNumber, string ReplacementId)
        {
            return false;
        }

        public bool RemoveUpgradeLicense(string Feature, string SerialNumber)
        {
            return false;
        }

        public bool RemoveCoreReplacementLicense(string Feature, string SerialNumber, string ReplacementId)
        {
            return false;
        }

        /// <summary>
        /// Peripheral manager access, key-value settings, the caching level and calibration writes
        /// throw by default; each is virtual and has to be overridden before a module supports it.
        /// </summary>
        public virtual IPeripheralManager PeripheralManager
        {
            get { throw new NotImplementedException(); }
        }

        public virtual void SetValue(string Key, string Value)
        {
            throw new NotImplementedException();
        }

        public virtual string GetValue(string Key)
        {
            throw new NotImplementedException();
        }

        public virtual string GetValue(string Key, string DefaultValue)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// The possible settings of Caching options for the drivers that want to use it
        /// </summary>
        public virtual CachingLevels CachingLevel
        {
            // Both accessors throw with the property name as the message, so a driver that uses
            // caching must override both.
            get { throw new NotImplementedException("CachingLevel"); }
            set { throw new NotImplementedException("CachingLevel"); }
        }

       
        /// <summary>
        /// Throws with the method name as the message until overridden.
        /// </summary>
        public virtual void WriteCalibrationData()
        {
            throw new NotImplementedException("WriteCalibrationData");
        } 
    }
}
