// Stand-in for the Calibration library's field calibration manager interface (outside assembly, not available here).
namespace Keysight.ModularInstruments.Calibration
{
    /// <summary>
    /// Manages field calibration of a module. This library calls no member of it.
    /// </summary>
    public interface IFieldCalibrationManager
    {
    }
}
