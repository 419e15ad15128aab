namespace Keysight.ModularInstruments.Core
{
    /// <summary>
    /// Calibration verification information of a module or an instrument.
    /// </summary>
    public interface ICalibrationVerification
    {
        /// <summary>Identifier the verification records end with.</summary>
        string InstrumentIdentifier { get; }

        /// <summary>Information stored after an adjustment.</summary>
        string AdjustmentInformation { get; }

        /// <summary>Information stored after a verification.</summary>
        string VerificationInformation { get; }

        /// <summary>Version of the verification information.</summary>
        string VerificationVersion { get; }

        /// <summary>True when the verification information has the expected version.</summary>
        bool IsVerificationCompatible { get; }

        /// <summary>Verification due date, "n/a" when disabled, "unknown" when it cannot be read.</summary>
        string DueDate { get; }

        /// <summary>Verification status.</summary>
        CalibrationStatus Status { get; }
    }
}
