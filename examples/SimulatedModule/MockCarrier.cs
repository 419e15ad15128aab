using Keysight.ModularInstruments.Core;
using Keysight.ModularInstruments.Core.Board;
using Keysight.ModularInstruments.Core.Flash;
using Keysight.ModularInstruments.Core.Fpga;
using Keysight.ModularInstruments.Core.Module;
using Keysight.ModularInstruments.Core.Register;

namespace SimulatedModule
{
    /// <summary>
    /// The module's carrier board: AbstractCarrier with its one FPGA, whose version is read from
    /// the given version fields.
    /// </summary>
    public class MockCarrier : AbstractCarrier
    {
        /// <summary>
        /// A carrier whose board information and FPGA image live in the given flash.
        /// </summary>
        public MockCarrier(INonvolatileFileSystem boardInfoFiles, AbstractFlash flash, uint blocksUsedForFpgaBitFile,
            IBitField fpgaVersionMajor, IBitField fpgaVersionMinor, IBitField fpgaVersionRev, ICoreModule parent, string minimumFpgaVersion)
            : base(boardInfoFiles, flash, blocksUsedForFpgaBitFile, fpgaVersionMajor, fpgaVersionMinor, fpgaVersionRev, parent, minimumFpgaVersion)
        {
        }

        /// <summary>
        /// One FPGA, named "FPGA".
        /// </summary>
        protected override ICoreFpga[] CreateFpgas(IBitField fpgaVersionMajor, IBitField fpgaVersionMinor, IBitField fpgaVersionRev,
            string fpgaMinimumVersion, AbstractFpgaBitFile fpgaBitFileDelegate)
        {
            return new ICoreFpga[] { new CommonFpga("FPGA", fpgaVersionMajor, fpgaVersionMinor, fpgaVersionRev, fpgaMinimumVersion, fpgaBitFileDelegate) };
        }
    }
}
