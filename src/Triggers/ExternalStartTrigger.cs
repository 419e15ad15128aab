/*
 * Extends the input synchronization trigger with a start delay, a timeout and a timeout mode, and
 * adds those three values to the settings that are saved, checked and recalled. The delay and
 * timeout setters pass each value to a range check that reports through the inherited error log,
 * then store it. All three settings operations go through one lazily built accessor set. That set
 * wraps the base class's accessors, so the derived values and the inherited input-trigger values
 * are handled together.
 */
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Keysight.ModularInstruments.Core.Settings;
using Keysight.ModularInstruments.Core.Utility;
using Keysight.ModularInstruments.Trigger;

namespace Keysight.ModularInstruments.Core.Triggers
{
    public class ExternalStartTrigger : InputSynchronizationTrigger, IStartTrigger
    {
        #region Fields

        /// <summary>
        /// Delay range is 0.0 to 10.0. Timeout range is 1 to (1 &lt;&lt; 20) - 1, which is 1048575.
        /// </summary>
        private static readonly PropertyLimits<double> mTriggerDelayLimits = new PropertyLimits<double>(0.0, 10.0);
        private static readonly PropertyLimits<int> mTriggerTimeoutLimits = new PropertyLimits<int>(1, (1 << 20) - 1);

        private double mExternalTriggerDelay;
        private int mExternalTriggerTimeout;

        #region RecallableSettings framework

        /// <summary>
        /// These bits start at 1 &lt;&lt; 6 so they sit above the base class's bits 0 to 5 when
        /// both flag sets feed the same combined accessor set.
        /// </summary>
        [System.Flags]
        protected enum TriggerPropertyChanged : uint
        {
            Timeout = 1 << 6,
            TimeoutMode = 1 << 7,
            TriggerDelay = 1 << 8
        }
        private InheritanceAwarePropertyAccessors<ExternalStartTrigger, InputSynchronizationTrigger> mPropertyAccessors;

        #endregion

        #endregion

        #region Constructors

        public ExternalStartTrigger(string name, IInputTrigger[] triggers,IErrorLog errorLog) : base(name, triggers, errorLog)
        {
        }

        #endregion

        #region IStartTrigger Members

        public double TriggerDelay
        {
            get
            {
                return mExternalTriggerDelay;
            }
            set
            {
                mTriggerDelayLimits.CheckValidity(value, "TriggerDelay", mErrorLog);
                mExternalTriggerDelay = value;
            }
        }
        /// <summary>
        /// Stored as given, with no range check and no accessor logic beyond the auto-property.
        /// </summary>
        public TriggerTimeoutMode TimeoutMode { get; set; }
        public int Timeout
        {
            get
            {
                return mExternalTriggerTimeout;
            }
            set
            {
                mTriggerTimeoutLimits.CheckValidity(value, "Timeout", mErrorLog);
                mExternalTriggerTimeout = value;
            }
        }

        #endregion

        #region IRecallableSettings Members

        public override void SaveState(out ISettingsMomento momento)
        {
            GetPropertyAccessors().SaveState(out momento);
        }

        public override void CheckState(ISettingsMomento referenceMomento, Context context, ICollection<COMException> errors)
        {
            GetPropertyAccessors().CheckState(referenceMomento, context,errors);
        }

        public override void RecallState(ISettingsMomento momento)
        {
            GetPropertyAccessors().RecallState(momento);
        }

        #endregion

        #region Settings

        /// <summary>
        /// Built on first use and cached, then reused by SaveState, CheckState and RecallState. It
        /// chains the base class's accessor set, so the settings operations also cover Source,
        /// Enabled, Polarity, Threshold, HoldOff and Termination.
        /// </summary>
        private InheritanceAwarePropertyAccessors<ExternalStartTrigger, InputSynchronizationTrigger> GetPropertyAccessors()
        {
            // Initialize lazily
            if (mPropertyAccessors != null)
            {
                return mPropertyAccessors;
            }

            mPropertyAccessors = new InheritanceAwarePropertyAccessors<ExternalStartTrigger, InputSynchronizationTrigger>(
                this,
                "ExternalStartTrigger",
                GetBasePropertyAccessors());

            // Each entry pairs a flag bit with a name and with getter and setter lambdas. Recall
            // therefore assigns through the public properties, and the delay and timeout range
            // checks run again on recalled values.
            mPropertyAccessors.Add((uint)TriggerPropertyChanged.Timeout, "ExternalStartTrigger.Timeout", x => x.Timeout, (x, y) => x.Timeout = y);
            mPropertyAccessors.Add((uint)TriggerPropertyChanged.TimeoutMode, "ExternalStartTrigger.TimeoutMode", x => x.TimeoutMode, (x, y) => x.TimeoutMode = y);
            mPropertyAccessors.Add((uint)TriggerPropertyChanged.TriggerDelay, "ExternalStartTrigger.TriggerDelay", x => x.TriggerDelay, (x, y) => x.TriggerDelay = y);
            return mPropertyAccessors;
        }

        #endregion
    }
}
