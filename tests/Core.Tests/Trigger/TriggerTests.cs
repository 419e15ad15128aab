/*
 * Tests trigger lines and the synchronization triggers that drive them. FrontLine is a minimal
 * AbstractCoreTrigger standing for a module's line. Input, output and external start triggers pick
 * a line by name, and Apply copies their enable, direction, mode, polarity and duration onto it.
 * Each trigger's SaveState and RecallState round trip is checked, and so is the rule that a pulse
 * duration must lie within the line's limits while a level may use zero.
 */
using System;
using Keysight.ModularInstruments.Core;
using Keysight.ModularInstruments.Core.Module;
using Keysight.ModularInstruments.Core.Settings;
using Keysight.ModularInstruments.Core.Triggers;
using Keysight.ModularInstruments.Core.Utility;
using Keysight.ModularInstruments.Trigger;
using Xunit;

namespace Core.Tests.Trigger
{
    public class TriggerTests
    {
        /// <summary>
        /// The caller's front-panel trigger line: a module trigger with threshold and termination.
        /// </summary>
        private class FrontLine : AbstractCoreTrigger
        {
            private readonly string mLineName;
            private double mLineThreshold;
            private TriggerTermination mLineTermination;

            public FrontLine(string name, PropertyLimits<double> limits, IErrorLog errorLog)
                : base(LogicalTrigger.None, limits, null)
            {
                mLineName = name;
                ErrorLog = errorLog;
            }

            public override string Name { get { return mLineName; } }
            public override string TriggerType { get { return "Front"; } }
            /// <summary>
            /// The only sources an output line of this kind accepts: a logical trigger or a
            /// software trigger.
            /// </summary>
            public override TriggerSource[] SupportedOutputPortSource { get { return new[] { TriggerSource.Logical, TriggerSource.SoftwareTrigger }; } }
            public override double Threshold { get { return mLineThreshold; } set { mLineThreshold = value; } }
            public override TriggerTermination InputTermination { get { return mLineTermination; } set { mLineTermination = value; } }
        }

        private readonly ErrorLog mErrorLog = new ErrorLog("TriggerTests");
        /// <summary>
        /// Durations from 1 µs to 1 ms; the expected rejection messages are built from these same
        /// limits.
        /// </summary>
        private readonly PropertyLimits<double> mLimits = new PropertyLimits<double>(1e-6, 1e-3, Units.Seconds);

        private void AssertRejected(double value, Action apply)
        {
            var error = Assert.ThrowsAny<Exception>(apply);
            // Compares with the message the limits build themselves for 'Duration', so the test
            // does not depend on its wording.
            Assert.Equal(mLimits.RangeValidationErrorMessage(value, "Duration"), error.Message);
        }

        [Fact]
        public void CoreLineKeepsSourceWhileDisabledAndRecallsState()
        {
            var line = new FrontLine("Trig3", mLimits, mErrorLog);
            line.OutputPortSource = TriggerSource.SoftwareTrigger;
            Assert.True(line.Enabled);
            // Disabling shows Logical as the source but keeps the chosen source, which comes back
            // on enabling.
            line.Enabled = false;
            Assert.Equal(TriggerSource.Logical, line.OutputPortSource);
            line.Enabled = true;
            Assert.Equal(TriggerSource.SoftwareTrigger, line.OutputPortSource);

            line.Direction = TriggerDirection.Output;
            line.Validate();
            // An enabled output line left on Logical fails Validate, while the line routed to the
            // software trigger passes.
            var unrouted = new FrontLine("Trig4", mLimits, mErrorLog) { Direction = TriggerDirection.Output, Enabled = true };
            Assert.Equal(TriggerSource.Logical, unrouted.OutputPortSource);
            Assert.ThrowsAny<Exception>(() => unrouted.Validate());

            ISettingsMomento momento;
            line.Mode = TriggerMode.Level;
            // Zero duration is accepted because the mode is Level.
            line.Duration = 0.0;
            line.Threshold = 1.5;
            line.SaveState(out momento);
            // ResetProperties returns Mode to Pulsed; RecallState then restores mode, duration,
            // threshold and enable together.
            line.ResetProperties();
            Assert.Equal(TriggerMode.Pulsed, line.Mode);
            line.RecallState(momento);
            Assert.Equal(TriggerMode.Level, line.Mode);
            Assert.Equal(0.0, line.Duration);
            Assert.Equal(1.5, line.Threshold);
            Assert.True(line.Enabled);
        }

