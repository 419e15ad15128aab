using Keysight.ModularInstruments.Core.Utility.Log;
using Keysight.ModularInstruments.Trigger;

namespace Keysight.ModularInstruments.Core
{
    /// <summary>
    /// Service access to a module: registers, peek/poke, PCIe link, analog bus, FPGA, LED, register
    /// recording, driver logging, boards, file system, triggers, licensing and generic values.
    /// </summary>
    public interface IModuleService
    {
        /// <summary>Names of the registers of a group.</summary>
        string GetRegisterNames(string GroupName);
        /// <summary>Names of the register groups.</summary>
        string GetRegisterGroups();
        /// <summary>Definition of a register.</summary>
        string GetRegisterDefinition(string GroupName, string Name);
        /// <summary>Re-reads the registers.</summary>
        void RegisterRefresh();
        /// <summary>Reads a register by address.</summary>
        long ReadRegister(int Address);
        /// <summary>Reads a register by group and name.</summary>
        long ReadRegisterByName(string GroupName, string Name);
        /// <summary>Writes a register by address.</summary>
        void WriteRegister(int Address, long Value, bool Force);
        /// <summary>Writes a register by group and name.</summary>
        void WriteRegisterByName(string GroupName, string Name, long Value, bool Force);
        /// <summary>Reads a bit field.</summary>
        long ReadField(string GroupName, string RegisterName, string FieldName);
        /// <summary>Writes a bit field.</summary>
        void WriteField(string GroupName, string RegisterName, string FieldName, long Value);
        /// <summary>Runs a register script file; returns the values its reads report.</summary>
        string ExecuteRegisterScript(string filepath);

        /// <summary>Reads PXI configuration space.</summary>
        int PxiConfigSpaceRead(int address);
        /// <summary>PCIe link speed.</summary>
        PxiLinkSpeed PxiLinkSpeed { get; }
        /// <summary>PCIe link width.</summary>
        int PxiLinkWidth { get; }

        /// <summary>Names of the analog bus nodes.</summary>
        string GetABusNodeNames();
        /// <summary>Names of the analog bus nodes of a category.</summary>
        string GetABusNodeNamesByCategory(ABusNodeCategory Category);
        /// <summary>Units of an analog bus node.</summary>
        string GetABusNodeUnits(string Name);
        /// <summary>Sampling limits of an analog bus node.</summary>
        void GetABusLimits(string Name, out double ClockRate, out int MinClockDivisor, out int MaxClockDivisor, out int MaxSamples, out int MaxAverages);
        /// <summary>Measures an analog bus node.</summary>
        double[] MeasureABus(string NodeName, int SamplePeriod, int Averages, int Ignore, int Points);

        /// <summary>FPGA version of a board.</summary>
        string GetFpgaVersion(int boardIndex);
        /// <summary>Minimum FPGA version of a board.</summary>
        string GetMinimumFpgaVersion(int boardIndex);
        /// <summary>Available FPGA versions of a board.</summary>
        string GetAvailableFpgaVersions(int boardIndex);
        /// <summary>Programs an FPGA from a file.</summary>
        FpgaUpdateStatusEnum ProgramFpga(int boardIndex, int fpgaIndex, string FilePath, bool Validate, bool WaitForProgram);
        /// <summary>Waits for FPGA programming to finish.</summary>
        FpgaUpdateStatusEnum WaitForProgramComplete(int boardIndex, int fpgaIndex, int timeoutMilliseconds, out string Status, out int Progress);

        /// <summary>Sets the front panel LED.</summary>
        void FrontPanelLed(LedColors color);

