/*
 * Serves as the base for a module's trigger objects. Each setting lives in a field and is written
 * through SetIfPropertyChanged, which raises a change flag for that property; subclasses supply
 * the hardware-specific members. Any member a subclass does not support throws
 * NotImplementedException, and GetPropertyAccessors probes every property and registers only those
 * whose getter returns. That accessor table is built once, cached and used by SaveState,
 * CheckState and RecallState. Enabled and OutputPortSource share state, and Duration is checked
 * against pulsed or level limits chosen by the current Mode.
 */
using System;
using System.Collections.Generic;
using Keysight.ModularInstruments.Core.Settings;
using Keysight.ModularInstruments.Core.Utility;
using Keysight.ModularInstruments.Trigger;
using Keysight.ModularInstruments.Utility;

namespace Keysight.ModularInstruments.Core.Module
{
    public abstract class AbstractCoreTrigger : SettingsBase, ICoreTrigger, IDisposable
    {
        protected ICoreModule mModuleBase;

        protected double mDuration;
        protected bool mInvert;
        protected TriggerMode mMode;
        protected TriggerDirection mDirection;
        protected TriggerPolarity mPolarity;
        protected TriggerSource mTrigSrc;
        protected TriggerTimeoutMode mTimeoutMode;
        protected int mTimeout;
        /// <summary>
        /// Holds the output source saved when the trigger was last disabled, so that enabling it
        /// again can restore that source.
        /// </summary>
        protected TriggerSource mTriggerSourceMomento;
        protected bool mEnabled;
        protected string mName;

        /// <summary>
        /// Pulsed limits come from the constructor; the level limits share their maximum but start
        /// at zero.
        /// </summary>
        protected readonly PropertyLimits<double> mTrigDurationPulsedLimitsSeconds;
        protected readonly PropertyLimits<double> mTrigDurationLevelLimitsSeconds;

        /// <summary>
        /// Built on first use by GetPropertyAccessors and reused afterwards, so the set of
        /// registered properties is fixed at that first call.
        /// </summary>
        protected PropertyAccessors<AbstractCoreTrigger> mPropertyAccessors;

        /// <summary>
        /// Each bit value equals the id that GetPropertyAccessors registers for the matching
        /// property, for example Duration is 32 and Enabled is 4096. All sets every bit, including
        /// bits no member uses.
        /// </summary>
        [Flags]
        protected enum TriggerPropertyChanged : uint
        {
            All                 = 0xFFFFFFFF,
            Threshold           = 0x1 << 0,
            Invert              = 0x1 << 1,
            InputTermination    = 0x1 << 2,
            Direction           = 0x1 << 3,
            Mode                = 0x1 << 4,
            Duration            = 0x1 << 5,
            Edge                = 0x1 << 6,
            TrigOutSrc          = 0x1 << 7,
            OutputDriveEnable   = 0x1 << 8,
            PxiTrigSelect       = 0x1 << 9,
            TimeoutMode         = 0x1 << 10,
            Timeout             = 0x1 << 11,
            Enabled             = 0x1 << 12,
        }

        public abstract string TriggerType { get; }
        public abstract TriggerSource[] SupportedOutputPortSource { get; }

        /// <summary>
        /// The chained constructor runs first, so ErrorLog is assigned only after the limits and
        /// defaults are set. The default maximum works out to 63 × 2147483648 × 1.6E-8, about
        /// 2164.66 seconds, and the minimum is 1.6E-8 seconds.
        /// </summary>
        protected AbstractCoreTrigger(LogicalTrigger logicalTrigger, ICoreModule moduleBase)
            : this(logicalTrigger, new PropertyLimits<double>(1.6E-8, 63.0 * Math.Pow(2, 31) * 1.6E-8, Units.Seconds), moduleBase)
        {
            ErrorLog = moduleBase.ErrorLog;
        }

        protected AbstractCoreTrigger(LogicalTrigger logicalTrigger, PropertyLimits<double> durationLimitsSeconds, ICoreModule moduleBase)
        {
            // Apart from this constructor, only the constructor setting TimeoutMode to None and
            // Timeout to 100 sets them; ResetProperties leaves both alone.
            mModuleBase = moduleBase;
            TriggerId = logicalTrigger;
            // Read once here, so Name stays fixed unless a subclass overrides it.
            mName = logicalTrigger.GetAttribute();
            mTrigDurationPulsedLimitsSeconds = durationLimitsSeconds;
            mTrigDurationLevelLimitsSeconds = new PropertyLimits<double>(0.0, durationLimitsSeconds.Maximum);
            mTimeoutMode = TriggerTimeoutMode.None;
            mTimeout = 100;
        }

