using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using Keysight.ModularInstruments.Core.Secure;
using Keysight.ModularInstruments.Core.Utility;

namespace Keysight.ModularInstruments.Core.Calibration
{
    /// <summary>
    /// This class hosts the verification information for the instrument
    /// owning the soft front panel and its dependent modules.
    /// A module is said dependent if its calibration should be
    /// verified along with the instrument's calibration.
    /// </summary>
    public class InstrumentCalibrationVerification : ICalibrationVerification
    {
        /// <summary>
        /// Copies both module lists, so later changes to the callers' collections do not affect the
        /// identifier or status.
        /// </summary>
        public InstrumentCalibrationVerification(ISecureSettings instrumentSettings, IEnumerable<IModule> dependentModuleList, IEnumerable<IModule> independentModuleList)
        {
            InstrumentSettings = instrumentSettings;
            DependentModuleList = new List<IModule>(dependentModuleList);
            IndependentModuleList = new List<IModule>(independentModuleList);
        }

        #region Public interface

        /// <summary>
        /// Returns the instrument identifier.
        /// The identifier is made up of:
        /// <ul>
        /// <li> For all dependent modules, its model and serial number.
        /// Each module specification is separated by a comma.</li>
        /// <li> The signature of the above entries.</li>
        /// </ul>
        /// If a module is changed (removed or added)
        /// the instrument identifier changes.
        /// </summary>
        public string InstrumentIdentifier
        {
            get
            {
                // The identifier is cached on first use. Modules changed after that do not alter
                // it, even though each module's secure settings are still read live.
                lock (this)
                {
                    if (string.IsNullOrEmpty(mInstrumentIdentifier))
                    {
                        var models = this.CreateModelsDictionary();
                        // use a StringBuilder to compute the instrument identifier
                        var buffer = new StringBuilder();
                        // Keys are in case-insensitive sorted order and serials are sorted as
                        // well, so the same set of modules always builds the same string in any
                        // slot order.
                        foreach (var key in models.Keys)
                        {
                            var serialNumberList = models[key];

                            // make sure serial number list are always sorted the same way
                            serialNumberList.Sort(StringComparer.InvariantCultureIgnoreCase);

                            foreach (var serialNumber in serialNumberList)
                            {
                                // Each entry starts with a comma. Example: ",M1,S1,M2,S2", which
                                // is then prefixed by the signature.
                                buffer.Append(string.Format(",{0},{1}", key, serialNumber));
                            }
                        }

                        var contentBytes = Encoding.ASCII.GetBytes(buffer.ToString());
                        var signature = Keysight.ModularInstruments.Core.Utility.Support.ComputeSignature(Support.ComputeDigestAlgorithms.MD5, contentBytes);
                        // The first 10 characters of the MD5 signature, in upper case, go in
                        // front. The identifier is therefore "SIGNATURE,model,serial,...". This
                        // assumes the signature is at least 10 characters long.
                        buffer.Insert(0, signature.Substring(0, 10).ToUpperInvariant());

                        mInstrumentIdentifier = buffer.ToString();
                    }

                    return mInstrumentIdentifier;
                }
            }
        }


        /// <summary>
        /// Returns a dictionary where keys are module model numbers
        /// and entries are list of module(s) serial number(s).
        /// </summary>
        /// <returns></returns>
        protected virtual SortedDictionary<string, List<string>> CreateModelsDictionary()
        {
            var moduleList = DependentModuleList;

            // gets all model number in the back plane and create a dictionary
            // where key is the model number and value is the serial number
            // The dictionary is sorted as the algorithm that computes
            // the instrument identifier relies on the client to present
            // data in the same order.
            var models = new SortedDictionary<string, List<string>>(StringComparer.InvariantCultureIgnoreCase);
            // Null modules are skipped. Modules sharing a model number are grouped under one key,
            // and the model key is compared case-insensitively.
            foreach (var module in moduleList)
            {
                if (null != module)
                {
                    // use the model number reported by the instrument interface
                    string moduleModelNumber = ((IInstrument)module).ModelNumber.Trim();
                    var serialNumber = module.SecureSettings.SerialNumber.Trim();
                    if (!models.ContainsKey(moduleModelNumber))
                        models[moduleModelNumber] = new List<string>();

                    models[moduleModelNumber].Add(serialNumber);
                }
            }

            return models;
        }

