// Stand-in for the Calibration library's field calibration event arguments (outside assembly, not available here).
using System;

namespace Keysight.ModularInstruments.Calibration
{
    /// <summary>
    /// Arguments of a field calibration event. This library reads no member of it.
    /// </summary>
    public class FieldCalibrationEventArgs : EventArgs
    {
    }
}
