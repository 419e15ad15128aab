/*
 * Holds input-trigger settings for one named source, chosen from a caller-supplied array of input
 * triggers, and pushes them to that trigger when Apply is called. Most setters only record the
 * value and set the dirty flag. Source is the exception: it disables the previously selected
 * trigger at once and, if Enabled is true, enables the new one straight away. Changes to Enabled
 * are held in a pending flag that Apply consumes, enabling or disabling the selected trigger and
 * updating TriggerId. Settings are saved and recalled through a lazily built accessor set that
 * ExternalStartTrigger also chains onto.
 */
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Keysight.ModularInstruments.Core.Settings;
using Keysight.ModularInstruments.Core.Utility;
using Keysight.ModularInstruments.Trigger;

namespace Keysight.ModularInstruments.Core.Triggers
{
    public class InputSynchronizationTrigger : IInputSynchronizationTrigger, IRecallableSettings, IDirtyBit
    {
        #region Fields

        /// <summary>
        /// The only pool Source and Apply can select from; FindTrigger searches it by name.
        /// </summary>
        private readonly IInputTrigger[] mInputTriggers;
        /// <summary>
        /// Protected so the derived trigger can route its own range checks through the same log.
        /// </summary>
        protected readonly IErrorLog mErrorLog;
        private string mSource;
        private double mThreshold;
        private bool mEnabled;
        private double mHoldOff;
        private TriggerPolarity mPolarity;
        private TriggerTermination mTermination;
        private TriggerMode mTriggerMode;
        /// <summary>
        /// Set whenever Enabled actually changes, and cleared by Apply only after it has enabled or
        /// disabled the selected trigger.
        /// </summary>
        private bool mChangeEnabledState;
        private readonly DirtyBit mDirtyBit = new DirtyBit();

        #region RecallableSettings framework

        /// <summary>
        /// Occupies bits 0 to 5; the derived start trigger adds its own flags from bit 6 upward.
        /// </summary>
        [System.Flags]
        protected enum InputSynchronizationTriggerPropertyChanged : uint
        {
            Source = 1 << 0,
            Enabled = 1 << 1,
            Polarity = 1 << 2,
            Threshold = 1 << 3,
            Termination = 1 << 4,
            HoldOff = 1 << 5
        }

        private PropertyAccessors<InputSynchronizationTrigger> mPropertyAccessors;
        private readonly PropertyLimits<double> mHoldOffLimits = new PropertyLimits<double>(0.0, true, Units.Seconds);
        /// <summary>
        /// Threshold range is -3.5 V to 3.5 V.
        /// </summary>
        private readonly PropertyLimits<double> mThresholdLimits = new PropertyLimits<double>(-3.5, 3.5, Units.Volts);

        #endregion

        #endregion

        #region Constructors

        public InputSynchronizationTrigger(string name, IInputTrigger[] triggers, IErrorLog errorLog)
        {
            Name = name;
            mInputTriggers = triggers;
            mErrorLog = errorLog;
            // Starts dirty because none of the settings have been pushed to a trigger yet.
            mDirtyBit.IsDirty = true;
        }

        #endregion

        #region IInputSynchronizationTrigger Members

        public string Name { get; private set; }
        public string Source 
        { 
            get
            {
                return mSource;
            } 
            set
            {
                // Assigning the current name is a no-op, so the old trigger is not disabled and
                // the new one is not re-enabled.
                if (mSource != value)
                {
                    // On the first assignment mSource is null, and FindTrigger(null) returns null
                    // because Equals(null) is false. In that case nothing is disabled.
                    var oldTrigger = FindTrigger(mSource) as ICoreTrigger;
                    if (oldTrigger != null)
                    {
                        DisableTrigger(oldTrigger);
                    }

                    var newTrigger = FindTrigger(value);
                    if (newTrigger == null)
                    {
                        // If ThrowException returns instead of throwing, this return leaves
                        // mSource, TriggerId and the dirty flag unchanged.
                        mErrorLog.ThrowException(new InvalidParameterException("There isn't an InputTrigger named " + value));
                        return;
                    }

                    mDirtyBit.IsDirty = true;
                    mSource = value;

                    var coreTrigger = newTrigger as ICoreTrigger;

                    // When Enabled is false, the new trigger is not touched here and TriggerId
                    // keeps its previous value until Apply handles a pending enable.
                    if (Enabled)
                    {
                        EnableTrigger(coreTrigger);
                        TriggerId = coreTrigger.TriggerId;
                    }
                }
            }
        }

