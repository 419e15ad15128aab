using System;
using Keysight.ModularInstruments.Core.Secure;

namespace Keysight.ModularInstruments.Core.Calibration
{
    /// <summary>
    /// This class hosts the verification information for a module.
    /// This class is used in both the instrument software and
    /// in the firmware.
    /// <para>It works together with the <see cref="ModuleSettings"/> class</para>
    /// </summary>
    public class ModuleCalibrationVerification : ICalibrationVerification
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ModuleCalibrationVerification"/> class.
        /// <para>Usually the secure settings are obtained with the
        /// GetModuleSettings helper(s) in <see cref="SecureSettings"/></para>
        /// </summary>
        /// <param name="settings">The settings.</param>
        public ModuleCalibrationVerification(ISecureSettings settings)
        {
            ModuleSettings = settings;
        }

        #region Public interface

        /// <summary>
        /// Gets the module identifier.
        /// </summary>
        public string InstrumentIdentifier
        {
            // A module is identified by its serial number alone, so it has no signature prefix.
            get { return ModuleSettings.SerialNumber; }
        }

        /// <summary>
        /// Returns the proprietary information that has been stored
        /// in the module firmware after an adjustment.
        /// </summary>
        public string AdjustmentInformation
        {
            get { return ModuleSettings.AdjustmentInformation; }
        }

        /// <summary>
        /// Returns the proprietary information that has been stored
        /// in the module firmware after a verification.
        /// </summary>
        public string VerificationInformation
        {
            get { return ModuleSettings.VerificationInformation; }
        }

        /// <summary>
        /// Gets the verification version.
        /// </summary>
        public string VerificationVersion
        {
            get
            {
                return DEFAULT_VERIFICATION_VERSION;
            }
        }

        /// <summary>
        /// Determines whether the verification information for the instrument
        /// is compatible with the expected (current) version available
        /// for application.
        /// </summary>
        public bool IsVerificationCompatible
        {
            get
            {
                var verificationVersion = this.VerificationVersion;
                if (string.IsNullOrEmpty(verificationVersion))
                    return true;

                return verificationVersion.Equals(FIRST_VERIFICATION_VERSION,
                    StringComparison.InvariantCultureIgnoreCase);
            }
        }

        /// <summary>
        /// Gets the verification due date.
        /// </summary>
        public string DueDate
        {
            get
            {
                try
                {
                    // Uses the pending setting instead of EnablePeriodicCal, so a change not yet
                    // applied already shows here.
                    if (!ModuleSettings.PendingEnablePeriodicCal)
                    {
                        return "n/a";
                    }

                    var date = ModuleSettings.ModuleVerifyDate;
                    // Not-applicable is checked before unknown; a date that counts as both comes
                    // out as "n/a".
                    if (Secure.SecureSettings.IsNotApplicableDate(date))
                    {
                        return "n/a";
                    }

                    if (Secure.SecureSettings.IsUnknownDate(date))
                    {
                        return "unknown";
                    }

                    DateTime moduleCalDate;
                    // Tries the current culture first, then the secure settings parser. Anything
                    // it cannot parse becomes "unknown".
                    if (!DateTime.TryParse(date, out moduleCalDate))
                    {
                        var result = Secure.SecureSettings.ParseDate(date);
                        if (result is DateTime)
                        {
                            moduleCalDate = (DateTime)result;
                        }
                        else
                        {
                            return "unknown";
                        }
                    }

                    // A zero-tick date, DateTime.MinValue, means no calibration date was recorded,
                    // so the result is "n/a" instead of a due date in year one.
                    if (moduleCalDate.Ticks == 0)
                    {
                        return "n/a";
                    }

                    return moduleCalDate.AddDays(this.ModuleSettings.ModuleCalInterval).ToShortDateString();
                }
                catch
                {
                    return "unknown";
                }
            }
        }

        /// <summary>
        /// Returns the instrument verification status.
        /// </summary>
        public CalibrationStatus Status
        {
            get
            {
                try
                {
                    string dueDate = this.DueDate;
                    // The words "unknown" and "n/a" returned by DueDate map to Invalid and
                    // Disabled. Anything else is parsed as a date.
                    if (Secure.SecureSettings.IsUnknownDate(dueDate))
                    {
                        return CalibrationStatus.Invalid;
                    }
                    else if (Secure.SecureSettings.IsNotApplicableDate(dueDate))
                    {
                        return CalibrationStatus.Disabled;
                    }

                    var today = System.DateTime.Now;
                    // Parses with the current culture, the same culture ToShortDateString used to
                    // write it. If the culture changes in between, parsing can fail and the result
                    // is Invalid.
                    var moduleDecomissionedDate = DateTime.Parse(dueDate);

                    if (today > moduleDecomissionedDate)
                    {
                        return CalibrationStatus.Expired;
                    }
                    else if (today.AddDays(this.ModuleSettings.CalDueReminder) > moduleDecomissionedDate)
                    {
                        return CalibrationStatus.Warning;
                    }
                    else
                    {
                        return CalibrationStatus.Calibrated;
                    }
                }
                catch
                {
                    return CalibrationStatus.Invalid;
                }
            }
        }

        #endregion

        #region Private data

        /// <summary>
        /// Returns the module settings.
        /// </summary>
        private ISecureSettings ModuleSettings { get; set; }

        #endregion

        /// <summary>Verification Version for a fresh module.
        /// </summary>
        /// <remarks>set to 0 for now</remarks>
        public const string FIRST_VERIFICATION_VERSION = "0";

        /// <summary>
        /// The alias to the device Verification Version.
        /// </summary>
        public const string DEFAULT_VERIFICATION_VERSION = "0";
    }
}
