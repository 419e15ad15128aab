using System;
using System.Collections.Generic;
using Keysight.ModularInstruments.Common.IO;
using Keysight.ModularInstruments.Core;
using Keysight.ModularInstruments.Core.Board;
using Keysight.ModularInstruments.Core.Flash;
using Keysight.ModularInstruments.Core.Fpga;
using Keysight.ModularInstruments.Core.InternalTest;
using Keysight.ModularInstruments.Core.Module;
using Keysight.ModularInstruments.Core.Register;
using Keysight.ModularInstruments.Core.Utility;

namespace SimulatedModule
{
    /// <summary>
    /// The M0001A module on AbstractCoreModule: its register map, carrier and plug-in boards,
    /// events and self-test. It is built in the order the base class lays out: the base
    /// constructor (sessions, register driver, hardware simulation), the register map,
    /// PostRegCreationInit (boards, status events, license proxy, secure settings, then
    /// ConfigureForSimulation with the SimulatedSerialNumbers option), then Initialize.
    /// </summary>
    public class MockModule : AbstractCoreModule
    {
        private const string MinimumFpgaVersion = "1.0.0";
        private const uint FlashBlockSize = MockModuleHardware.FlashBlockSize;
        private const uint FlashBlockCount = MockModuleHardware.FlashBlockCount;
        private const ushort InfoBlock = 15;
        private const int ChassisAttribute = 1073676806;

        private readonly MockModuleReg mRegisters;

        /// <summary>
        /// Opens the module on a session; options are the factory's option map.
        /// </summary>
        public MockModule(IApiSession apiSession, ISession session, Dictionary<string, string> options)
            : base(apiSession, "M0001A", (int)ModuleNameDeviceID.M0001A_MockModule, session, null, options)
        {
            mRegisters = new MockModuleReg(ModelNumber, this);
            RegManager = mRegisters;
            ExtendedRegisterCreation();

            PostRegCreationInit(null, mRegisters.PlugInFlashError, null, null);
            Initialize();
        }

        /// <summary>
        /// Sets up the hardware, the events and the self-test.
        /// </summary>
        public override void Initialize()
        {
            InitializeHardware();
            CoreEvents = new MockModuleEvents(mRegisters);

            InstrumentTestManager testManager = new InstrumentTestManager(this, ErrorLog);
            testManager.Add(new InterruptTest(this, ErrorLog));
            TestManager = testManager;

            FinishConstruction();
        }

        /// <summary>
        /// Marks the module as constructed.
        /// </summary>
        public override void FinishConstruction()
        {
            IsFinishedConstruction = true;
        }

        /// <summary>
        /// Writes the register map to the hardware, then runs the optional register script.
        /// </summary>
        public override void InitializeHardware()
        {
            mRegisters.ApplyAllRegs(RegDriver, true);
            ExtendedInitializeHardware();
        }

        /// <summary>
        /// On a simulated session the module runs on MockModuleHardware.
        /// </summary>
        protected override void SetupHardwareSimulation(ISession visaSession)
        {
            MockSession session = visaSession as MockSession;
            if (session != null)
            {
                mHardwareSimulation = new MockModuleHardware(session);
            }
        }

        /// <summary>
        /// Configures the secure settings for simulation, then gives the blank simulated carrier
        /// the module's serial number, as a real carrier's flash holds it.
        /// </summary>
        protected override void ConfigureForSimulation(string simulatedSerialNumbers)
        {
            base.ConfigureForSimulation(simulatedSerialNumbers);
            ICoreBoard carrier = GetBoard(CoreBoardIndex.Carrier);
            if (carrier != null && SecureSettings != null)
            {
                carrier.BoardInfo.SerialNumber = SerialNumber;
            }
        }

        /// <summary>The PXI slot of the session.</summary>
        protected override int GeographicAddress
        {
            get { return PxiSessionBAR0.SlotNumber; }
        }