        /// <summary>The BARs open to peek and poke.</summary>
        int[] PeekPokeBars { get; }
        /// <summary>The BAR peek and poke use.</summary>
        int PeekPokeBar { get; set; }
        /// <summary>Reads a byte.</summary>
        byte Peek8(int Offset);
        /// <summary>Writes a byte.</summary>
        void Poke8(int Offset, byte Value);
        /// <summary>Reads a 16-bit word.</summary>
        short Peek16(int Offset);
        /// <summary>Writes a 16-bit word.</summary>
        void Poke16(int Offset, short Value);
        /// <summary>Reads a 32-bit word.</summary>
        int Peek32(int Offset);
        /// <summary>Writes a 32-bit word.</summary>
        void Poke32(int Offset, int Value);
        /// <summary>Writes a 32-bit word Count times.</summary>
        void Poke32Multiple(int Offset, int Value, int Count);

        /// <summary>Whether register recording is on.</summary>
        bool RegisterRecordingEnabled { get; set; }
        /// <summary>Records a stall.</summary>
        void RegisterRecordingStall(double delay);
        /// <summary>Records a wait for an event.</summary>
        void RegisterRecordingWaitForEvent(ModuleEvent whichEvent, int timeout);
        /// <summary>Records a wait for a read value.</summary>
        void RegisterRecordingWaitForRead(int offset, int anyMask, int matchMask, int matchValue);
        /// <summary>Records a synchronization.</summary>
        void RegisterRecordingSynchronize();
        /// <summary>The recorded buffer.</summary>
        string RegisterRecordingBuffer { get; }
        /// <summary>Clears the recording.</summary>
        void RegisterRecordingClear();
        /// <summary>Saves the recording.</summary>
        void RegisterRecordingSave(string path);
        /// <summary>Loads a recording.</summary>
        void RegisterRecordingLoad(string path);
        /// <summary>Starts playing the recording.</summary>
        void RegisterRecordingStart(int iterations, int timeout);
        /// <summary>Stops playing the recording.</summary>
        void RegisterRecordingStop();
        /// <summary>Waits until the recording is done.</summary>
        RecordingStatus RegisterRecordingWaitUntilDone(int timeout, out int currentIteration);

        /// <summary>Driver logging level.</summary>
        LogLevel LoggingLevel { get; set; }
        /// <summary>Driver logging level as integer.</summary>
        int DriverLoggingLevel { get; set; }
        /// <summary>Whether driver logging is on.</summary>
        bool DriverLogEnabled { get; set; }
        /// <summary>Entries the driver log keeps.</summary>
        int DriverLogMaxItems { get; set; }
        /// <summary>Writes the driver log out.</summary>
        void DriverLogPrint(string baseFileName);
        /// <summary>Inserts text into the driver log.</summary>
        void DriverLogInsert(string value);

        /// <summary>Number of boards.</summary>
        int GetBoardCount();
        /// <summary>Name of a board.</summary>
        string GetBoardName(int boardIndex);
        /// <summary>A board by index.</summary>
        IBoard GetBoard(int boardIndex);
        /// <summary>Flash id of a board.</summary>
        long GetFlashID(int boardIndex);
        /// <summary>FPGA date of a board.</summary>
        string GetFpgaDate(int boardIndex);
        /// <summary>Recommended FPGA version of a board.</summary>
        string GetRecommendedFpgaVersion(int boardIndex);
        /// <summary>FPGA description of a board.</summary>
        string GetFpgaDescription(int boardIndex);
        /// <summary>Version of a board.</summary>
        string GetBoardVersion(int boardIndex);
        /// <summary>Sets the version of a board.</summary>
        void SetBoardVersion(int boardIndex, string version);
        /// <summary>Serial number of a board.</summary>
        string GetBoardSerialNumber(int boardIndex);
        /// <summary>Sets the serial number of a board.</summary>
        void SetBoardSerialNumber(int boardIndex, string serialNumber);
        /// <summary>Backup model number of a board.</summary>
        string GetBoardModelNumberBackup(int boardIndex);
        /// <summary>Sets the backup model number of a board.</summary>
        void SetBoardModelNumberBackup(int boardIndex, string ModelNumber);
        /// <summary>Notes of a board.</summary>
        string GetBoardNotes(int boardIndex);
        /// <summary>Seed of a board.</summary>
        string GetSeed(int boardIndex);
        /// <summary>Sets the notes of a board.</summary>
        void SetBoardNotes(int boardIndex, string notes);
        /// <summary>Maximum recorded temperature of a board.</summary>
        int GetBoardMaximumTemperature(int BoardIndex);
        /// <summary>Resets the maximum recorded temperature.</summary>
        bool ResetBoardMaximumTemperature { get; set; }
        /// <summary>Writes the board information.</summary>
        void BoardWrite(int boardIndex, string authorization);
        /// <summary>Catalog of the board files of a type.</summary>
        string BoardCatalog(int boardIndex, int fileType);
        /// <summary>Reads a board file.</summary>
        void ReadBoardFile(int boardIndex, string name, ref byte[] data);
        /// <summary>Writes a board file.</summary>
        void WriteBoardFile(int boardIndex, string name, byte[] data);

