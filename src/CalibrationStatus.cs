namespace Keysight.ModularInstruments.Core
{
    /// <summary>
    /// Calibration verification status of a module or an instrument.
    /// </summary>
    public enum CalibrationStatus
    {
        /// <summary>The verification information cannot be read or is missing.</summary>
        Invalid,
        /// <summary>The instrument's own verification is in date.</summary>
        Valid,
        /// <summary>In date, as computed from the module verification dates.</summary>
        Calibrated,
        /// <summary>In date, but the due date is within the reminder period.</summary>
        Warning,
        /// <summary>The due date has passed.</summary>
        Expired,
        /// <summary>Periodic calibration is turned off.</summary>
        Disabled
    }
}
