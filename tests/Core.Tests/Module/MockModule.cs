using System;
using System.Collections.Generic;
using Keysight.ModularInstruments.Common.IO;
using Keysight.ModularInstruments.Core;
using Keysight.ModularInstruments.Core.ABus;
using Keysight.ModularInstruments.Core.Board;
using Keysight.ModularInstruments.Core.Module;
using Keysight.ModularInstruments.Core.Register;
using Keysight.ModularInstruments.Core.Secure;
using Keysight.ModularInstruments.Core.Utility;

namespace Core.Tests.Module
{
    /// <summary>
    /// The smallest driver module on AbstractCoreModule: M0001A on a session, no register map and
    /// no boards. It follows the base class's init order: constructor, PostRegCreationInit (status
    /// events, license proxy, secure settings, ConfigureForSimulation), then Initialize.
    /// </summary>
    public class MockModule : AbstractCoreModule
    {
        public MockModule(IApiSession apiSession, ISession session, Dictionary<string, string> options)
            : base(apiSession, "M0001A", (int)ModuleNameDeviceID.M0001A_MockModule, session, null, options)
        {
            PostRegCreationInit(0);
            Initialize();
        }

        public bool WasDisposed { get { return mWasDisposed; } }

        public void AttachABus(IABusAccess abus) { ABus = abus; }

        public override void Initialize() { FinishConstruction(); }

        public override void FinishConstruction() { IsFinishedConstruction = true; }

        protected override int GeographicAddress { get { return PxiSessionBAR0.SlotNumber; } }

        public override int Chassis { get { return 1; } }

        public override bool PlugInPresent { get { return false; } }

        public override void InitializeHardware() { }

        public override ModuleErrors ValidateModule(ModuleErrors throwExceptionOn)
        {
            return ValidateModule(ModuleNameDeviceID.M0001A_MockModule, throwExceptionOn);
        }

        public override void FrontPanelLed(LedColors color) { throw new NotSupportedException(); }

        protected override Enum ModuleEventToBF(ModuleEvent value) { throw new NotSupportedException(); }

        public override ModuleEvent[] SupportedEvents { get { return new ModuleEvent[0]; } }

        public override void GenerateEvent(ModuleEvent which, double delay) { throw new NotSupportedException(); }

        protected override AbstractBoard CreateBoardCarrier(IBitField flashError, string minimumFpgaVersion) { return null; }

        protected override AbstractBoard CreateBoardCarrier() { return null; }

        protected override AbstractBoard CreateBoardPlugIn(IBitField plugInJtagEnable, IBitField flashError, Reg32T<CommonPluginFlashCmdBF> flashCmdReg, Reg32 flashLockReg, string minimumFpgaVersion) { return null; }

        public override string GetAvailableFpgaVersions(int BoardIndex) { return string.Empty; }

        public override FpgaUpdateStatusEnum ProgramFpga(int BoardIndex, int FpgaIndex, string FilePath, bool Validate, bool WaitForProgram) { throw new NotSupportedException(); }

        public override FpgaUpdateStatusEnum WaitForProgramComplete(int BoardIndex, int FpgaIndex, int TimeoutMilliseconds, out string Status, out int Progress) { throw new NotSupportedException(); }

        /// <summary>No carrier flash here: the settings start from the simulated defaults.</summary>
        protected override ISecureSettings CreateSecureSettings()
        {
            return new SecureSettings("SN00000000", ModelNumber, LicenseProxy);
        }
    }
}