        //Base properties
        public virtual string Name
        {
            get { return mName; }
        }

        public LogicalTrigger TriggerId { get; private set; }

        //Generic triggers library properties
        public virtual double Duration
        {
            get { return mDuration; }
            set
            {
                // The range depends on Mode at the moment of assignment, so setting Duration
                // before Mode validates it against the old mode. For example, 0 passes the level
                // range (0 up to about 2164.66 s) but falls below the pulsed minimum of 1.6E-8 s.
                if (Mode == TriggerMode.Pulsed)
                    mTrigDurationPulsedLimitsSeconds.CheckValidity(value, "Duration", ErrorLog);
                else
                    mTrigDurationLevelLimitsSeconds.CheckValidity(value, "Duration", ErrorLog);

                SetIfPropertyChanged(ref mDuration, value, TriggerPropertyChanged.Duration);
            }
        }

        /// <summary>
        /// Always reports the pulsed range, whatever the current Mode is.
        /// </summary>
        public virtual double[] DurationLimits
        {
            get
            {
                return new double[] {mTrigDurationPulsedLimitsSeconds.Minimum, mTrigDurationPulsedLimitsSeconds.Maximum};
            }
        }

        public virtual bool Invert
        {
            get { return mInvert; }
            set { SetIfPropertyChanged(ref mInvert, value, TriggerPropertyChanged.Invert); }
        }

        public virtual TriggerMode Mode
        {
            get { return mMode; }
            set { SetIfPropertyChanged(ref mMode, value, TriggerPropertyChanged.Mode); }
        }

        public virtual TriggerDirection Direction
        {
            get { return mDirection; }
            set { SetIfPropertyChanged(ref mDirection, value, TriggerPropertyChanged.Direction); }
        }

        public virtual bool Enabled
        {
            get { return mEnabled; }
            set
            {
                // The remembering and restoring below run only when SetIfPropertyChanged reports
                // that the value really changed.
                if (SetIfPropertyChanged(ref mEnabled, value, TriggerPropertyChanged.Enabled))
                {
                    if (value)
                    {
                        // A saved Logical source is not restored, so the source stays as it is. If
                        // it is Logical, Enabled ends up true with a Logical source, which is the
                        // case Validate rejects for outputs.
                        if (mTriggerSourceMomento != TriggerSource.Logical)
                            OutputPortSource = mTriggerSourceMomento;
                    }
                    else
                    {
                        // Saving the source first matters, because the next assignment overwrites
                        // it. That assignment also sets mEnabled to false, which matches the value
                        // just stored.
                        mTriggerSourceMomento = OutputPortSource;
                        OutputPortSource = TriggerSource.Logical;
                    }
                }
            }
        }

        public virtual TriggerPolarity Polarity
        {
            get { return mPolarity; }
            // Polarity raises the Edge flag and is registered under the name Trigger.Edge.
            set { SetIfPropertyChanged(ref mPolarity, value, TriggerPropertyChanged.Edge); }
        }

        /// <summary>
        /// This and the members below up to PxiTriggerSelect throw here; a subclass that supports
        /// one overrides both accessors, and GetPropertyAccessors then picks it up.
        /// </summary>
        public virtual TriggerTermination InputTermination
        {
            get { throw new NotImplementedException("InputTermination is not supported by " + GetType().Name); }
            set { throw new NotImplementedException("InputTermination is not supported by " + GetType().Name); }
        }

        public virtual double Threshold
        {
            get { throw new NotImplementedException("Threshold is not supported by " + GetType().Name); }
            set { throw new NotImplementedException("Threshold is not supported by " + GetType().Name); }
        }

        public virtual double[] ThresholdLimits
        {
            get { throw new NotImplementedException("ThresholdLimits is not supported by " + GetType().Name); }
        }

        public virtual bool OutputDriveEnabled
        {
            get { throw new NotImplementedException("OutputDriveEnabled is not supported by " + GetType().Name); }
            set { throw new NotImplementedException("OutputDriveEnabled is not supported by " + GetType().Name); }
        }

