/*
 * Adds a trigger type and a marker value to an output synchronization trigger, and saves, checks
 * and recalls them together with the base class state. Each setter marks the inherited dirty bit
 * only on a real change. The three state methods share one accessor set built lazily on first use,
 * with this class's two properties on top and the base class's accessors in the base slot.
 */
using Keysight.ModularInstruments.Core.Settings;
using Keysight.ModularInstruments.Core.Utility;
using Keysight.ModularInstruments.Source;
using Keysight.ModularInstruments.Trigger;
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace Keysight.ModularInstruments.Core.Triggers
{
    public class SynchronizationTrigger : OutputSynchronizationTrigger, ISynchronizationTrigger
    {
        /// <summary>
        /// These values, 0x10 and 0x20, serve as the property IDs in this class's accessor set.
        /// </summary>
        [Flags]
        protected enum SynchronizationTriggerPropertyChanged : uint
        {
            TriggerType = 0x1 << 4,
            MarkerValue = 0x1 << 5,
        };

        public SynchronizationTrigger(string name, IOutputTrigger[] triggers, IErrorLog errorLog)
            : base(name, triggers, errorLog)
        {
        }


        private SynchronizationTriggerType mSyncTriggerType;

        private Marker mMarkerValue;

        public SynchronizationTriggerType Type
        {
            get { return mSyncTriggerType; }
            set
            {
                // Equal values leave the dirty bit as it was, so recalling an unchanged state
                // marks nothing dirty.
                if (mSyncTriggerType != value)
                {
                    mSyncTriggerType = value;
                    mDirtyBit.IsDirty = true;
                }
            }
        }
            
        public Marker MarkerValue
        {
            get { return mMarkerValue; }
            set
            {
                if (mMarkerValue != value)
                {
                    mMarkerValue = value;
                    mDirtyBit.IsDirty = true;
                }
            }
        }

        /// <summary>
        /// Not registered with the accessors, so it is not part of the saved, checked or recalled
        /// state.
        /// </summary>
        public string[] DestinationList { get; set; }

        InheritanceAwarePropertyAccessors<SynchronizationTrigger, OutputSynchronizationTrigger> mPropertyAccessors;

        public override void SaveState(out ISettingsMomento momento)
        {
            GetPropertyAccessors().SaveState(out momento);
        }

        public override void CheckState(ISettingsMomento referenceMomento, Context context, ICollection<COMException> errors)
        {
            GetPropertyAccessors().CheckState(referenceMomento, context, errors);
        }

        public override void RecallState(ISettingsMomento momento)
        {
            GetPropertyAccessors().RecallState(momento);
        }

        /// <summary>
        /// Built once and cached; the base accessors come from GetBasePropertyAccessors and fill
        /// the base slot of each momento.
        /// </summary>
        InheritanceAwarePropertyAccessors<SynchronizationTrigger, OutputSynchronizationTrigger> GetPropertyAccessors()
        {
            if (mPropertyAccessors != null)
                return mPropertyAccessors;

            mPropertyAccessors = new InheritanceAwarePropertyAccessors<SynchronizationTrigger, OutputSynchronizationTrigger>(
                this, "SynchronizationTrigger", GetBasePropertyAccessors()
                );

            // Both properties use Normal priority and ChangeableInScenario, so CheckState never
            // reports a change to them.
            mPropertyAccessors.Add(
                    (uint)SynchronizationTriggerPropertyChanged.MarkerValue,
                    "SynchronizationTrigger.MarkerValue",
                    x => x.MarkerValue,
                    (x, y) => x.MarkerValue = y,
                    PropertyAccessPriority.Normal,
                    PropertyAccessPermission.ChangeableInScenario
                );

            mPropertyAccessors.Add(
                    (uint)SynchronizationTriggerPropertyChanged.TriggerType,
                    "SynchronizationTrigger.TriggerType",
                    x => x.Type,
                    (x, y) => x.Type = y,
                    PropertyAccessPriority.Normal,
                    PropertyAccessPermission.ChangeableInScenario
                );

            return mPropertyAccessors;
        }
    }
}
