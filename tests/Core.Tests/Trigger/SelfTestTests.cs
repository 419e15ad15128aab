/*
 * Runs a self test through InstrumentTestManager on a simulated module. It checks the progress
 * events, results, pass/fail code, summary message, log text and saved log file. The nested
 * SupplyTest adds one measurement with limits and one informational record. It runs twice, first
 * inside its limits, then outside them. The data folder points at a fresh temporary folder and is
 * restored and deleted afterwards.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Keysight.ModularInstruments.Common.IO;
using Keysight.ModularInstruments.Core;
using Keysight.ModularInstruments.Core.InternalTest;
using Keysight.ModularInstruments.Core.Utility;
using Keysight.ModularInstruments.InternalTest;
using SimulatedModule;
using Xunit;

namespace Core.Tests.Trigger
{
    public class SelfTestTests
    {
        /// <summary>
        /// Code carried by the supply record; GetResults returns it once the measurement is out of
        /// range.
        /// </summary>
        private const int SupplyErrorCode = -2147205102;

        /// <summary>
        /// The caller's test: reports half-way progress, then one supply measurement against
        /// its limits.
        /// </summary>
        private class SupplyTest : AbstractTest
        {
            public double Measured = 1.0;

            public SupplyTest(IInstrument instrument, IErrorLog errorLog) : base(instrument, "Supply test", errorLog)
            {
            }

            protected override void Execute()
            {
                OnTestEvent(TestStatus.Started, 50, "Measuring supply");
                // Limits are 0.5 to 1.5 V, as the log shows: the default 1.0 passes, and 1.7 fails
                // with SupplyErrorCode.
                AddTestRecord("MN1", 2, "Supply", Measured, 25.0, 1.5, 0.5, "V", true, false, SupplyErrorCode, "Supply out of range", false);
                // An informational record: it shows in the message as INFO in both runs and leaves
                // the code alone.
                AddTestRecord("MN1", 2, "Fan", 0.0, 25.0, -1, "Fan stopped", true);
            }
        }

        // Failure paths: a record outside its limits fails the run with its code, an
        // informational one is only reported; the log is saved under the module's names.
        [Fact]
        public void ManagerRunsSelfTestAndGivesResults()
        {
            var errorLog = new ErrorLog("SelfTestTests");
            var module = new MockModule(new CoreApiSession(), new MockSession(), null);
            var folder = Path.Combine(Path.GetTempPath(), "trig-selftest-" + Guid.NewGuid().ToString("N"));
            var previousFolder = Support.CommonApplicationDataFolder;
            // The data folder is process-wide, so the old value is kept for the finally block.
            Support.CommonApplicationDataFolder = folder;
            try
            {
                var test = new SupplyTest(module, errorLog);
                var manager = new InstrumentTestManager(module, errorLog);
                manager.Add(test);
                // Each enumeration starts at the first test.
                Assert.Same(test, Assert.Single(manager));
                Assert.Same(test, Assert.Single(manager));
                var events = new List<TestEventArgs>();
                ((ITestManager)manager).TestEvents.TestEvent += (sender, args) => { lock (events) events.Add(args); };

                int progress, code;
                string message, log;
                manager.Start(InternalTestType.SelfTest, "TestSet=SelfTest");
                Assert.Equal(TestStatus.Done, manager.WaitUntilComplete(-1, out progress, out message));
                Assert.Equal(100, progress);
                Assert.Contains(events, e => e.Status == TestStatus.Started && e.Message == "Test 'Supply test' is starting...");
                Assert.Contains(events, e => e.Status == TestStatus.Started && e.Progress == 50 && e.Message == "Measuring supply");
                Assert.Equal(TestStatus.Done, events[events.Count - 1].Status);
                // After a passing run, GetResults reports Finishing, a code of 0 and a message
                // that starts with the pass line.
                Assert.Equal(TestStatus.Finishing, manager.GetResults(out code, out message, out log));
                Assert.Equal(0, code);
                var nl = Environment.NewLine;
                Assert.Equal("Selftest passed" + nl + "Module M0001A in slot [2]: INFO Fan stopped" + nl, message);
                // Log line: code, N, the module with serial and manufacturing numbers, slot,
                // record name, Y, lower limit, upper limit, measured value and 25.
                Assert.Contains("0,N,M0001A(SN:US00000001 MN:MN1),[2],Supply,Y,0.5,1.5,1,25", log);

                test.Measured = 1.7;
                // Second run of the same manager with the failing value; its message no longer
                // holds the pass line.
                manager.Start(InternalTestType.SelfTest, null);
                Assert.Equal(TestStatus.Done, manager.WaitUntilComplete(-1, out progress, out message));
                manager.GetResults(out code, out message, out log);
                Assert.Equal(SupplyErrorCode, code);
                Assert.Equal("Module M0001A in slot [2]: Supply out of range" + nl + "Module M0001A in slot [2]: INFO Fan stopped" + nl, message);
                Assert.Contains("0x80044012,N,M0001A(SN:US00000001 MN:MN1),[2],Supply,Y,0.5,1.5,1.7,25", log);

                // A record built with a null last argument is not a pass.
                Assert.False(new InstrumentTestRecord("M0001A", "US00000001", new[] { 2 }, "Supply", null).IsPass);

                manager.SaveTestLog(module.ModelNumber, module.SerialNumber);
                // The file is named model_serial_SelfTestLog.txt and may sit in a subfolder of the
                // data folder, so the search covers all directories.
                var files = Directory.GetFiles(folder, "M0001A_US00000001_SelfTestLog.txt", SearchOption.AllDirectories);
                Assert.Contains("1.7", File.ReadAllText(Assert.Single(files)));
            }
            finally
            {
                module.Close();
                Support.CommonApplicationDataFolder = previousFolder;
                if (Directory.Exists(folder))
                    Directory.Delete(folder, true);
            }
        }
    }
}