        public virtual PxiTrigger PxiTriggerSelect
        {
            get { throw new NotImplementedException("PxiTriggerSelect is not supported by " + GetType().Name); }
            set { throw new NotImplementedException("PxiTriggerSelect is not supported by " + GetType().Name); }
        }

        public TriggerSource OutputPortSource
        {
            get { return mTrigSrc; }
            set
            {
                SetIfPropertyChanged(ref mTrigSrc, value, TriggerPropertyChanged.TrigOutSrc);
                // The enabled field is written directly, bypassing SetIfPropertyChanged, so it
                // follows the source: Logical means disabled and any other source means enabled.
                mEnabled = (value != TriggerSource.Logical);
            }
        }

        public TriggerTimeoutMode TimeoutMode
        {
            get { return mTimeoutMode; }
            set { SetIfPropertyChanged(ref mTimeoutMode, value, TriggerPropertyChanged.TimeoutMode); }
        }

        public int Timeout
        {
            get { return mTimeout; }
            set { SetIfPropertyChanged(ref mTimeout, value, TriggerPropertyChanged.Timeout); }
        }

        //Methods
        public virtual void GenerateTrigger()
        {
            throw new NotImplementedException("GenerateTrigger() is not supported by " + GetType().Name);
        }
        
        /// <summary>
        /// Duration is set before Mode, so 1.0E-3 is checked against whichever mode is current. It
        /// lies inside both ranges, so it passes either way. Setting OutputPortSource to Logical
        /// also clears the enabled field. The final call marks every property as pending, even
        /// those whose value did not change.
        /// </summary>
        public override void ResetProperties()
        {
            Duration = 1.0E-3;
            Invert = false;
            Mode = TriggerMode.Pulsed;
            Polarity = TriggerPolarity.Rising;
            Direction = TriggerDirection.Input;
            OutputPortSource = TriggerSource.Logical;
            SetPropertyChangePending(TriggerPropertyChanged.All);
        }

        public override void Validate()
        {
            // An output that is enabled but has a Logical source is reported as an error; the
            // message calls that source 'Off'.
            if (Enabled && Direction == TriggerDirection.Output && OutputPortSource == TriggerSource.Logical)
                ErrorLog.ThrowException(new ValidateFailedException(String.Format("Trigger {0} is enabled as an output and source is 'Off'", Name)));
        }

        public override void ResetDefaultRegValues()
        {
            throw new NotImplementedException();
        }

        #region ICoreSettings Members

        /// <summary>
        /// This and the next two methods delegate to the cached accessor table, which the first of
        /// them to run builds.
        /// </summary>
        public void SaveState(out ISettingsMomento momento)
        {
            GetPropertyAccessors().SaveState(out momento);
        }

        public void CheckState(ISettingsMomento referenceMomento, Context context, ICollection<System.Runtime.InteropServices.COMException> errors)
        {
            GetPropertyAccessors().CheckState(referenceMomento, context, errors);
        }

        public void RecallState(ISettingsMomento momento)
        {
            GetPropertyAccessors().RecallState(momento);
        }

        #endregion