        [Fact]
        public void InputTriggerSetsLineWithinLimitsAndRecallsState()
        {
            var line = new FrontLine("Trig1", mLimits, mErrorLog);
            var input = new InputSynchronizationTrigger("Start", new IInputTrigger[] { line }, mErrorLog);
            input.Source = "Trig1";
            input.Enabled = true;
            input.Mode = TriggerMode.Pulsed;
            input.Polarity = TriggerPolarity.Rising;
            input.HoldOff = 2e-4;
            // Apply finds the line named by Source and makes it an input with the trigger's mode
            // and polarity, and with the hold-off as its duration.
            input.Apply();
            Assert.True(line.Enabled);
            Assert.Equal(TriggerDirection.Input, line.Direction);
            Assert.Equal(TriggerMode.Pulsed, line.Mode);
            Assert.Equal(TriggerPolarity.Rising, line.Polarity);
            Assert.Equal(2e-4, line.Duration);
            Assert.False(input.IsDirty);

            // A pulse needs the line's minimum; a level may be zero.
            input.HoldOff = 0.0;
            // A zero hold-off in Pulsed mode is below the 1 µs minimum, so Apply throws and the
            // line keeps its 2e-4.
            AssertRejected(0.0, input.Apply);
            Assert.Equal(2e-4, line.Duration);
            input.Mode = TriggerMode.Level;
            input.Apply();
            Assert.Equal(0.0, line.Duration);
            // A negative hold-off is refused by the setter itself, before any Apply.
            Assert.ThrowsAny<Exception>(() => input.HoldOff = -1.0);

            ISettingsMomento momento;
            input.HoldOff = 5e-4;
            input.SaveState(out momento);
            input.HoldOff = 1e-5;
            input.Polarity = TriggerPolarity.Normal;
            input.RecallState(momento);
            // Recall restores both the hold-off and the polarity changed after the save.
            Assert.Equal(5e-4, input.HoldOff);
            Assert.Equal(TriggerPolarity.Rising, input.Polarity);
        }

        [Fact]
        public void OutputTriggerSetsLineWithinLimitsAndRecallsState()
        {
            var line = new FrontLine("Trig2", mLimits, mErrorLog);
            var output = new OutputSynchronizationTrigger("Marker", new IOutputTrigger[] { line }, mErrorLog);
            output.Destination = "Trig2";
            // The pulse width starts at the lower limit, 1 µs.
            Assert.Equal(1e-6, output.PulseWidth);
            output.Enabled = true;
            output.Mode = TriggerMode.Pulsed;
            output.Invert = true;
            output.PulseWidth = 2e-4;
            output.Apply();
            Assert.True(line.Enabled);
            Assert.Equal(TriggerDirection.Output, line.Direction);
            Assert.Equal(TriggerSource.SoftwareTrigger, line.OutputPortSource);
            Assert.Equal(TriggerMode.Pulsed, line.Mode);
            // Invert reaches the line as its own Invert while its polarity stays Normal, and the
            // line is driven by the software trigger.
            Assert.Equal(TriggerPolarity.Normal, line.Polarity);
            Assert.Equal(2e-4, line.Duration);
            Assert.True(line.Invert);

            output.PulseWidth = 5e-3;
            // 5 ms exceeds the 1 ms maximum, so the line keeps the earlier width.
            AssertRejected(5e-3, output.Apply);
            Assert.Equal(2e-4, line.Duration);

            ISettingsMomento momento;
            output.PulseWidth = 3e-4;
            output.SaveState(out momento);
            output.PulseWidth = 4e-4;
            output.Invert = false;
            output.RecallState(momento);
            Assert.Equal(3e-4, output.PulseWidth);
            Assert.True(output.Invert);

            output.Enabled = false;
            // Applying a disabled trigger disables its line, which then shows Logical as its
            // source.
            output.Apply();
            Assert.False(line.Enabled);
            Assert.Equal(TriggerSource.Logical, line.OutputPortSource);
        }

        [Fact]
        public void ExternalStartTriggerChecksTimeoutAndRecallsIt()
        {
            var line = new FrontLine("Trig1", mLimits, mErrorLog);
            var start = new ExternalStartTrigger("External", new IInputTrigger[] { line }, mErrorLog);
            start.Source = "Trig1";
            start.TimeoutMode = TriggerTimeoutMode.None;
            start.Timeout = 500;
            // A timeout of 2^20 is refused and the previous 500 stays.
            Assert.ThrowsAny<Exception>(() => start.Timeout = 1 << 20);
            Assert.Equal(500, start.Timeout);

            ISettingsMomento momento;
            start.SaveState(out momento);
            start.Timeout = 7;
            start.HoldOff = 1e-5;
            start.RecallState(momento);
            Assert.Equal(500, start.Timeout);
            Assert.Equal(TriggerTimeoutMode.None, start.TimeoutMode);
            // HoldOff was 0 when the state was saved, so recall sets the 1e-5 back to 0.
            Assert.Equal(0.0, start.HoldOff);
        }
    }
}
