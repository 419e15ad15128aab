/*
 * Tests how calibration status and due dates are worked out for a single module and for an
 * instrument of modules. The nested Settings supplies verification data through delegates that the
 * tests swap between asserts. One verification object follows every swap, so status and due date
 * are worked out from the settings each time they are asked for. A throwing delegate gives
 * Invalid, turning periodic calibration off gives Disabled, and dates are built relative to today
 * so results hold on any run.
 */
using System;
using System.Globalization;
using System.IO;
using Keysight.ModularInstruments.Common.IO;
using Keysight.ModularInstruments.Core;
using Keysight.ModularInstruments.Core.Calibration;
using Keysight.ModularInstruments.Core.Secure;
using Keysight.ModularInstruments.Core.Utility;
using SimulatedModule;
using Xunit;

namespace Core.Tests.Trigger
{
    public class CalibrationTests
    {
        /// <summary>
        /// Calibration data as a module's flash holds it; a reader that throws stands for a
        /// failed flash read.
        /// </summary>
        private class Settings : ISecureSettings
        {
            /// <summary>
            /// Called on each access, so a test changes the answer by assigning a new delegate.
            /// </summary>
            public Func<string> VerifyDate = () => string.Empty;
            public Func<string> Verification = () => string.Empty;
            public bool PeriodicCal = true;

            public string SerialNumber => "S1";
            public string ManufacturingNumber => string.Empty;
            public string OptionSummary => string.Empty;
            public string AdjustmentInformation => string.Empty;
            public string VerificationInformation => Verification();
            public string ModuleVerifyDate => VerifyDate();
            public int ModuleCalInterval => 365;
            public int InstrumentCalInterval => 365;
            public int CalDueReminder => 30;
            public bool EnablePeriodicCal => PeriodicCal;
            public bool PendingEnablePeriodicCal => PeriodicCal;
            public void DowngradeOptions(string value) { }
            public bool VerifyCapability(string optionName) => false;
        }

        /// <summary>
        /// The example module with the calibration data and verification its driver gives it.
        /// </summary>
        private class CalibratedModule : MockModule
        {
            /// <summary>
            /// Gives the module both the settings and a module verification built from them, so the
            /// instrument verification follows this module's data.
            /// </summary>
            public CalibratedModule(ISecureSettings settings) : base(new CoreApiSession(), new MockSession(), null)
            {
                SecureSettings = settings;
                CalibrationVerification = new ModuleCalibrationVerification(settings);
            }
        }

        private static string Day(int daysFromToday)
        {
            // A verify date in invariant yyyy-MM-dd form, independent of the machine's culture.
            return DateTime.Today.AddDays(daysFromToday).ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
        }

        private static string Due(int daysFromToday, int interval)
        {
            // The expected due date: verify date plus interval, in the current culture's short
            // date form, which is the form DueDate is compared in.
            return DateTime.Today.AddDays(daysFromToday + interval).ToShortDateString();
        }

        // A module's status and due date follow its verify date and interval.
        [Fact]
        public void ModuleStatusFollowsVerifyDateAndInterval()
        {
            var settings = new Settings { VerifyDate = () => Day(-10) };
            var verification = new ModuleCalibrationVerification(settings);
            Assert.Equal(CalibrationStatus.Calibrated, verification.Status);
            // Verified 10 days ago with a 365-day interval means due in 355 days, so Calibrated.
            Assert.Equal(Due(-10, 365), verification.DueDate);

            settings.VerifyDate = () => Day(-350);
            // Verified 350 days ago means due in 15 days, within the 30-day CalDueReminder, so
            // Warning; 400 days ago is past due, so Expired.
            Assert.Equal(CalibrationStatus.Warning, verification.Status);
            settings.VerifyDate = () => Day(-400);
            Assert.Equal(CalibrationStatus.Expired, verification.Status);

            settings.VerifyDate = () => { throw new IOException("flash read failed"); };
            Assert.Equal(CalibrationStatus.Invalid, verification.Status);
            Assert.Equal("unknown", verification.DueDate);

            // Disabled wins over the failing read, which is still in place.
            settings.PeriodicCal = false;
            Assert.Equal(CalibrationStatus.Disabled, verification.Status);
            Assert.Equal("n/a", verification.DueDate);
        }

        [Fact]
        public void InstrumentStatusFollowsItsVerificationThenItsModules()
        {
            InstrumentCalibrationVerification verification = null;
            var ownVerification = Day(-10);
            var moduleSettings = new Settings { VerifyDate = () => Day(-10) };
            // Keeps the instrument's verification record in the module's settings: a date, a 0 and
            // the instrument identifier, or empty while ownVerification is null. The lambda reads
            // verification only when called, so the identifier comes from the object built below.
            moduleSettings.Verification = () => ownVerification == null ? "" : ownVerification + ",0," + verification.InstrumentIdentifier;
            var instrumentSettings = new Settings();
            var module = new CalibratedModule(moduleSettings);
            try
            {
                verification = new InstrumentCalibrationVerification(instrumentSettings, new IModule[] { module }, new IModule[0]);

                // The instrument's own verification decides while it is in date.
                Assert.Equal(CalibrationStatus.Valid, verification.Status);
                // Due date from the instrument's own date: 10 days ago plus 365.
                Assert.Equal(Due(-10, 365), verification.DueDate);
                ownVerification = Day(-350);
                Assert.Equal(CalibrationStatus.Warning, verification.Status);

                // Expired or missing: the earliest module due date decides.
                ownVerification = Day(-400);
                // The own record is 400 days old, so the module's 380-day-old date decides: due 15
                // days ago, so Expired.
                moduleSettings.VerifyDate = () => Day(-380);
                Assert.Equal(CalibrationStatus.Expired, verification.Status);
                Assert.Equal(Due(-380, 365), verification.DueDate);
                ownVerification = null;
                moduleSettings.VerifyDate = () => Day(-5);
                // With no own record, the module verified 5 days ago makes the instrument
                // Calibrated rather than Valid.
                Assert.Equal(CalibrationStatus.Calibrated, verification.Status);
                Assert.Equal(Due(-5, 365), verification.DueDate);

                // A failed read of the module's verification string makes the instrument Invalid.
                moduleSettings.Verification = () => { throw new IOException("flash read failed"); };
                Assert.Equal(CalibrationStatus.Invalid, verification.Status);
                Assert.Equal("unknown", verification.DueDate);

                instrumentSettings.PeriodicCal = false;
                Assert.Equal(CalibrationStatus.Disabled, verification.Status);
                Assert.Equal("n/a", verification.DueDate);
            }
            finally
            {
                // Closes the module even when an assert fails.
                module.Close();
            }
        }
    }
}
