namespace Keysight.ModularInstruments.Core.Secure
{
    /// <summary>
    /// Read access to a module's privileged nonvolatile settings (identity, options and
    /// calibration data), plus the few operations drivers perform on them.
    /// </summary>
    public interface ISecureSettings
    {
        /// <summary>
        /// Gets the serial number.
        /// </summary>
        string SerialNumber { get; }

        /// <summary>
        /// Gets the manufacturing number.
        /// </summary>
        string ManufacturingNumber { get; }

        /// <summary>
        /// Gets a comma separated summary of the installed options.
        /// </summary>
        string OptionSummary { get; }

        /// <summary>
        /// Gets the stored adjustment entries, one per line.
        /// </summary>
        string AdjustmentInformation { get; }

        /// <summary>
        /// Gets the stored verification entries, one per line.
        /// </summary>
        string VerificationInformation { get; }

        /// <summary>
        /// Gets the date of the module's most recent verification.
        /// </summary>
        string ModuleVerifyDate { get; }

        /// <summary>
        /// Gets the module calibration interval in days.
        /// </summary>
        int ModuleCalInterval { get; }

        /// <summary>
        /// Gets the instrument calibration interval in days.
        /// </summary>
        int InstrumentCalInterval { get; }

        /// <summary>
        /// Gets the number of days before the due date at which calibration is reminded.
        /// </summary>
        int CalDueReminder { get; }

        /// <summary>
        /// Gets whether periodic calibration is enabled.
        /// </summary>
        bool EnablePeriodicCal { get; }

        /// <summary>
        /// Gets the pending (not yet written) periodic calibration flag.
        /// </summary>
        bool PendingEnablePeriodicCal { get; }

        /// <summary>
        /// Lowers the hardware options to the given option code string.
        /// </summary>
        void DowngradeOptions(string value);

        /// <summary>
        /// Gets whether the named option is supported by the current options.
        /// </summary>
        bool VerifyCapability(string optionName);
    }
}
