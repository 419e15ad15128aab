/*
 * Declares the board contract: board info, file system, FPGA bit file and flash access, the model
 * name, bit-file writes to flash with progress and finished callbacks, plug-in power cycling and
 * register refresh.
 */
using Keysight.ModularInstruments.Core.Fpga;
using Keysight.ModularInstruments.Core.Flash;

namespace Keysight.ModularInstruments.Core.Board
{
    /// <summary>
    /// Its parameters match ICoreBoard.PowerCyclePlugIn, so that method can be bound to it.
    /// </summary>
    public delegate void PowerCyclePlugInDelegate(int powerOffTimeMillisec, int delayAfterPowerOnMillisec, BitFileWriteProgressDelegate bitFileWriteProgressFunc);

    public interface ICoreBoard : IBoard
    {
        IBoardInfo BoardInfo { get; }
        INonvolatileFileSystem FileSystem { get; }
        AbstractFpgaBitFile FpgaBitFile { get; }
        AbstractFlash Flash { get; }
        string BoardModelName { get; }
        void WriteBitFileToFlash(string filePath, string boardTypeVersion, BitFileWriteProgressDelegate progressFunc, BitFileWriteFinishedDelegate writeFinishedFunc);
        void WriteBitFileToFlashWithValidate(string filePath, string boardTypeVersion, BitFileWriteProgressDelegate progressFunc, BitFileWriteFinishedDelegate writeFinishedFunc, bool validate);
        void PowerCyclePlugIn(int powerOffTimeMillisec, int delayAfterPowerOnMillisec, BitFileWriteProgressDelegate bitFileWriteProgressFunc);
        void RegisterRefresh();
    }
}
