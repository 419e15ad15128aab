using System;
using System.Reflection;
using Keysight.ModularInstruments.Core.Module;
using Keysight.ModularInstruments.Core.Register;

namespace Keysight.ModularInstruments.Core.Events
{
    /// <summary>
    /// A generic implementation of AbstractCoreEvents that uses standardized
    /// hardware register mappings for writing events.
    /// </summary>
    [Obfuscation (Feature = "controlflow=false")]
    public class GenericCoreEvents : AbstractCoreEvents
    {
        /// <summary>
        /// Hardware event collection accessor.
        /// </summary>
        private readonly Reg32 mEvents;

        /// <summary>
        /// Hardware event collection clear accessor.
        /// </summary>
        private readonly Reg32 mEventsClear;

        /// <summary>
        /// Hardware interrupt mask accessor.
        /// </summary>
        private readonly Reg32 mInterruptMask;

        /// <summary>
        /// Hardware interrupt mask set accessor.
        /// </summary>
        private readonly Reg32 mInterruptMaskSet;

        /// <summary>
        /// Hardware interrupt mask clear accessor.
        /// </summary>
        private readonly Reg32 mInterruptMaskClear;

        /// <summary>
        /// Hardware shadow register accessor.
        /// </summary>
        private readonly IBitField mUpdateShadowRegisters;

        /// <summary>
        /// Constructor with no hardware shadow registers.
        /// </summary>
        /// <param name="events">Hardware event collection accessor.</param>
        /// <param name="interruptMask">Hardware interrupt mask accessor.</param>
        /// <param name="interruptMaskSet">Hardware interrupt mask set accessor.</param>
        /// <param name="interruptMaskClear">Hardware interrupt mask clear accessor.</param>
        public GenericCoreEvents (Reg32 events, Reg32 interruptMask,
            Reg32 interruptMaskSet, Reg32 interruptMaskClear)
            : this (events,events,interruptMask,interruptMaskSet,interruptMaskClear,null) {}

        /// <summary>
        /// Constructor with hardware shadow registers.
        /// </summary>
        /// <param name="events">Hardware event collection accessor.</param>
        /// <param name="interruptMask">Hardware interrupt mask accessor.</param>
        /// <param name="interruptMaskSet">Hardware interrupt mask set accessor.</param>
        /// <param name="interruptMaskClear">Hardware interrupt mask clear accessor.</param>
        /// <param name="updateShadowRegisters">Hardware shadow register write accessor.</param>
        public GenericCoreEvents (
            Reg32 events,
            Reg32 interruptMask,
            Reg32 interruptMaskSet,
            Reg32 interruptMaskClear,
            IBitField updateShadowRegisters)
            : this (events,events,interruptMask,interruptMaskSet,interruptMaskClear,updateShadowRegisters) {}

        /// <summary>
        /// Constructor with hardware shadow registers.
        /// </summary>
        /// <param name="events">Hardware event collection accessor.</param>
        /// <param name="eventsClear">Hardware event collection clear accessor.</param>
        /// <param name="interruptMask">Hardware interrupt mask accessor.</param>
        /// <param name="interruptMaskSet">Hardware interrupt mask set accessor.</param>
        /// <param name="interruptMaskClear">Hardware interrupt mask clear accessor.</param>
        /// <param name="updateShadowRegisters">Hardware shadow register write accessor.</param>
        public GenericCoreEvents (
            Reg32 events,
            Reg32 eventsClear,
            Reg32 interruptMask,
            Reg32 interruptMaskSet,
            Reg32 interruptMaskClear,
            IBitField updateShadowRegisters)
        {
            mEvents = events;
            mEventsClear = eventsClear;
            mInterruptMask = interruptMask;
            mInterruptMaskSet = interruptMaskSet;
            mInterruptMaskClear = interruptMaskClear;
            mUpdateShadowRegisters = updateShadowRegisters;

            // Every interrupt starts disabled, so nothing fires until a handler or signal is
            // added.
            DisableEvent (-1);
        }

        /// <summary>
        /// Enum type override.
        /// </summary>
        public override Type BitfieldType
        {
            get
            {
                if(mEvents!=null) {
                    return mEvents.BFType;
                }
                // Fallback bitfield type when no event register was supplied.
                return typeof(CommonEventBF);
            }
        }

        /// <summary>
        /// Override to enable event based on internal mechanism.
        /// </summary>
        public override void EnableEvent (int eventMask) {
            // Without a set register, the interrupt mask is changed by read-modify-write under a
            // lock on that register, so two enables cannot lose each other's bits.
            if (mInterruptMaskSet == null) {
                if (mInterruptMask != null) {
                    lock (mInterruptMask) {
                        // Bits forced off through DisableMask are filtered out, so they are never
                        // set in hardware here.
                        mInterruptMask.Write (mInterruptMask.Value | (eventMask & mEnableOverrideMask));
                    }
                }
            } else {
                // A set-register write changes only the 1 bits given, so no read or lock is
                // needed.
                mInterruptMaskSet.Write (eventMask & mEnableOverrideMask);
            }
        }

        /// <summary>
        /// Override to disable event based on internal mechanism.
        /// </summary>
        public override void DisableEvent (int eventMask) {
            // Disable is not filtered by the override mask, so any bit can always be turned off.
            if (mInterruptMaskClear == null) {
                if (mInterruptMask != null) {
                    lock (mInterruptMask) {
                        mInterruptMask.Write (mInterruptMask.Value &~eventMask);
                    }
                }
            } else {
                mInterruptMaskClear.Write (eventMask);
            }
        }

        /// <summary>
        /// Override to clear event based on internal mechanism.
        /// </summary>
        public override void ClearEvent (int eventMask) {
            if (mEventsClear != null) {
                mEventsClear.Write (eventMask);
            }
        }
     
        /// <summary>
        /// Override to read events based on internal mechanism.
        /// </summary>
        public override int Events {
            get {
                if (mEvents != null) {
                    return mEvents.Read();
                }         
                // Without an event register no event is ever reported, so every interrupt is
                // counted as spurious.
                return 0;
            }
        }

        /// <summary>
        /// Override to get event mask based on internal mechanism.
        /// </summary>
        public override int EventMask {
            get {
                if (mInterruptMask != null) {
                    return mInterruptMask.Read();
                }
                // Without a mask register every event reads as enabled, so
                // EnableEventConfiguration sees no later subscription as a first one and never
                // enables.
                return -1;
            }
        }

        /// <summary>
        /// Override to get event based on internal mechanism.
        /// </summary>
        public override int GetEventMask (Enum EventId) {
            throw new NotImplementedException ("GetEventMask");
        }

        /// <summary>
        /// Configure hardware to trigger shadow registers on next event
        /// if this functionality is present in the instrument.
        /// </summary>
        public override void PrepareRegisters()
        {
            if (mUpdateShadowRegisters!=null) {
                // Writing 1 before the event registers are read, so the shadow registers are
                // prepared first.
                mUpdateShadowRegisters.Write(1);
            }
        }
    }
}