        /// <summary>
        /// Returns the proprietary information that has been stored
        /// in the instrument's firmware after an adjustment.
        /// This method obtains the instrument identifier and the
        /// information that ends with it.
        /// </summary>
        public string AdjustmentInformation
        {
            get
            {
                string identifier = this.InstrumentIdentifier;
                string result = string.Empty;

                // for each dependent module, get adjustment date & details
                foreach (var module in this.DependentModuleList)
                {
                    if (null != module)
                    {
                        string adjustmentInformation = module.SecureSettings.AdjustmentInformation;
                        string[] sections = adjustmentInformation.Split(new char[] { '\n' });

                        // Seek for the one ending with identifier
                        bool found = false;
                        foreach (var section in sections)
                        {
                            // A record belongs to this instrument only if it ends with the full
                            // current identifier. After any module change the old records stop
                            // matching.
                            if (section.EndsWith(identifier, StringComparison.InvariantCultureIgnoreCase))
                            {
                                found = true;

                                // if result is empty copy section to it
                                // if it matches the current value, do nothing; otherwise
                                // result is back to empty string
                                if (string.IsNullOrEmpty(result))
                                {
                                    result = section;
                                    // Only the first matching section of each module counts.
                                    break;
                                }
                                else
                                {
                                    // All dependent modules must hold the same record, ignoring
                                    // case. Any mismatch means no adjustment is reported.
                                    if (!(result.Equals(section, StringComparison.InvariantCultureIgnoreCase)))
                                        return string.Empty;
                                    break;
                                }
                            }
                        }

                        // if a dependent module is not found, instrument is back to virgin state
                        if (!found)
                            return string.Empty;
                    }
                }

                // return the common entry
                return result;
            }
        }

        /// <summary>
        /// Returns the proprietary information that has been stored
        /// in the instrument's firmware after a verification.
        /// This method obtains the instrument identifier and the
        /// information that ends with it.
        /// </summary>
        public string VerificationInformation
        {
            get
            {
                string identifier = this.InstrumentIdentifier;
                string result = string.Empty;

                // for each dependent module, get adjustment date & details
                foreach (var module in this.DependentModuleList)
                {
                    if (null != module)
                    {
                        string verificationInformation = module.SecureSettings.VerificationInformation;
                        string[] sections = verificationInformation.Split(new char[] { '\n' });

                        // Seek for the one ending with identifier
                        bool found = false;
                        foreach (var section in sections)
                        {
                            // Uses the same matching rules as AdjustmentInformation, applied to
                            // the verification records.
                            if (section.EndsWith(identifier, StringComparison.InvariantCultureIgnoreCase))
                            {
                                found = true;

                                // if result is empty copy section to it
                                // if it matches the current value, do nothing; otherwise
                                // result is back to empty string
                                if (string.IsNullOrEmpty(result))
                                {
                                    result = section;
                                    break;
                                }
                                else
                                {
                                    if (!(result.Equals(section, StringComparison.InvariantCultureIgnoreCase)))
                                        return string.Empty;
                                    break;
                                }
                            }
                        }

                        // if a dependent module is not found, instrument is back to virgin state
                        if (!found)
                            return string.Empty;
                    }
                }

                // return the common entry
                return result;
            }
        }

        /// <summary>
        /// Returns the version number of the verification information
        /// for the instrument.
        /// Empty verification version is set to FIRST_VERIFICATION_VERSION.
        /// </summary>
        public string VerificationVersion
        {
            get
            {
                string verificationInformation = this.VerificationInformation;
                if (string.IsNullOrEmpty(verificationInformation))
                    return FIRST_VERIFICATION_VERSION;

                // Cuts the trailing identifier off. What is left is "date,version," with the
                // version in the second comma field.
                verificationInformation = verificationInformation.Substring(0,
                    verificationInformation.Length - this.InstrumentIdentifier.Length);

                string[] verificationDetails = verificationInformation.Split(new char[] { ',' },
                    StringSplitOptions.RemoveEmptyEntries);

                // A record that holds only a date has no version field, so it is treated as the
                // first version.
                if (verificationDetails.Length >= 2)
                    return verificationDetails[1].Trim();

                return FIRST_VERIFICATION_VERSION;
            }
        }

        /// <summary>
        /// Returns whether the verification information for the instrument
        /// is compatible with the expected (current) version available
        /// for application.
        /// </summary>
        public bool IsVerificationCompatible
        {
            get
            {
                string lastVerificationVersion = this.VerificationVersion;
                if (string.IsNullOrEmpty(lastVerificationVersion))
                    return true;

                return lastVerificationVersion.Equals(FIRST_VERIFICATION_VERSION,
                    StringComparison.InvariantCultureIgnoreCase);
            }
        }

        /// <summary>
        /// Returns the instrument verification due date.
        /// Due date of the primary instrument is computed from its own verification
        /// and the verification of the independent modules.
        /// Due date of the backplane modules is computed the instrument verification
        /// and the verification of the backplane modules.
        /// Returns a date in the past if never verified.
        /// </summary>
        public string DueDate
        {
            get
            {
                try
                {
                    string dueDate;
                    ComputeCalibrationStatus(out dueDate);

                    return dueDate;
                }
                catch
                {
                    // Any failure, such as an unparsable date, is reported as "unknown" instead of
                    // throwing.
                    return "unknown";
                }
            }
        }