        /// <summary>
        /// Returns an empty string when no source is set, when the name matches nothing, or when
        /// the match is not an ICoreTrigger.
        /// </summary>
        public string TriggerType
        {
            get
            {
                var triggerType = string.Empty;
                if (!string.IsNullOrEmpty(mSource))
                {
                    var trigger = FindTrigger(mSource) as ICoreTrigger;
                    if (trigger != null)
                    {
                        return trigger.TriggerType;
                    }
                }

                return triggerType;
            }
        }

        public bool Enabled 
        { 
            get
            {
                return mEnabled;
            } 
            set
            {
                if (mEnabled != value)
                {
                    // Hardware is not touched here. For example, setting true then false before
                    // Apply returns mEnabled to its old value, but the pending flag stays set.
                    // Apply then still runs the disable branch.
                    mChangeEnabledState = true;
                    mEnabled = value;
                    mDirtyBit.IsDirty = true;
                }
            }
        }

        public TriggerPolarity Polarity 
        { 
            get
            {
                return mPolarity;
            } 
            set
            {
                if (mPolarity != value)
                {
                    mPolarity = value;
                    mDirtyBit.IsDirty = true;
                }
            }
        }

        public TriggerTermination Termination 
        { 
            get
            {
                return mTermination;
            } 
            set
            {
                if (mTermination != value)
                {
                    mTermination = value;
                    mDirtyBit.IsDirty = true;
                }
            }
        }

        public TriggerMode Mode 
        { 
            get
            {
                return mTriggerMode;
            }
            set
            {
                if (mTriggerMode != value)
                {
                    mTriggerMode = value;
                    mDirtyBit.IsDirty = true;
                }
            }
        }

        public double Threshold 
        { 
            get
            {
                return mThreshold;
            } 
            set
            {
                // Unlike the enum setters, this marks the object dirty even when the value is
                // unchanged.
                mThresholdLimits.CheckValidity(value, "Threshold", mErrorLog);
                mThreshold = value;
                mDirtyBit.IsDirty = true;
            }
        }

        /// <summary>
        /// Holds the selected trigger's id after it is enabled, and LogicalTrigger.None after Apply
        /// disables it.
        /// </summary>
        public LogicalTrigger TriggerId { get; private set; }

        public double HoldOff 
        { 
            get
            {
                return mHoldOff;
            } 
            set
            {
                mHoldOffLimits.CheckValidity(value, "HoldOff", mErrorLog);
                mHoldOff = value;
                mDirtyBit.IsDirty = true;
            }
        }

        public void Apply()
        {
            // Resolves the source by name on every call, so a Source that was never set or no
            // longer matches fails here.
            var trigger = FindTrigger(mSource);
            if (trigger == null)
            {
                mErrorLog.ThrowException(new InvalidParameterException(string.Format("There isn't a valid InputTrigger named {0}", mSource)));
                return;
            }
           
            var coreTrigger = trigger as ICoreTrigger;
            if (coreTrigger != null)
            {
                // The type prefix chooses between the two ways of copying settings below.
                var isPxiStr = coreTrigger.TriggerType.StartsWith("Pxi");

                if (mChangeEnabledState)
                {
                    if (Enabled)
                    {
                        EnableTrigger(coreTrigger);
                        TriggerId = coreTrigger.TriggerId;
                    }
                    else
                    {
                        DisableTrigger(coreTrigger);
                        TriggerId = LogicalTrigger.None;
                    }

                    mChangeEnabledState = false;
                }

                // For Pxi-type triggers the mode is forced to Level, and Threshold and Termination
                // are never written. Nothing is written at all while disabled.
                if (isPxiStr)
                {
                    if (Enabled)
                    {
                        coreTrigger.Mode = TriggerMode.Level;
                        coreTrigger.Duration = HoldOff;
                        coreTrigger.Polarity = Polarity;
                    }
                }
                else
                {
                    // Other triggers receive all five settings, whether or not the trigger is
                    // enabled.
                    coreTrigger.Mode = Mode;
                    coreTrigger.Duration = HoldOff;
                    coreTrigger.Polarity = Polarity;
                    coreTrigger.Threshold = Threshold;
                    coreTrigger.InputTermination = Termination;
                }
            }

            // Cleared even when the matched trigger is not an ICoreTrigger and nothing was
            // written.
            mDirtyBit.IsDirty = false;
        }

