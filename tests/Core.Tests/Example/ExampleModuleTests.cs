/*
 * Drives a simulated module end to end through MockModuleFactory: opening and registration, a
 * board file and secure settings kept in simulated flash, register access, events and interrupts,
 * a status bit, the error queue and the self-test. Each test opens its module with Simulated set
 * to true and closes it in a finally block. xUnit builds a new instance of the class for each test
 * and disposes it afterwards, so the logger level captured by the field initializer is restored
 * after every test.
 */
using System;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using Keysight.ModularInstruments.Common.IO;
using Keysight.ModularInstruments.Core;
using Keysight.ModularInstruments.Core.Board;
using Keysight.ModularInstruments.Core.Events;
using Keysight.ModularInstruments.Core.Flash;
using Keysight.ModularInstruments.Core.License;
using Keysight.ModularInstruments.Core.Module;
using Keysight.ModularInstruments.Core.Secure;
using Keysight.ModularInstruments.Core.Status;
using Keysight.ModularInstruments.Core.Utility;
using Keysight.ModularInstruments.Core.Utility.Log;
using Keysight.ModularInstruments.InternalTest;
using SimulatedModule;
using Xunit;

namespace Core.Tests.Example
{
    public class ExampleModuleTests : IDisposable
    {
        /// <summary>
        /// Slot 3 of this resource shows up in the identification string and in the self-test log
        /// lines checked below.
        /// </summary>
        private const string Resource = "PXI0::3-0.0::INSTR";

        // The factory sets the root logger's level; each test puts it back.
        private readonly LogLevel mLogLevel = LogManager.RootLogger.LoggingLevel;

        /// <summary>
        /// Called by xUnit after each test; factory options in the tests change the root logger's
        /// level.
        /// </summary>
        public void Dispose()
        {
            LogManager.RootLogger.LoggingLevel = mLogLevel;
        }

        /// <summary>
        /// Always opens in simulation; the cast relies on the factory creating a MockModule.
        /// </summary>
        private static MockModule Open(MockModuleFactory factory, string options)
        {
            return (MockModule)factory.Create(Resource, true, options);
        }

        // The module opened through the factory reports its model, the simulated serial
        // number and an identification naming both and its slot; it stays registered until it
        // closes, apart from a second module of the same factory.
        [Fact]
        public void FactoryOpensModuleWithItsIdentity()
        {
            var factory = new MockModuleFactory();
            // SimulatedSerialNumbers splits at the bar into the model and serial numbers asserted
            // below.
            var module = Open(factory, "LogLevel=Info, SimulatedSerialNumbers=M0001A|MY00001234");
            // This resource uses the chassis and slot form, and slot 4 is read back from its
            // session.
            var second = (MockModule)factory.Create("PXI0::CHASSIS1::SLOT4::FUNC0::INSTR", true, "LogLevel=Info");
            try
            {
                Assert.Equal("M0001A", module.ModelNumber);
                Assert.Equal("MY00001234", module.SerialNumber);
                Assert.True(module.IsSimulated);
                Assert.StartsWith("M0001A,M0001A,3,Carrier: MY00001234,", module.IdentificationInformation);
                Assert.Equal(4, second.PxiSessionBAR0.SlotNumber);
                Assert.NotEqual(module.UniqueId, second.UniqueId);
                // Find looks a module up by UniqueId and hands back the same instance, not a copy.
                Assert.Same(module, factory.Find(module.UniqueId));
                Assert.Same(second, factory.Find(second.UniqueId));

                int code;
                string message;
                module.ErrorQuery(out code, out message);
                Assert.Equal(0, code);
            }
            finally
            {
                module.Close();
            }
            // Closing removes only the closed module from the factory's registry.
            Assert.Null(factory.Find(module.UniqueId));
            Assert.Same(second, factory.Find(second.UniqueId));
            second.Close();
        }