        /// <summary>The chassis number of the session (its PXI chassis attribute).</summary>
        public override int Chassis
        {
            get { return PxiSessionBAR0.GetSessionAttribute(ChassisAttribute); }
        }

        /// <summary>True when a plug-in board was created.</summary>
        public override bool PlugInPresent
        {
            get { return GetBoardCount() > 1; }
        }

        /// <summary>Checks the device id and the plug-in.</summary>
        public override ModuleErrors ValidateModule(ModuleErrors throwExceptionOn)
        {
            return ValidateModule(ModuleNameDeviceID.M0001A_MockModule, throwExceptionOn);
        }

        /// <summary>The module has no front-panel LED.</summary>
        public override void FrontPanelLed(LedColors color)
        {
            throw new NotSupportedException("The M0001A has no front-panel LED.");
        }

        /// <summary>The event bit of a module event.</summary>
        protected override Enum ModuleEventToBF(ModuleEvent value)
        {
            return MockModuleEvents.ToBitField(value);
        }

        /// <summary>The events the module reports.</summary>
        public override ModuleEvent[] SupportedEvents
        {
            get { return new[] { ModuleEvent.BusError, ModuleEvent.InternalError, ModuleEvent.WatchdogTimeout, ModuleEvent.WatchdogCommand, ModuleEvent.Simulated }; }
        }

        /// <summary>
        /// Asserts an event on the simulated device at once (the delay is not simulated).
        /// </summary>
        public override void GenerateEvent(ModuleEvent which, double delay)
        {
            MockModuleHardware hardware = mHardwareSimulation as MockModuleHardware;
            if (hardware == null)
            {
                throw new NotSupportedException("Events are generated only on the simulated device.");
            }
            hardware.Assert(CoreEvents.GetEventMask(ModuleEventToBF(which)));
        }

        /// <summary>The carrier, with its flash error bit and minimum FPGA version.</summary>
        protected override AbstractBoard CreateBoardCarrier()
        {
            return CreateBoardCarrier(mRegisters.FlashError, MinimumFpgaVersion);
        }

        /// <summary>
        /// The carrier: board information in the last block of its flash (the device's flash
        /// chip, driven through the common flash registers and buffer), FPGA version from the
        /// VersionSlot register.
        /// </summary>
        protected override AbstractBoard CreateBoardCarrier(IBitField flashError, string minimumFpgaVersion)
        {
            AbstractFlash flash = new NumonyxFlash(FlashBlockSize * FlashBlockCount, FlashBlockSize, FlashBlockCount, FlashBlockSize, 0,
                flashError, false, CommonReg.Status.Field(CommonStatusBF.FlashBusy), CommonReg.FlashCmd.Field(CommonFlashCmdBF.Cmd),
                CommonReg.FlashCmd.Field(CommonFlashCmdBF.ByteAddr), null, CommonReg.FlashLength, CommonReg.FlashBuf, null);
            Reg32T<CommonVersionSlotBF> version = CommonReg.VersionSlot;
            return new MockCarrier(CreateCarrierFlashFileSystem(flash), flash, FlashBlockCount - 1,
                version.Field(CommonVersionSlotBF.Major), version.Field(CommonVersionSlotBF.Minor), version.Field(CommonVersionSlotBF.Rev),
                this, minimumFpgaVersion);
        }

        /// <summary>The plug-in, with the minimum FPGA version.</summary>
        protected override AbstractBoard CreateBoardPlugIn(IBitField plugInJtagEnable, IBitField flashError, Reg32T<CommonPluginFlashCmdBF> flashCmdReg, Reg32 flashLockReg)
        {
            return CreateBoardPlugIn(plugInJtagEnable, flashError, flashCmdReg, flashLockReg, MinimumFpgaVersion);
        }