        private static void DisableTrigger(ICoreTrigger trigger)
        {
            trigger.Enabled = false;
        }

        /// <summary>
        /// Enabling also sets the direction to Input; disabling leaves the direction as it was.
        /// </summary>
        private static void EnableTrigger(ICoreTrigger trigger)
        {
            trigger.Enabled = true;
            trigger.Direction = TriggerDirection.Input;
        }

        /// <summary>
        /// Linear, case-sensitive ordinal match on Name; the first match wins and no match returns
        /// null.
        /// </summary>
        private IInputTrigger FindTrigger(string name)
        {
            foreach (var trigger in mInputTriggers)
            {
                if (trigger.Name.Equals(name))
                {
                    return trigger;
                }
            }

            return null;
        }

        #endregion

        #region IRecallableSettings Members

        public virtual void SaveState(out ISettingsMomento Momento)
        {
            GetBasePropertyAccessors().SaveState(out Momento);
        }

        public virtual void CheckState(ISettingsMomento referenceMomento, Context context, ICollection<COMException> errors)
        {
            GetBasePropertyAccessors().CheckState(referenceMomento, context, errors);
        }

        public virtual void RecallState(ISettingsMomento momento)
        {
            GetBasePropertyAccessors().RecallState(momento);
        }

        /// <summary>
        /// Created once and cached. Each Add links a flag bit and a name to getter and setter
        /// lambdas, so recall goes through the public setters, including Source's enable and
        /// disable side effects.
        /// </summary>
        protected PropertyAccessors<InputSynchronizationTrigger> GetBasePropertyAccessors()
        {
            // Initialize lazily
            if (mPropertyAccessors != null)
            {
                return mPropertyAccessors;
            }

            mPropertyAccessors = new PropertyAccessors<InputSynchronizationTrigger>(this, "InputSynchronizationTrigger");
            mPropertyAccessors.Add((uint)InputSynchronizationTriggerPropertyChanged.Source, "InputSynchronizationTrigger.Source", x => x.Source, (x, y) => x.Source = y);
            mPropertyAccessors.Add((uint)InputSynchronizationTriggerPropertyChanged.Enabled, "InputSynchronizationTrigger.Enabled", x => x.Enabled, (x, y) => x.Enabled = y);
            mPropertyAccessors.Add((uint)InputSynchronizationTriggerPropertyChanged.Polarity, "InputSynchronizationTrigger.Polarity", x => x.Polarity, (x, y) => x.Polarity = y);
            mPropertyAccessors.Add((uint)InputSynchronizationTriggerPropertyChanged.Threshold, "InputSynchronizationTrigger.Threshold", x => x.Threshold, (x, y) => x.Threshold = y);
            mPropertyAccessors.Add((uint)InputSynchronizationTriggerPropertyChanged.HoldOff, "InputSynchronizationTrigger.HoldOff", x => x.HoldOff, (x, y) => x.HoldOff = y);
            mPropertyAccessors.Add((uint)InputSynchronizationTriggerPropertyChanged.Termination, "InputSynchronizationTrigger.Termination", x=>x.Termination, (x,y)=>x.Termination=y);
            return mPropertyAccessors;
        }

        #endregion

        #region IDirtyBit Members

        /// <summary>
        /// Exposes the shared DirtyBit so callers can clear it or force it set without calling
        /// Apply.
        /// </summary>
        public bool IsDirty
        {
            get
            {
                return mDirtyBit.IsDirty;
            }
            set
            {
                mDirtyBit.IsDirty = value;
            }
        }
        #endregion
    }
}
