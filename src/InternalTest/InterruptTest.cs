/*
 * Runs an interrupt storm against a module. A handler is registered on the event mask of each
 * selected event type, and each event caught sets that type's signal. The test then asks the
 * module to generate the same event type again after a short random delay. This continues until
 * the requested number of events has been seen or no event arrives for one second. Test records
 * then report each type's final event, the total count and how evenly the events spread across
 * types, and the histograms are also written back to the module's service values.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Keysight.ModularInstruments.Core.Events;
using Keysight.ModularInstruments.Core.InternalTest;
using Keysight.ModularInstruments.Core.Utility;

namespace Keysight.ModularInstruments.Core.InternalTest
{
    public class InterruptTest : CoreModuleTest
    {
        private const string NAME = "Interrupt Test";
        private const int TEST_ERROR_CODE = -2147205102;
        private readonly ModuleEvent[] mModuleEvents;
        private ManualResetEvent[] mStormSignals;
        private Dictionary<int, ManualResetEvent> mMaskToSignalMap;

        /// <summary>
        /// The default set of five event types. The digits of InterruptStormSubset index into this
        /// array in this order.
        /// </summary>
        public InterruptTest(IInstrument instrument, IErrorLog errorLog)
            : this(instrument, errorLog, new[] { ModuleEvent.BusError, ModuleEvent.InternalError, ModuleEvent.WatchdogTimeout, ModuleEvent.WatchdogCommand, ModuleEvent.Simulated })
        {
        }

        public InterruptTest(IInstrument instrument, IErrorLog errorLog, ModuleEvent[] moduleEvents)
            : base(instrument, NAME, errorLog)
        {
            mModuleEvents = moduleEvents;
        }

        protected override void Execute()
        {
            int eventCount;
            // Service values override the event count, the maximum delay and the event subset.
            // Values that do not parse fall back to the defaults shown.
            if (!int.TryParse(Module.Service.GetValue("InterruptStormCount", "10000"), out eventCount))
                eventCount = 10000;

            double delay;
            if (!double.TryParse(Module.Service.GetValue("InterruptStormDelay", "100e-6"), out delay))
                delay = 100e-6;

            ModuleEvent[] moduleEvents;
            var subset = Module.Service.GetValue("InterruptStormSubset", String.Empty);
            if (String.IsNullOrEmpty(subset))
                moduleEvents = mModuleEvents;
            else
            {
                var tmp = new List<ModuleEvent>();
                // Each character is read as a digit that indexes mModuleEvents. For example, '03'
                // with the default set selects BusError and WatchdogCommand. Characters outside
                // the range are skipped, and repeated digits are kept.
                foreach (var t in subset)
                {
                    var index = t - '0'; // convert to int
                    if (0 <= index && index < mModuleEvents.Length)
                        tmp.Add(mModuleEvents[index]);
                }
                moduleEvents = tmp.ToArray();
            }
            GenerateInterruptStorm(moduleEvents, eventCount, delay);
        }

        private void GenerateInterruptStorm(ModuleEvent[] moduleEvents, int expectedEventCount, double maxDelay)
        {
            var random = new Random();
            var eventCount = moduleEvents.Length;

            var coreEvents = Module.CoreEvents;
            var histogram = new int[moduleEvents.Length + 1];
            var distribution = new int[moduleEvents.Length];
            var actualEventCount = 0;
            var passCommunication = true;
            try
            {
                mStormSignals = new ManualResetEvent[eventCount];
                mMaskToSignalMap = new Dictionary<int, ManualResetEvent>();

                for (var i = 0; i < eventCount; i++)
                {
                    var mask = coreEvents.GetEventMask(moduleEvents[i]);
                    // Signals start in the set state, so the first WaitAny returns at once and the
                    // first pass generates one event of every type, which starts the storm.
                    var signal = new ManualResetEvent(true);
                    mStormSignals[i] = signal;
                    // Keyed by mask so that MyHandler can find the signal from the sender's
                    // EventMask.
                    mMaskToSignalMap[mask] = signal;
                    coreEvents.AddHandler(mask, MyHandler, false);
                }

                while (actualEventCount < expectedEventCount)
                {
                    // A full second with no signal counts as lost communication and ends the storm
                    // early.
                    if (WaitHandle.WaitAny(mStormSignals, 1000) == WaitHandle.WaitTimeout)
                    {
                        passCommunication = false;
                        break;
                    }

                    var eventsInIteration = 0;
                    for (var i = 0; i < eventCount; i++)
                    {
                        if (mStormSignals[i].WaitOne(0))
                        {
                            actualEventCount++;
                            eventsInIteration++;
                            // Reset happens before the next event is generated, so the handler's
                            // Set for that new event is not erased.
                            mStormSignals[i].Reset();
                            distribution[i]++;

                            ModuleEvent eventType = moduleEvents[i];
                            // Non-simulated events get a delay between 0.000000025 and 0.000000025
                            // + maxDelay. Simulated events are generated with no delay.
                            double generateInDelay = eventType != ModuleEvent.Simulated ? 0.000000025 + maxDelay * random.NextDouble() : 0;
                            Module.GenerateEvent(eventType, generateInDelay);
                        }
                    }
                    // Counts how many signals were found set together in one pass. The array has
                    // eventCount + 1 entries because that count can range from 0 to eventCount.
                    histogram[eventsInIteration]++;
                }

                for (var i = 0; i < eventCount; i++)
                {
                    // Each type's last generated event must still arrive within one second for
                    // that type's record to pass.
                    var eventReceived = mStormSignals[i].WaitOne(1000);
                    AddTestRecord(String.Format("{0}", moduleEvents[i]), eventReceived, TEST_ERROR_CODE, String.Format("Missing Event ({0})", moduleEvents[i]));
                }
                AddTestRecord("Event Count", passCommunication && actualEventCount >= expectedEventCount, TEST_ERROR_CODE, String.Format("Insufficient events ({0}/{1})", actualEventCount, expectedEventCount));

                // Half of an even share per type, using integer division: 10000 expected events
                // over 5 types gives 1000.
                var expectedSwitchPathsPerInterrupt = expectedEventCount / eventCount / 2;

                var actualMinSwitchPathsPerInterrupt = Int32.MaxValue;
                for (var i = 0; i < eventCount; i++)
                    actualMinSwitchPathsPerInterrupt = Math.Min(distribution[i], actualMinSwitchPathsPerInterrupt);

                // want to capture the distribution
                var results = new System.Text.StringBuilder("Interrupt Collision Histogram: ");
                // The text reads 'Interrupt Collision Histogram: a,b,...,Interrupt Distribution
                // Histogram: x,y,z'. Only the final trailing comma is trimmed.
                foreach (var t in histogram)
                    results.AppendFormat("{0},", t);
                results.Append("Interrupt Distribution Histogram: ");
                foreach (var t in distribution)
                    results.AppendFormat("{0},", t);
                if (results.Length > 0)
                    results.Length = results.Length - 1;
                AddTestRecord("Interrupt Distribution", actualMinSwitchPathsPerInterrupt, expectedEventCount, expectedSwitchPathsPerInterrupt, String.Empty, true, false, TEST_ERROR_CODE, results.ToString(), false);

                // Stored as the actual event count followed by that text.
                Module.Service.SetValue("InterruptStormResults", String.Format("{0} {1}", actualEventCount, results));
            }
            catch (Exception ex)
            {
                // Any exception during the storm becomes one failing record instead of
                // propagating.
                AddTestRecord("Interrupt Storm Internal Error", false, TEST_ERROR_CODE, ex.Message);
            }
            finally
            {
                // Handlers are removed by mask even after a failure, so the module stops calling
                // MyHandler.
                foreach (var mask in mMaskToSignalMap.Keys)
                    coreEvents.RemoveHandler(mask, MyHandler);
            }
        }


        /// <summary>
        /// Sets the signal registered for the sender's mask. Senders that are not
        /// CoreEventConfiguration, and masks that were not registered, are ignored.
        /// </summary>
        private void MyHandler(object sender, EventArgs args)
        {
            var src = sender as CoreEventConfiguration;
            if (src != null)
            {
                var mask = src.EventMask;
                if (mMaskToSignalMap.ContainsKey(mask))
                    mMaskToSignalMap[mask].Set();
            }
        }
    }
}
