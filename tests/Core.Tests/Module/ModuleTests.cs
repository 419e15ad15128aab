/*
 * Checks modules and a multi-module instrument built from simulated modules. A hardware event
 * handler that throws puts an error on the module's queue, and ErrorQuery reads that queue back in
 * order. The multi-module test covers lookup by model, by "Model-N" and by index, a merged queue
 * across both modules, and Close. The analog-bus tests read test points from a config stream,
 * measure them through the module, check limits and format the out-of-limit message.
 */
using System;
using System.IO;
using System.Linq;
using System.Collections.Generic;
using System.Text;
using Keysight.ModularInstruments.Common.IO;
using Keysight.ModularInstruments.Core;
using Keysight.ModularInstruments.Core.ABus;
using Keysight.ModularInstruments.Core.Events;
using Keysight.ModularInstruments.Core.Utility;
using SimulatedModule;
using Xunit;

namespace Core.Tests.Module
{
    public class ModuleTests
    {
        /// <summary>
        /// This is the code ErrorQuery reports for each error these tests log.
        /// </summary>
        private const int InvalidParameter = -2147205118;

        private static void FailOnEvents(IInstrument instrument)
        {
            // The exception message is the event type name, which is what appears in the queue.
            instrument.HardwareEvent += (sender, args) => { throw new InvalidParameterException(args.Type.ToString()); };
        }

        /// <summary>
        /// Reads one error per expected message in order, then requires the queue to be empty,
        /// reported as code 0 and "No error.".
        /// </summary>
        private static void AssertQueue(IInstrument instrument, params string[] messages)
        {
            int code;
            string message;
            foreach (var expected in messages)
            {
                instrument.ErrorQuery(out code, out message);
                Assert.Equal(InvalidParameter, code);
                Assert.Equal(expected, message);
            }
            instrument.ErrorQuery(out code, out message);
            Assert.Equal(0, code);
            Assert.Equal("No error.", message);
        }

        // A failing call is logged; ErrorQuery hands out the oldest error first, then "No error.".
        [Fact]
        public void ModuleErrorQueryReturnsLoggedErrorsInOrder()
        {
            var module = new MockModule(new CoreApiSession(), new MockSession(), null);
            FailOnEvents(module);
            module.GenerateHardwareEvent(new CoreHardwareEventArgs(CoreHardwareEventTypes.Armed, "armed"));
            module.GenerateHardwareEvent(new CoreHardwareEventArgs(CoreHardwareEventTypes.Triggered, "triggered"));
            AssertQueue(module, "Armed", "Triggered");
        }

        // Two modules of one model, found by model, "Model-N" and index; one merged error queue; Close closes both.
        [Fact]
        public void MultiModuleInstrumentFindsMergesAndCloses()
        {
            var api = new CoreApiSession();
            var first = new MockModule(api, new MockSession(), null);
            var second = new MockModule(api, new MockSession(), null);
            // The modules are passed as {second, first}, yet first becomes the primary and plain
            // "M0001A", so the naming does not follow the list order.
            var instrument = new MockInstrument(api, new IModule[] { second, first });

            Assert.Equal("M0001A,M0001A-2", instrument.GetModules());
            Assert.Same(first, instrument.PrimaryModule);
            // Lookup by model ignores case.
            Assert.Same(first, instrument.GetModule("m0001a"));
            Assert.Same(second, instrument.GetModule("M0001A-2"));
            // "1" is a zero-based index, so it finds second. An unknown model returns null, but a
            // malformed suffix or an index out of range throws.
            Assert.Same(second, instrument.GetModule("1"));
            Assert.Same(second, instrument.GetModuleService("M0001A-2"));
            Assert.Null(instrument.GetModule("M9999A"));
            Assert.Throws<InvalidParameterException>(() => instrument.GetModule("M0001A-x"));
            Assert.Throws<InvalidParameterException>(() => instrument.GetModule("2"));

            FailOnEvents(second);
            FailOnEvents(first);
            // second's error is raised first and comes out first in the merged queue.
            second.GenerateHardwareEvent(new CoreHardwareEventArgs(CoreHardwareEventTypes.Armed, "armed"));
            first.GenerateHardwareEvent(new CoreHardwareEventArgs(CoreHardwareEventTypes.Triggered, "triggered"));
            AssertQueue(instrument, "Armed", "Triggered");

            instrument.Close();
            // Close clears each module's sessions.
            Assert.True(first.PxiSessions == null && second.PxiSessions == null);
        }

        // Test points read from a config stream, measured through the module's analog bus.
        [Fact]
        public void ABusTestPointsMeasureThroughModule()
        {
            var module = new ABusModule(new CoreApiSession(), new MockSession(), null);
            // P5V reads 5.02, inside [4.9, 5.1]. N5V reads -4.2, outside [-5.1, -4.9].
            module.AttachABus(new CallerABus(new Dictionary<string, double> { { "P5V", 5.02 }, { "N5V", -4.2 } }));
            // Lines starting with # or //, and blank lines, are skipped, and fields may be split
            // by commas or semicolons. The second point adds a flag and a message template whose
            // {0} and {1} take the model and the slot.
            var config = "# rails\nP5V, V, 5.0, 4.9, 5.1\n\n// negative rail\nN5V; V; -5.0; -5.1; -4.9; true; Check {0} in slot {1}\n";
            var points = ABusNodeTestPoint.CreateTestPoints(new MemoryStream(Encoding.ASCII.GetBytes(config))).ToList();

            Assert.Equal(new[] { "P5V", "N5V" }, points.Select(p => p.ABusNodeName));
            // Each node is measured as four points with divisor 800, one average and none ignored,
            // and the average is checked against limits.
            var measured = points.Select(p => module.MeasureABus(p.ABusNodeName, 800, 1, 0, 4).Average()).ToList();
            Assert.True(points[0].IsWithinLimits(measured[0]));
            Assert.False(points[1].IsWithinLimits(measured[1]));
            // The message names the module, slot, node, reading and limits, followed by the filled
            // template on its own line.
            Assert.Equal("Module M0001A in slot 2:  INFO  The hardware node N5V measured -4.2 V which is out of the recommended limits [-5.1,-4.9 V]"
                + Environment.NewLine + "Check M0001A in slot 2" + Environment.NewLine,
                points[1].OutOfLimitErrorMessage(module.ModelNumber, module.Slot, measured[1]));
        }

        [Fact]
        public void ABusTestPointRejectsBadConfiguration()
        {
            // Four fields are too few, and a sixth field that is not a boolean is refused.
            Assert.Throws<InvalidParameterException>(() => new ABusNodeTestPoint("P5V, V, 5.0, 4.9"));
            Assert.Throws<InvalidParameterException>(() => new ABusNodeTestPoint("P5V, V, 5.0, 4.9, 5.1, maybe"));
            // Inside a stream, a line with a non-numeric field surfaces as
            // InternalApplicationException rather than the constructor's
            // InvalidParameterException.
            Assert.Throws<InternalApplicationException>(() => ABusNodeTestPoint.CreateTestPoints(
                new MemoryStream(Encoding.ASCII.GetBytes("P5V, V, 5.0, 4.9, 5.1\nN5V, V, low, -5.1, -4.9\n"))));
        }
    }
}