        /// <summary>
        /// Returns the instrument verification status.
        /// Status of the primary instrument is computed from its own verification
        /// and the verification of the independent modules.
        /// Status of the backplane modules is computed the instrument verification
        /// and the verification of the backplane modules.
        /// Returns <c>CalibrationStatus.Invalid</c>
        /// if the instrument has never been verified or if the verification
        /// has expired.
        /// </summary>
        public CalibrationStatus Status
        {
            get
            {
                try
                {
                    string dueDate;
                    return ComputeCalibrationStatus(out dueDate);
                }
                catch
                {
                    return CalibrationStatus.Invalid;
                }
            }
        }

        #endregion

        #region Private data & tools

        /// <summary>
        /// Returns the instrument settings.
        /// </summary>
        private ISecureSettings InstrumentSettings { get; set; }

        /// <summary>
        /// Returns the module list the instrument and its dependent
        /// modules calibration verifications won't share their
        /// calibration cycles.
        /// </summary>
        private ICollection<IModule> IndependentModuleList { get; set; }

        /// <summary>
        /// Returns the module list the instrument and its dependent
        /// modules calibration verifications are closely linked and
        /// their calibration cycles should match.
        /// </summary>
        private ICollection<IModule> DependentModuleList { get; set; }

        /// <summary>
        /// Computes due date based on verification information
        /// and number of days provided.
        /// </summary>
        /// <param name="verification">the verification.<para/>
        /// Examples: "11/30/2010 10:06:52,0,32165274DD3FE2534A9B7B94BD5B7D69"
        /// or "11/30/2010 10:06:52"</param>
        /// <returns></returns>
        private DateTime ComputeDueDateFrom(string verification)
        {
            var verificationInformation = verification.Split(new char[] { ',' });
            try
            {
                DateTime verificationDate;

                // Tries the known stored formats first, then invariant culture. As a last resort
                // it uses the current culture, and a failure there is wrapped and rethrown.
                if (!(DateTime.TryParseExact(verificationInformation[0],
                    Secure.SecureSettings.DATETIME_FORMATS, null,
                    System.Globalization.DateTimeStyles.AllowWhiteSpaces, out verificationDate)
                    || DateTime.TryParse(verificationInformation[0],
                    System.Globalization.CultureInfo.InvariantCulture,
                    System.Globalization.DateTimeStyles.AssumeLocal, out verificationDate)
                    ))
                {
                    verificationDate = DateTime.Parse(verificationInformation[0]);
                }

                // Example: verified 1 Mar with a 365-day interval gives a due date of 1 Mar the
                // next year, or 29 Feb if a leap day falls in between.
                return verificationDate.AddDays(this.InstrumentSettings.InstrumentCalInterval);
            }
            catch (Exception e)
            {
                throw new InternalApplicationException(
                    string.Format("Error parsing VerificationInformation {0} {1}",
                    verification, e.Message), e);
            }
        }

        /// <summary>
        /// Returns the earliest independent module due date in a string format.
        /// </summary>
        /// <param name="modules">the list of modules</param>
        /// <param name="ignoreUncalibrated">if set to <c>true</c> [ignore uncalibrated module found in the collection].</param>
        /// <returns>Empty string if no data can be obtained.</returns>
        private static string GetEarliestModuleDueDate(IEnumerable<IModule> modules, bool ignoreUncalibrated)
        {
            DateTime earliest = System.DateTime.MaxValue;
            string earliestDueDate = string.Empty;

            foreach (var module in modules)
            {
                if (null != module)
                {
                    // Each module must be castable to IInstrument, otherwise this throws.
                    string dueDate = ((IInstrument)module).CalibrationVerification.DueDate;
                    if (string.IsNullOrEmpty(dueDate) || dueDate.Equals("unknown", StringComparison.InvariantCultureIgnoreCase))
                    {
                        // Without ignoreUncalibrated, one module with no due date makes the whole
                        // result "unknown".
                        if (ignoreUncalibrated)
                            continue;

                        return "unknown";
                    }

                    // Modules with "n/a" are left out. If every module is "n/a" the result is an
                    // empty string.
                    if (!dueDate.Equals("n/a", StringComparison.InvariantCultureIgnoreCase))
                    {
                        var itemDate = (DateTime)Keysight.ModularInstruments.Core.Secure.SecureSettings.ParseDate(dueDate);
                        if (itemDate.Ticks < earliest.Ticks)
                        {
                            earliest = itemDate;
                            earliestDueDate = earliest.ToShortDateString();
                        }
                    }
                }
            }

            return earliestDueDate;
        }