        /// <summary>Number of file systems.</summary>
        int FileSystemCount { get; }
        /// <summary>Name of a file system.</summary>
        string FileSystemName(int Index);
        /// <summary>Index of the active file system.</summary>
        int FileSystemActiveIndex { get; set; }
        /// <summary>Name of the active file system.</summary>
        string FileSystemActiveName { get; set; }
        /// <summary>Writes the active file system.</summary>
        void FileSystemApply();
        /// <summary>Catalog of the active file system.</summary>
        string FileSystemCatalog { get; }
        /// <summary>Free space.</summary>
        int FileSystemAvailable { get; }
        /// <summary>Capacity.</summary>
        int FileSystemCapacity { get; }
        /// <summary>Whether a file exists.</summary>
        bool FileSystemExists(string Filename);
        /// <summary>Deletes a file.</summary>
        void FileSystemDelete(string Filename);
        /// <summary>Loads a host file into the file system.</summary>
        void FileSystemLoad(string Source, string Destination);
        /// <summary>Reads a file.</summary>
        byte[] FileSystemRead(string Filename);
        /// <summary>Saves a file to the host.</summary>
        void FileSystemSave(string Source, string Destination);
        /// <summary>Writes a file.</summary>
        void FileSystemWrite(string Filename, ref byte[] Content);

        /// <summary>Number of triggers.</summary>
        int TriggerCount { get; }
        /// <summary>A trigger by index.</summary>
        ICoreTrigger GetTrigger(int index);

        /// <summary>License host id.</summary>
        string HostId { get; }
        /// <summary>Installed licenses.</summary>
        string InstalledLicenses { get; }
        /// <summary>Module assignments of the licenses.</summary>
        string ModuleAssignments { get; }
        /// <summary>Restarts the license connection.</summary>
        void RestartLicenseConnection();
        /// <summary>Upgrade licenses.</summary>
        string UpgradeLicenses { get; }
        /// <summary>Core replacement licenses.</summary>
        string CoreReplacementLicenses { get; }
        /// <summary>Validates an upgrade license.</summary>
        bool ValidateUpgradeLicense(string Option, string SerialNumber);
        /// <summary>Validates a core replacement license.</summary>
        bool ValidateCoreReplacementLicense(string Feature, string SerialNumber, string ReplacementId);
        /// <summary>Removes an upgrade license.</summary>
        bool RemoveUpgradeLicense(string Feature, string SerialNumber);
        /// <summary>Removes a core replacement license.</summary>
        bool RemoveCoreReplacementLicense(string Feature, string SerialNumber, string ReplacementId);

        /// <summary>The peripheral manager.</summary>
        IPeripheralManager PeripheralManager { get; }

        /// <summary>Sets a generic value.</summary>
        void SetValue(string key, string value);
        /// <summary>Gets a generic value.</summary>
        string GetValue(string key);
        /// <summary>Gets a generic value, or defaultValue if it is not set.</summary>
        string GetValue(string key, string defaultValue);

        /// <summary>Caching level.</summary>
        CachingLevels CachingLevel { get; set; }

        /// <summary>Writes the calibration data.</summary>
        void WriteCalibrationData();
    }
}
