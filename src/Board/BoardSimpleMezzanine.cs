namespace Keysight.ModularInstruments.Core.Board
{
    using Flash;
    using Keysight.ModularInstruments.Core.Fpga;
    using Module;
    using Register;
    using System;

    /// <summary>
    /// For use in PXIe mezzanines which use on-board clocking. Simply provides the
    /// board's model name to boards that need such functionality.
    /// </summary>
    /// <remarks>
    /// Modeled based on BoardMildStationMezzanine, it has now been extended to simply 
    /// provide the board's model name to any implementations.
    /// </remarks>
    public class BoardSimpleMezzanine : AbstractBoard
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="BoardSimpleMezzanine"/> class.
        /// </summary>
        /// <param name="boardInfoFiles">Flash-based file system.</param>
        /// <param name="flash">Flash access to read serial number if FPGA isn't ready.</param>
        /// <param name="parent">The parent of this board.</param>
        /// <param name="boardVersionFormat">Specifies validation for the board version format.</param>
        public BoardSimpleMezzanine(INonvolatileFileSystem boardInfoFiles, AbstractFlash flash, ICoreModule parent, BoardVersionFormats boardVersionFormat)
            : base(boardInfoFiles, flash, 0, null, null, null, parent, string.Empty, boardVersionFormat)
        {
        }

        #region Properties

        /// <summary>
        /// Creates the FPGA objects appropriate to this board.
        /// </summary>
        /// <param name="fpgaVersionMajor">Major version field</param>
        /// <param name="fpgaVersionMinor">Minor version field</param>
        /// <param name="fpgaVersionRev">Rev version field</param>
        /// <param name="fpgaMinimumVersion">String representing minimum supported FPGA version.</param>
        /// <param name="fpgaBitFileDelegate">Provides the bit file structure</param>
        /// <returns>FPGA object(s)</returns>
        protected override ICoreFpga[] CreateFpgas(IBitField fpgaVersionMajor, IBitField fpgaVersionMinor, IBitField fpgaVersionRev, string fpgaMinimumVersion, AbstractFpgaBitFile fpgaBitFileDelegate)
        {
            // The version fields passed in from this class's constructor are null, so the FPGA
            // object built here has no version registers to read.
            return new ICoreFpga[] { new CommonFpga("FPGA", fpgaVersionMajor, fpgaVersionMinor, fpgaVersionRev, fpgaMinimumVersion, fpgaBitFileDelegate) };
        }

        #endregion

        #region Non Public API

        /// <summary>
        /// Gets the board model's name
        /// </summary>
        public override string BoardModelName { get { return string.Empty; } }

        /// <summary>
        /// Writes the file through the board's plain WriteBitFileToFlash; a mezzanine has no module
        /// or FPGA-source checks of its own, so validate adds none.
        /// </summary>
        public override void WriteBitFileToFlashWithValidate(string filePath, string boardTypeVersion, BitFileWriteProgressDelegate progressFunc, BitFileWriteFinishedDelegate writeFinishedFunc, bool validate)
        {
            this.WriteBitFileToFlash(filePath, boardTypeVersion, progressFunc, writeFinishedFunc);
        }
        #endregion
    }
}
