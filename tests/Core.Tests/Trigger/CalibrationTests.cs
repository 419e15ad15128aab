using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using Keysight.ModularInstruments.Core;
using Keysight.ModularInstruments.Core.Calibration;
using Keysight.ModularInstruments.Core.Secure;
using Xunit;

namespace Core.Tests.Trigger
{
    public class CalibrationTests
    {
        private static string Day(int daysFromToday)
        {
            return DateTime.Today.AddDays(daysFromToday).ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
        }

        private static string Due(int daysFromToday, int interval)
        {
            return DateTime.Today.AddDays(daysFromToday + interval).ToShortDateString();
        }

        private static Dictionary<string, object> ModuleSettings(int verifiedDaysFromToday)
        {
            return new Dictionary<string, object>
            {
                { "SerialNumber", "S1" }, { "PendingEnablePeriodicCal", true }, { "EnablePeriodicCal", true },
                { "ModuleVerifyDate", Day(verifiedDaysFromToday) }, { "ModuleCalInterval", 365 }, { "CalDueReminder", 30 },
            };
        }

        [Fact]
        public void ModuleStatusFollowsVerifyDateAndInterval()
        {
            var values = ModuleSettings(-10);
            var verification = new ModuleCalibrationVerification(Fake.Create<ISecureSettings>(values));
            Assert.Equal(CalibrationStatus.Calibrated, verification.Status);
            Assert.Equal(Due(-10, 365), verification.DueDate);

            values["ModuleVerifyDate"] = Day(-350);
            Assert.Equal(CalibrationStatus.Warning, verification.Status);
            values["ModuleVerifyDate"] = Day(-400);
            Assert.Equal(CalibrationStatus.Expired, verification.Status);
            Assert.Equal(Due(-400, 365), verification.DueDate);

            values["ModuleVerifyDate"] = (Func<object>)(() => { throw new IOException("flash read failed"); });
            Assert.Equal(CalibrationStatus.Invalid, verification.Status);
            Assert.Equal("unknown", verification.DueDate);

            values["PendingEnablePeriodicCal"] = false;
            Assert.Equal(CalibrationStatus.Disabled, verification.Status);
            Assert.Equal("n/a", verification.DueDate);
        }

        [Fact]
        public void InstrumentStatusFollowsItsVerificationThenItsModules()
        {
            InstrumentCalibrationVerification verification = null;
            var ownVerification = Day(-10);
            var moduleValues = ModuleSettings(-10);
            moduleValues["VerificationInformation"] = (Func<object>)(() => ownVerification == null ? "" : ownVerification + ",0," + verification.InstrumentIdentifier);
            var moduleSettings = Fake.Create<ISecureSettings>(moduleValues);
            var module = Fake.Create<IModule>(new Dictionary<string, object>
            {
                { "ModelNumber", "M9000A" }, { "SecureSettings", moduleSettings },
                { "CalibrationVerification", new ModuleCalibrationVerification(moduleSettings) },
            });
            var instrumentValues = new Dictionary<string, object> { { "EnablePeriodicCal", true }, { "InstrumentCalInterval", 365 }, { "CalDueReminder", 30 } };
            verification = new InstrumentCalibrationVerification(Fake.Create<ISecureSettings>(instrumentValues), new[] { module }, new IModule[0]);

            // The instrument's own verification decides while it is in date.
            Assert.Equal(CalibrationStatus.Valid, verification.Status);
            Assert.Equal(Due(-10, 365), verification.DueDate);
            ownVerification = Day(-350);
            Assert.Equal(CalibrationStatus.Warning, verification.Status);

            // Expired or missing: the earliest module due date decides.
            ownVerification = Day(-400);
            moduleValues["ModuleVerifyDate"] = Day(-380);
            Assert.Equal(CalibrationStatus.Expired, verification.Status);
            Assert.Equal(Due(-380, 365), verification.DueDate);
            ownVerification = null;
            moduleValues["ModuleVerifyDate"] = Day(-5);
            Assert.Equal(CalibrationStatus.Calibrated, verification.Status);
            Assert.Equal(Due(-5, 365), verification.DueDate);

            moduleValues["VerificationInformation"] = (Func<object>)(() => { throw new IOException("flash read failed"); });
            Assert.Equal(CalibrationStatus.Invalid, verification.Status);
            Assert.Equal("unknown", verification.DueDate);

            instrumentValues["EnablePeriodicCal"] = false;
            Assert.Equal(CalibrationStatus.Disabled, verification.Status);
            Assert.Equal("n/a", verification.DueDate);
        }
    }
}