        // A board info file and an UNRESTRICTED secure setting written through the module
        // are kept in the simulated carrier flash and read back.
        [Fact]
        public void BoardFileAndSecureSettingWrittenThroughTheModuleReadBack()
        {
            var module = Open(new MockModuleFactory(), "LogLevel=Info");
            try
            {
                module.WriteBoardFile((int)CoreBoardIndex.Carrier, "Notes", Encoding.ASCII.GetBytes("calibrated"));
                byte[] notes = null;
                // The ref array starts out null and is filled by the read.
                module.ReadBoardFile((int)CoreBoardIndex.Carrier, "Notes", ref notes);
                Assert.Equal("calibrated", Encoding.ASCII.GetString(notes));

                // The concrete SecureSettings type is needed to set the pending asset number
                // before writing.
                var settings = (SecureSettings)module.SecureSettings;
                settings.PendingAssetNumber = "ASSET-9";
                settings.Write(SecureWriteType.UNRESTRICTED, null);
                ICoreBoard carrier = module.GetBoard(CoreBoardIndex.Carrier);
                // Reads the stored bytes straight from the carrier's file system, so the check
                // does not go through the module's own copy of the settings.
                byte[] stored = carrier.FileSystem.ReadFileAsBinary((int)NonvolatileFileID.SecureSettings);
                // Rebuilt from those raw bytes with the carrier's flash ID and model number;
                // IsValid and the asset number show that the write stored a readable, complete
                // record.
                var reread = new SecureSettings(stored, null, carrier.BoardInfo.FlashID, null, "M0001A", new MockLicenseProxy());
                Assert.True(reread.IsValid);
                Assert.Equal("ASSET-9", reread.AssetNumber);
            }
            finally
            {
                module.Close();
            }
        }

        // Registers by name, fields, peek/poke and a register script, all through the
        // MockSession; an unknown register name raises the library's error.
        [Fact]
        public void RegisterAccessRoundTripsThroughTheSession()
        {
            var module = Open(new MockModuleFactory(), "LogLevel=Info");
            // A temporary file holds the register script; it is deleted in the finally block.
            string script = Path.GetTempFileName();
            try
            {
                ISession session = module.PxiSessionBAR0;
                short bar0 = (short)AddressSpace.PxiBar0;

                // Trig1Threshold lives at BAR0 offset 0x20, as the raw session read on the next
                // lines shows.
                module.WriteRegisterByName("Common", "Trig1Threshold", 0x1234, false);
                Assert.Equal(0x1234L, module.ReadRegisterByName("Common", "Trig1Threshold"));
                Assert.Equal(0x1234, session.In32(bar0, 0x20));
                // Writing the session directly and reading through the module checks the mapping
                // in the other direction.
                session.Out32(bar0, 0x20, 0x4321);
                Assert.Equal(0x4321L, module.ReadRegister(0x20));

                // Writing 0x5A into field N turns 0x4321 into 0x405A: the field's bits take the
                // new value while bit 0x4000, outside the field, is kept.
                module.WriteField("Common", "Trig1Threshold", "N", 0x5A);
                Assert.Equal(0x5AL, module.ReadField("Common", "Trig1Threshold", "N"));
                Assert.Equal(0x405A, session.In32(bar0, 0x20));

                // Peek and poke use plain BAR0 byte offsets, confirmed by the session read at
                // 0x100.
                module.Poke32(0x100, 0x0BADF00D);
                Assert.Equal(0x0BADF00D, module.Peek32(0x100));
                Assert.Equal(0x0BADF00D, session.In32(bar0, 0x100));

                // Script lines: "name value" writes a register, "read name" appends "name : value"
                // to the result, and "if name == value" makes the rest of the line conditional.
                File.WriteAllText(script, "Trig2Threshold 0x77\nread Trig2Threshold\nif Trig2Threshold == 0x77 read Trig1Threshold\n");
                // The result uses lowercase hex and CRLF line ends, so 0x405A comes back as
                // 0x405a.
                Assert.Equal("Trig2Threshold : 0x77\r\nTrig1Threshold : 0x405a\r\n", module.ExecuteRegisterScript(script));
                // Trig2Threshold sits at BAR0 offset 0x24.
                Assert.Equal(0x77, session.In32(bar0, 0x24));

                // An unknown register name throws, and the message names the register.
                var error = Assert.Throws<InvalidParameterException>(() => module.ReadRegisterByName("Common", "NoSuchRegister"));
                Assert.Contains("NoSuchRegister", error.Message);
            }
            finally
            {
                File.Delete(script);
                module.Close();
            }
        }

