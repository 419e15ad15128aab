using Keysight.ModularInstruments.Core.Module;
using Keysight.ModularInstruments.Core.Register;

namespace SimulatedModule
{
    /// <summary>
    /// The module's register map: the common registers, buffers and JTAG registers of CommonReg
    /// in the V1 layout, a carrier control register with the flash error bits and the plug-in
    /// FPGA version register.
    /// Registers are named "M0001A_Name" and found by their NameBase, e.g. "Timer".
    /// </summary>
    public class MockModuleReg : CommonReg
    {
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

            Reg32 control = new Reg32(moduleName + "_Control", 0x500, null, driver);
            FlashError = new BitField(control.Name + ":FlashError", 0, 1, control);
            PlugInFlashError = new BitField(control.Name + ":PlugInFlashError", 1, 1, control);
            RegArrayCarrier = new IRegister[] { control };

            Reg32 fpgaVersion = new Reg32(moduleName + "_PlugInFpgaVersion", 0x600, typeof(CommonPluginFpgaVerBF), RegType.RO32, driver);
            new RegFactory(module, Reg32.ConstructReg).CreateBitFields(defs.BFDefs_SlugFpgaVersion, fpgaVersion, moduleName, string.Empty);
            PlugInFpgaVersion = fpgaVersion;
            RegArrayPlugIn = new IRegister[] { fpgaVersion };
            SlugFpgaVersion = new Reg32T<CommonPluginFpgaVerBF>(fpgaVersion);
        }

        /// <summary>Carrier flash error bit.</summary>
        public IBitField FlashError { get; private set; }

        /// <summary>Plug-in flash error bit.</summary>
        public IBitField PlugInFlashError { get; private set; }

        /// <summary>The plug-in FPGA version register at 0x600.</summary>
        public IRegister PlugInFpgaVersion { get; private set; }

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
