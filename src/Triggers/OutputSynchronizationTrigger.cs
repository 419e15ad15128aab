/*
 * Holds output-trigger settings for one named destination, chosen from a caller-supplied array of
 * output triggers, along with the event that drives it, and pushes them in Apply. Setting
 * Destination disables the old trigger and raises PulseWidth to at least the new trigger's first
 * duration limit. It also enables the new trigger immediately if Enabled is true. Changes to
 * Enabled wait in a pending flag until Apply, which enables or disables the trigger. Apply writes
 * the source, mode, pulse width, inversion and polarity only while enabled, with Pxi-type triggers
 * getting reverse polarity and the rest normal. For Pxi types, enabling or disabling also switches
 * output drive.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using Keysight.ModularInstruments.Core.Utility;
using Keysight.ModularInstruments.Core.Settings;
using Keysight.ModularInstruments.Trigger;

namespace Keysight.ModularInstruments.Core.Triggers
{
    public class OutputSynchronizationTrigger : IOutputSynchronizationTrigger, IDirtyBit, IRecallableSettings
    {
        #region Fields
        private readonly IOutputTrigger[] mOutputTriggers;
        private readonly IErrorLog mErrorLog;
        private string mDestination;
        private bool mEnabled;
        private TriggerSource mTriggerSource;
        private bool mInvert;
        private double mPulseWidth;
        private TriggerMode mTriggerMode;
        /// <summary>
        /// Set whenever Enabled actually changes, and cleared by Apply after it has enabled or
        /// disabled the destination trigger.
        /// </summary>
        private bool mChangedEnabledState;

        #region RecallableSettings framework

        /// <summary>
        /// Only Destination, Enabled, Invert and PulseWidth are registered for save and recall;
        /// Mode and TriggerSource are not part of the saved state.
        /// </summary>
        [System.Flags]
        protected enum OutputSynchronizationTriggerPropertyChanged : uint
        {
            Destination = 1 << 0,
            Enabled = 1 << 1,
            Invert = 1 << 2,
            PulseWidth = 1 << 3
        }
        private PropertyAccessors<OutputSynchronizationTrigger> mPropertyAccessors;
        
        #endregion

        #endregion
        /// <summary>
        /// Defaults the drive event to the software trigger.
        /// </summary>
        public OutputSynchronizationTrigger(string name, IOutputTrigger[] triggers, IErrorLog errorLog) : this(name, triggers,errorLog, TriggerSource.SoftwareTrigger)
        {
        }

        /// <summary>
        /// Field initializers run before the constructor body, so this object exists when the
        /// constructor marks it dirty.
        /// </summary>
        protected readonly DirtyBit mDirtyBit = new DirtyBit();

        public OutputSynchronizationTrigger(string name, IOutputTrigger[] triggers, IErrorLog errorLog, TriggerSource triggerEvent)
        {
            Name = name;
            mOutputTriggers = triggers;
            mErrorLog = errorLog;
            // Goes through the property. If triggerEvent equals the enum's default value the
            // setter does nothing, which is why the next line sets the dirty flag unconditionally.
            TriggerSource = triggerEvent;
            mDirtyBit.IsDirty = true;
        }

        #region IOutputSynchronizationTrigger Members

        public string Name { get; private set; }

        public TriggerSource TriggerSource 
        {
            get
            {
                return mTriggerSource;
            } 
            set
            {
                if (mTriggerSource != value)
                {
                    mDirtyBit.IsDirty = true;
                    mTriggerSource = value;
                }
            }
        }

        public string Destination 
        { 
            get
            {
                return mDestination;
            } 
            set
            {
                if (mDestination != value)
                {
                    // On the first assignment mDestination is null, so no trigger matches and
                    // nothing is disabled.
                    var oldTrigger = FindTrigger(mDestination) as ICoreTrigger;
                    if (oldTrigger != null)
                    {
                        DisableTrigger(oldTrigger);
                    }

                    var newTrigger = FindTrigger(value);
                    if (newTrigger == null)
                    {
                        // If ThrowException returns, the old trigger stays disabled while
                        // mDestination still names it.
                        mErrorLog.ThrowException(new InvalidParameterException(string.Format("There isn't an OutputTrigger named {0}", value)));
                        return;
                    }

                    mDirtyBit.IsDirty = true;
                    mDestination = value;

                    var trigger = newTrigger as ICoreTrigger;
                    if (trigger != null)
                    {
                        // Raises PulseWidth to at least the first element of DurationLimits. For
                        // example, a width of 0 becomes that limit, and a larger width is kept.
                        // The change goes through the setter, so it also marks dirty.
                        var durationLimits = trigger.DurationLimits;
                        PulseWidth = Math.Max(PulseWidth, durationLimits[0]);
                    }

                    // If already enabled, the new destination is enabled and driven from
                    // TriggerSource immediately, without waiting for Apply.
                    if (Enabled)
                    {
                        EnableTrigger(trigger);
                    }
                }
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
                    mChangedEnabledState = true;
                    mEnabled = value;
                    mDirtyBit.IsDirty = true;
                }
            }
        }

        public bool Invert 
        { 
            get
            {
                return mInvert;
            } 
            set
            {
                if (mInvert != value)
                {
                    mInvert = value;
                    mDirtyBit.IsDirty = true;
                }
            }
        }

        public double PulseWidth 
        { 
            get
            {
                return mPulseWidth;
            } 
            set
            {
                if (mPulseWidth != value)
                {
                    mPulseWidth = value;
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

        /// <summary>
        /// Set by every Apply to the trigger it found, or to null when the destination matched
        /// nothing.
        /// </summary>
        public IOutputTrigger Trigger { get; private set; }

        public void Apply()
        {
            Trigger = FindTrigger(mDestination);
            if (Trigger == null)
            {
                mErrorLog.ThrowException(new InvalidParameterException(string.Format("There isn't an OutputTrigger named {0}", mDestination)));
                return;
            }

            var coreTrigger = Trigger as ICoreTrigger;
            if (coreTrigger != null)
            {
                var IsPxiTrigger = coreTrigger.TriggerType.StartsWith("Pxi");
                // Runs the enable or disable step only once per change of Enabled, no matter how
                // many times Apply is called.
                if (mChangedEnabledState)
                {
                    if (Enabled)
                    {
                        EnableTrigger(coreTrigger);
                    }
                    else
                    {
                        DisableTrigger(coreTrigger);
                    }

                    mChangedEnabledState = false;
                }

                // When disabled, none of the settings below are written; only the disable step
                // above can run.
                if (Enabled)
                {
                    // Rewritten on every Apply, so a TriggerSource change reaches an already
                    // enabled trigger here. Pulse width and inversion go through IOutputTrigger;
                    // mode and polarity go through ICoreTrigger. The two branches differ only in
                    // polarity.
                    coreTrigger.OutputPortSource = TriggerSource;
                    if (IsPxiTrigger)
                    {
                        coreTrigger.Mode = Mode;
                        Trigger.Duration = PulseWidth;
                        Trigger.Invert = Invert;
                        coreTrigger.Polarity = TriggerPolarity.Reverse;
                    }
                    else
                    {
                        coreTrigger.Mode = Mode;
                        Trigger.Duration = PulseWidth;
                        Trigger.Invert = Invert;
                        coreTrigger.Polarity = TriggerPolarity.Normal;
                    }
                }

            }

            // Cleared even when the found trigger is not an ICoreTrigger and nothing was written.
            mDirtyBit.IsDirty = false;
        }

        /// <summary>
        /// Clears the output source, turns off output drive for Pxi types, and only then disables
        /// the trigger.
        /// </summary>
        private static void DisableTrigger(ICoreTrigger trigger)
        {
            var IsPxiTrigger = trigger.TriggerType.StartsWith("Pxi");

            trigger.OutputPortSource = 0;
            if (IsPxiTrigger)
            {
                trigger.OutputDriveEnabled = false;
            }

            trigger.Enabled = false;
        }

        /// <summary>
        /// An instance method, unlike DisableTrigger, because it reads the current TriggerSource.
        /// </summary>
        private void EnableTrigger(ICoreTrigger trigger)
        {
            var IsPxiTrigger = trigger.TriggerType.StartsWith("Pxi");

            trigger.Enabled = true;
            trigger.Direction = TriggerDirection.Output;
            trigger.OutputPortSource = TriggerSource;
            if (IsPxiTrigger)
            {
                trigger.OutputDriveEnabled = true;
            }
        }

        /// <summary>
        /// Linear, case-sensitive ordinal match on Name; the first match wins and no match returns
        /// null.
        /// </summary>
        private IOutputTrigger FindTrigger(string name)
        {
            foreach (var trigger in mOutputTriggers)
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

        public virtual void SaveState(out ISettingsMomento momento)
        {
            GetBasePropertyAccessors().SaveState(out momento);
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
        /// Invert is registered under the name "OutputSynchronizationTrigger.Polarity" and
        /// PulseWidth under "OutputSynchronizationTrigger.Duration". These strings, not the
        /// property names, are what the accessor set receives.
        /// </summary>
        protected PropertyAccessors<OutputSynchronizationTrigger> GetBasePropertyAccessors()
        {
            // Initialize lazily
            if (mPropertyAccessors != null)
            {
                return mPropertyAccessors;
            }

            mPropertyAccessors = new PropertyAccessors<OutputSynchronizationTrigger>(this, "OutputSynchronizationTrigger");
            mPropertyAccessors.Add((uint)OutputSynchronizationTriggerPropertyChanged.Destination, "OutputSynchronizationTrigger.Destination", x => x.Destination, (x, y) => x.Destination = y);
            mPropertyAccessors.Add((uint)OutputSynchronizationTriggerPropertyChanged.Enabled, "OutputSynchronizationTrigger.Enabled", x => x.Enabled, (x, y) => x.Enabled = y);
            mPropertyAccessors.Add((uint)OutputSynchronizationTriggerPropertyChanged.Invert, "OutputSynchronizationTrigger.Polarity", x => x.Invert, (x, y) => x.Invert = y);
            mPropertyAccessors.Add((uint)OutputSynchronizationTriggerPropertyChanged.PulseWidth, "OutputSynchronizationTrigger.Duration", x => x.PulseWidth, (x, y) => x.PulseWidth = y);
            return mPropertyAccessors;
        }

        #endregion

        #region IDirtyBit Members

        /// <summary>
        /// Exposes the dirty flag so callers can clear it or force it set without calling Apply.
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
