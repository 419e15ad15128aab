using Keysight.ModularInstruments.Core.Module;
using Keysight.ModularInstruments.Core.Register;

namespace SimulatedModule
{
    /// <summary>
    /// The module's register map: the common registers, buffers and JTAG registers of CommonReg
    /// in the V1 layout, a carrier control register and the plug-in flash and version registers.
    /// Registers are named "M0001A_Name" and found by their NameBase, e.g. "Timer".
    /// </summary>
    public class MockModuleReg : CommonReg
    {
        /// <summary>Offset of the carrier control register.</summary>
        public const int ControlOffset = 0x500;

        /// <summary>Offset of the first plug-in register.</summary>
        public const int PlugInOffset = 0x600;

        /// <summary>
        /// Creates the common registers with their default bit fields, then the carrier and
        /// plug-in groups.
        /// </summary>
        public MockModuleReg(string moduleName, ICoreModule module)
            : base(moduleName, module)
        {
            CommonRegDefs defs = CreateCommonRegisters(null, null, null, null, null, null, null, null, null, null, null, null,
                null, null, CommonRegDefs.CommonRegAddr_V1);

            IRegDriver driver = module.RegDriver;
            RegFactory factory = new RegFactory(module, Reg32.ConstructReg);

            Reg32 control = new Reg32(moduleName + "_Control", ControlOffset, null, driver);
            FlashError = new BitField(control.Name + ":FlashError", 0, 1, control);
            PlugInFlashError = new BitField(control.Name + ":PlugInFlashError", 1, 1, control);
            PlugInJtagEnable = new BitField(control.Name + ":PlugInJtagEnable", 2, 1, control);
            RegArrayCarrier = new IRegister[] { control };

            Reg32 flashCmd = new Reg32(moduleName + "_PlugInFlashCmd", PlugInOffset, typeof(CommonPluginFlashCmdBF), RegType.WO32, driver);
            factory.CreateBitFields(defs.SlugDefs_SlugFlashCmd, flashCmd, moduleName, string.Empty);
            PlugInFlashLock = new Reg32(moduleName + "_PlugInFlashLock", PlugInOffset + 4, null, driver);
            Reg32 fpgaVersion = new Reg32(moduleName + "_PlugInFpgaVersion", PlugInOffset + 8, typeof(CommonPluginFpgaVerBF), RegType.RO32, driver);
            factory.CreateBitFields(defs.BFDefs_SlugFpgaVersion, fpgaVersion, moduleName, string.Empty);
            RegArrayPlugIn = new IRegister[] { flashCmd, PlugInFlashLock, fpgaVersion };

            PlugInFlashCmd = new Reg32T<CommonPluginFlashCmdBF>(flashCmd);
            SlugFpgaVersion = new Reg32T<CommonPluginFpgaVerBF>(fpgaVersion);
        }

        /// <summary>Carrier flash error bit.</summary>
        public IBitField FlashError { get; private set; }

        /// <summary>Plug-in flash error bit.</summary>
        public IBitField PlugInFlashError { get; private set; }

        /// <summary>Enables the plug-in JTAG chain.</summary>
        public IBitField PlugInJtagEnable { get; private set; }

        /// <summary>Plug-in flash command register.</summary>
        public Reg32T<CommonPluginFlashCmdBF> PlugInFlashCmd { get; private set; }

        /// <summary>Plug-in flash lock register.</summary>
        public Reg32 PlugInFlashLock { get; private set; }

        /// <summary>
        /// Applies the carrier group.
        /// </summary>
        public override void ApplyCarrierRegs(IRegDriver driver, bool bForceApply)
        {
            mModule.RegApply(driver, RegArrayCarrier, bForceApply);
        }

        /// <summary>
        /// Applies the plug-in group.
        /// </summary>
        public override void ApplyPlugInRegs(IRegDriver driver, bool bForceApply)
        {
            mModule.RegApply(driver, RegArrayPlugIn, bForceApply);
        }
    }
}