        /// <summary>
        /// Computes the instrument calibration status constraint
        /// by the module calibration verification status.
        /// </summary>
        /// <param name="dueDate">The due date.</param>
        /// <returns></returns>
        private CalibrationStatus ComputeCalibrationStatus(out string dueDate)
        {
            // When periodic calibration is off, the module dates are not looked at.
            if (!InstrumentSettings.EnablePeriodicCal)
            {
                dueDate = "n/a";
                return CalibrationStatus.Disabled;
            }

            var today = System.DateTime.Now;
            var instrumentReminder = this.InstrumentSettings.CalDueReminder;

            CalibrationStatus instrumentStatus;
            DateTime instrumentDueDate;
            var verification = this.VerificationInformation;
            if (string.IsNullOrEmpty(verification))
            {
                dueDate = "unknown";
                instrumentStatus = CalibrationStatus.Invalid;
            }
            else
            {
                instrumentDueDate = ComputeDueDateFrom(verification);
                // While the instrument itself is in date, the earliest due date of the enabled
                // independent modules sets the due date. Dependent modules are not considered on
                // this path.
                if (today < instrumentDueDate)
                {
                    foreach (var module in this.IndependentModuleList)
                    {
                        if (null != module
                            && null != module.SecureSettings
                            && module.SecureSettings.EnablePeriodicCal)
                        {
                            string moduleDate = module.SecureSettings.ModuleVerifyDate;

                            // One independent module with an unknown date makes the whole
                            // instrument invalid.
                            if (Secure.SecureSettings.IsUnknownDate(moduleDate))
                            {
                                dueDate = "unknown";
                                return CalibrationStatus.Invalid;
                            }
                            if (!Secure.SecureSettings.IsNotApplicableDate(moduleDate))
                            {
                                var moduleInterval = module.SecureSettings.ModuleCalInterval;

                                DateTime moduleCalDate;
                                if (!DateTime.TryParse(moduleDate, out moduleCalDate))
                                {
                                    var result = Secure.SecureSettings.ParseDate(moduleDate);
                                    if (result is DateTime)
                                    {
                                        moduleCalDate = (DateTime)result;
                                    }
                                    else
                                    {
                                        dueDate = "unknown";
                                        return CalibrationStatus.Invalid;
                                    }
                                }

                                DateTime moduleDueDate = moduleCalDate.AddDays(moduleInterval);
                                if (moduleDueDate < instrumentDueDate)
                                    instrumentDueDate = moduleDueDate;
                            }
                        }
                    }

                    // Statuses on this path are Expired, Warning or Valid; the later path uses
                    // Calibrated instead of Valid.
                    dueDate = instrumentDueDate.ToShortDateString();

                    // Compare to today's date
                    if (today > instrumentDueDate)
                    {
                        return CalibrationStatus.Expired;
                    }
                    else if (today.AddDays(instrumentReminder) >= instrumentDueDate)
                    {
                        return CalibrationStatus.Warning;
                    }
                    else
                    {
                        return CalibrationStatus.Valid;
                    }
                }

                // Reached only when there is a verification and it has already expired.
                instrumentStatus = CalibrationStatus.Expired;
                dueDate = instrumentDueDate.ToShortDateString();
            }

            // Reached when there is no verification or it has expired. The earliest module due
            // date then replaces the status and the due date.
            List<IModule> modules = new List<IModule>();
            modules.AddRange(this.DependentModuleList);
            modules.AddRange(this.IndependentModuleList);

            string earliestDate = GetEarliestModuleDueDate(modules, false);
            // If any module is "unknown", or none has a date, the earlier Invalid or Expired
            // result stands.
            if (!Secure.SecureSettings.IsUnknownDate(earliestDate) && !Secure.SecureSettings.IsNotApplicableDate(earliestDate))
            {
                instrumentDueDate = (DateTime)Secure.SecureSettings.ParseDate(earliestDate);
                dueDate = instrumentDueDate.ToShortDateString();
                if (today > instrumentDueDate)
                {
                    instrumentStatus = CalibrationStatus.Expired;
                }
                else if (today > instrumentDueDate.AddDays(-instrumentReminder))
                {
                    instrumentStatus = CalibrationStatus.Warning;
                }
                else
                {
                    instrumentStatus = CalibrationStatus.Calibrated;
                }
            }

            return instrumentStatus;
        }

        #endregion

        /// <summary>
        /// The current version of the alignment details residing in
        /// instrument firmware.
        /// </summary>
        public const int ALIGNMENT_DETAILS_VERSION = 1;

        /// <summary>Verification Version for a fresh instrument.
        /// </summary>
        public const string FIRST_VERIFICATION_VERSION = "0";

        /// <summary>
        /// The alias to the device Verification Version.
        /// </summary>
        public const string DEFAULT_VERIFICATION_VERSION = "0";

        #region Backing fields

        private string mInstrumentIdentifier;

        #endregion
    }
}