        // WaitForEvent returns once the session raises the module's interrupt
        // (MockSession.RaiseInterrupt, called when the simulated device asserts an unmasked
        // event), and times out when no event is raised.
        [Fact]
        public async Task WaitForEventReturnsOnInterrupt()
        {
            var module = Open(new MockModuleFactory(), "LogLevel=Info");
            try
            {
                // The wait runs on the thread pool with a 5000 ms limit so the test thread can
                // keep generating the event.
                var waiter = Task.Run(() => module.WaitForEvent(ModuleEvent.WatchdogTimeout, 5000));
                // The event raises the interrupt only once the waiter has unmasked it, so it is
                // asserted until the waiter returns.
                while (await Task.WhenAny(waiter, Task.Delay(20)) != waiter)
                {
                    module.GenerateEvent(ModuleEvent.WatchdogTimeout, 0);
                }
                Assert.True(await waiter);

                // A short 200 ms wait; the interrupt raised next carries no pending event, so the
                // waiter must still time out and return false.
                var timeout = Task.Run(() => module.WaitForEvent(ModuleEvent.WatchdogTimeout, 200));
                ((MockSession)module.PxiSessionBAR0).RaiseInterrupt();
                Assert.False(await timeout);

                // A handler that throws still leaves the events idle afterwards.
                var events = (AbstractCoreEvents)module.CoreEvents;
                // The handler runs off the test thread, so a completion source signals that it
                // actually ran.
                var serviced = new TaskCompletionSource<bool>();
                events.AddHandler(events.GetEventMask(ModuleEvent.WatchdogCommand), (sender, args) =>
                {
                    serviced.TrySetResult(true);
                    throw new InvalidOperationException("handler");
                }, false);
                module.GenerateEvent(ModuleEvent.WatchdogCommand, 0);
                // The 5000 ms bound makes a handler that never runs fail the test instead of
                // hanging it.
                Assert.Same(serviced.Task, await Task.WhenAny(serviced.Task, Task.Delay(5000)));
                // Idle within one second shows that the exception thrown by the handler did not
                // leave event servicing stuck.
                Assert.True(events.WaitForIdle(1000));
            }
            finally
            {
                module.Close();
            }
        }

        // An error queued in the module's error log sets the CheckErrorQueue status bit.
        [Fact]
        public void QueuedErrorSetsCheckErrorQueue()
        {
            var module = Open(new MockModuleFactory(), "LogLevel=Info");
            try
            {
                // The bit is clear on a freshly opened module, so the assert after
                // AddInternalError shows that adding the error is what sets it.
                Assert.False(module.StatusEvents.GetStatusEventState(CoreStatusEventBits.CheckErrorQueue));
                module.ErrorLog.AddInternalError("queued");
                Assert.True(module.StatusEvents.GetStatusEventState(CoreStatusEventBits.CheckErrorQueue));
            }
            finally
            {
                module.Close();
            }
        }

        // A failure inside the test manager's worker is queued in the module's error log.
        [Fact]
        public void UnknownTestSetComesBackFromErrorQuery()
        {
            var module = Open(new MockModuleFactory(), "LogLevel=Info");
            try
            {
                int progress, code;
                string message;
                // "TestSet=Bogus" names a test set that does not exist; the worker's failure is
                // expected in the error queue.
                module.TestManager.Start(InternalTestType.SelfTest, "TestSet=Bogus");
                // Waits for the worker to finish so that ErrorQuery reads the queue only after the
                // error has been added.
                module.TestManager.WaitUntilComplete(-1, out progress, out message);
                module.ErrorQuery(out code, out message);
                Assert.NotEqual(0, code);
                Assert.Contains("Bogus", message);
            }
            finally
            {
                module.Close();
            }
        }

        // The self-test runs InterruptTest through the test manager and passes.
        [Fact]
        public void SelfTestRunsInterruptTestAndPasses()
        {
            // Points the shared application-data folder at a new, uniquely named temporary folder
            // for this test; it is restored and deleted in finally.
            var folder = Path.Combine(Path.GetTempPath(), "example-selftest-" + Guid.NewGuid().ToString("N"));
            var previousFolder = Support.CommonApplicationDataFolder;
            Support.CommonApplicationDataFolder = folder;
            // InterruptStormCount sets the count that the first number of InterruptStormResults
            // must reach below.
            var module = Open(new MockModuleFactory(), "InterruptStormCount=1000, SimulatedSerialNumbers=M0001A|MY00001234");
            try
            {
                int code;
                string message;
                module.SelfTest(out code, out message);
                Assert.Equal(0, code);
                foreach (var name in new[] { "BusError", "InternalError", "WatchdogTimeout", "WatchdogCommand", "Simulated", "Event Count" })
                {
                    // Each named result line has the form "0,N,model(SN:serial
                    // MN:...),[slot],name," with this module's numbers and slot 3.
                    Assert.Contains("0,N,M0001A(SN:MY00001234 MN:0000000001),[3]," + name + ",", module.SelfTestLog);
                }
                Assert.True(int.Parse(module.GetValue("InterruptStormResults").Split(' ')[0]) >= 1000);
            }
            finally
            {
                module.Close();
                Support.CommonApplicationDataFolder = previousFolder;
                if (Directory.Exists(folder))
                {
                    Directory.Delete(folder, true);
                }
            }
        }
    }
}