        /// <summary>
        /// The plug-in: board information in the last block of its flash (read through the
        /// plug-in flash buffer), FPGA version from the plug-in version register, which is also
        /// its RegFpgaVersion.
        /// </summary>
        protected override AbstractBoard CreateBoardPlugIn(IBitField plugInJtagEnable, IBitField flashError, Reg32T<CommonPluginFlashCmdBF> flashCmdReg, Reg32 flashLockReg, string minimumFpgaVersion)
        {
            AbstractFlash flash = new VolatileFlash(FlashBlockSize * FlashBlockCount, FlashBlockSize, FlashBlockCount,
                CommonReg.SlugFlashBuf, CommonReg.Status.Field(CommonStatusBF.SlugFlashBusy), flashError);
            Reg32T<CommonPluginFpgaVerBF> version = CommonReg.SlugFpgaVersion;
            return new BoardSimplePlugIn(CreatePlugInFlashFileSystem(1, flash), flash, FlashBlockCount - 1,
                version.Field(CommonPluginFpgaVerBF.Major), version.Field(CommonPluginFpgaVerBF.Minor), version.Field(CommonPluginFpgaVerBF.Rev),
                this, DataSwapping.None, null, null, minimumFpgaVersion, BoardVersionFormats.None) { RegFpgaVersion = mRegisters.PlugInFpgaVersion };
        }

        /// <summary>
        /// The carrier files: board information, license store and the two secure settings copies.
        /// </summary>
        protected override List<NonvolatileFileInfo> CreateCarrierFlashFileInfo()
        {
            List<NonvolatileFileInfo> files = CreatePlugInFlashFileInfo(0);
            files.Add(new NonvolatileFileInfo((int)NonvolatileFileID.LicenseStore, NonvolatileFileType.Binary, InfoBlock, 0x400, 0x400, "LicenseStore"));
            files.Add(new NonvolatileFileInfo((int)NonvolatileFileID.SecureSettings, NonvolatileFileType.Binary, InfoBlock, 0x800, 0x800, "SecureSettings", false));
            files.Add(new NonvolatileFileInfo((int)NonvolatileFileID.SecureSettingsBackup, NonvolatileFileType.Binary, InfoBlock, 0x1000, 0x800, "SecureSettingsBackup", false));
            return files;
        }

        /// <summary>
        /// The board information files.
        /// </summary>
        protected override List<NonvolatileFileInfo> CreatePlugInFlashFileInfo(int pluginIndex)
        {
            return new List<NonvolatileFileInfo>
            {
                new NonvolatileFileInfo((int)NonvolatileFileID.SerialNumber, NonvolatileFileType.String, InfoBlock, 0x000, 0x20, "SerialNumber"),
                new NonvolatileFileInfo((int)NonvolatileFileID.BoardVersion, NonvolatileFileType.String, InfoBlock, 0x020, 0x20, "BoardVersion"),
                new NonvolatileFileInfo((int)NonvolatileFileID.ModelNumberBackup, NonvolatileFileType.String, InfoBlock, 0x040, 0x20, "ModelNumberBackup"),
                new NonvolatileFileInfo((int)NonvolatileFileID.MaximumTemperature, NonvolatileFileType.String, InfoBlock, 0x060, 0x20, "MaximumTemperature"),
                new NonvolatileFileInfo((int)NonvolatileFileID.Notes, NonvolatileFileType.String, InfoBlock, 0x100, 0x100, "Notes")
            };
        }

        /// <summary>The FPGA images are not part of the example.</summary>
        public override string GetAvailableFpgaVersions(int BoardIndex)
        {
            return string.Empty;
        }

        /// <summary>FPGA programming is not part of the example.</summary>
        public override FpgaUpdateStatusEnum ProgramFpga(int BoardIndex, int FpgaIndex, string FilePath, bool Validate, bool WaitForProgram)
        {
            throw new NotSupportedException("FPGA programming is not part of the example.");
        }

        /// <summary>FPGA programming is not part of the example.</summary>
        public override FpgaUpdateStatusEnum WaitForProgramComplete(int BoardIndex, int FpgaIndex, int TimeoutMilliseconds, out string Status, out int Progress)
        {
            throw new NotSupportedException("FPGA programming is not part of the example.");
        }
    }
}