        protected virtual PropertyAccessors<AbstractCoreTrigger> GetPropertyAccessors()
        {
            // The table is cached, so later overrides or state changes do not alter which
            // properties are registered.
            if (mPropertyAccessors != null)
                return mPropertyAccessors;

            mPropertyAccessors = new PropertyAccessors<AbstractCoreTrigger>(this, TriggerType);

            // Each block reads the property only to find out whether it throws. A getter that
            // throws NotImplementedException skips registration, and the property is then left out
            // of saved, checked and recalled state. Any other exception from a getter is not
            // caught here.
            try
            {
                Threshold.GetType();
                // The numeric ids match the TriggerPropertyChanged bits, and each name is prefixed
                // with Trigger.
                mPropertyAccessors.Add(
                    1,
                    "Trigger.Threshold",
                    x => x.Threshold,
                    (x, y) =>x.Threshold = y,
                    PropertyAccessPriority.Normal,
                    PropertyAccessPermission.ChangeableInScenario);
            }
            catch (NotImplementedException) { }

            try
            {
                Invert.GetType();
                mPropertyAccessors.Add(
                    2,
                    "Trigger.Invert",
                    x => x.Invert,
                    (x, y) =>x.Invert = y,
                    PropertyAccessPriority.Normal,
                    PropertyAccessPermission.ChangeableInScenario);
            }
            catch (NotImplementedException) { }
            
            try
            {
                InputTermination.GetType();
                mPropertyAccessors.Add(
                    4,
                    "Trigger.InputTermination",
                    x => x.InputTermination,
                    (x, y) =>x.InputTermination = y,
                    PropertyAccessPriority.Normal,
                    PropertyAccessPermission.ChangeableInScenario);
            }
            catch (NotImplementedException) { }

            try
            {
                Direction.GetType();
                mPropertyAccessors.Add(
                    8,
                    "Trigger.Direction",
                    x => x.Direction,
                    (x, y) =>x.Direction = y,
                    PropertyAccessPriority.Normal,
                    PropertyAccessPermission.ChangeableInScenario);
            }
            catch (NotImplementedException) { }

            try
            {
                Mode.GetType();
                mPropertyAccessors.Add(
                    16,
                    "Trigger.Mode",
                    x => x.Mode,
                    (x, y) =>x.Mode = y,
                    PropertyAccessPriority.Normal,
                    PropertyAccessPermission.ChangeableInScenario);
            }
            catch (NotImplementedException) { }

            try
            {
                Duration.GetType();
                mPropertyAccessors.Add(
                    32,
                    "Trigger.Duration",
                    x => x.Duration,
                    (x, y) =>x.Duration = y,
                    PropertyAccessPriority.Normal,
                    PropertyAccessPermission.ChangeableInScenario);
            }
            catch (NotImplementedException) { }

            try
            {
                Polarity.GetType();
                mPropertyAccessors.Add(
                    64,
                    "Trigger.Edge",
                    x => x.Polarity,
                    (x, y) =>x.Polarity = y,
                    PropertyAccessPriority.Normal,
                    PropertyAccessPermission.ChangeableInScenario);
            }
            catch (NotImplementedException) { }

            try
            {
                OutputPortSource.GetType();
                mPropertyAccessors.Add(
                    128,
                    "Trigger.OutputPortSource",
                    x => x.OutputPortSource,
                    (x, y) =>x.OutputPortSource = y,
                    PropertyAccessPriority.Normal,
                    PropertyAccessPermission.ChangeableInScenario);
            }
            catch (NotImplementedException) { }

            try
            {
                OutputDriveEnabled.GetType();
                mPropertyAccessors.Add(
                    256,
                    "Trigger.OutputDriveEnabled",
                    x => x.OutputDriveEnabled,
                    (x, y) =>x.OutputDriveEnabled = y,
                    PropertyAccessPriority.Normal,
                    PropertyAccessPermission.ChangeableInScenario);
            }
            catch (NotImplementedException) { }

            try
            {
                PxiTriggerSelect.GetType();
                mPropertyAccessors.Add(
                    512,
                    "Trigger.PxiTriggerSelect",
                    x => x.PxiTriggerSelect,
                    (x, y) =>x.PxiTriggerSelect = y,
                    PropertyAccessPriority.Normal,
                    PropertyAccessPermission.ChangeableInScenario);
            }
            catch (NotImplementedException) { }
            
            try
            {
                TimeoutMode.GetType();
                mPropertyAccessors.Add(
                    1024,
                    "Trigger.TimeoutMode",
                    x => x.TimeoutMode,
                    (x, y) =>x.TimeoutMode = y,
                    PropertyAccessPriority.Normal,
                    PropertyAccessPermission.ChangeableInScenario);
            }
            catch (NotImplementedException) { }

            try
            {
                Timeout.GetType();
                mPropertyAccessors.Add(
                    2048,
                    "Trigger.Timeout",
                    x => x.Timeout,
                    (x, y) => x.Timeout = y,
                    PropertyAccessPriority.Normal,
                    PropertyAccessPermission.ChangeableInScenario);
            }
            catch (NotImplementedException) { }

            try
            {
                Enabled.GetType();
                mPropertyAccessors.Add(
                    4096,
                    "Trigger.Enabled",
                    x => x.Enabled,
                    (x, y) => x.Enabled = y,
                    PropertyAccessPriority.Normal,
                    PropertyAccessPermission.ChangeableInScenario);
            }
            catch (NotImplementedException) { }

            return mPropertyAccessors;
        }

        #region IDisposable

        /// <summary>
        /// Only the module reference is released; the trigger's settings stay in place, and
        /// subclass code that uses mModuleBase afterwards gets null.
        /// </summary>
        public void Dispose()
        {
            mModuleBase = null;
        }
        #endregion
    }
}
