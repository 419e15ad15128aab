using System;
using Keysight.ModularInstruments.Core;
using Keysight.ModularInstruments.Core.Events;
using Keysight.ModularInstruments.Core.Module;
using Keysight.ModularInstruments.Core.Register;
using Keysight.ModularInstruments.Core.Utility;

namespace SimulatedModule
{
    /// <summary>
    /// The module's events on the common event and interrupt mask registers. It adds to
    /// GenericCoreEvents the one thing that is the module's own: which event bit each event
    /// has, so GetEventMask answers for a ModuleEvent as well as for a CommonEventBF.
    /// </summary>
    public class MockModuleEvents : GenericCoreEvents
    {
        private readonly Reg32 mEventRegister;

        /// <summary>
        /// Events on the common Event register (written to clear), with the interrupt mask
        /// and its set and clear registers.
        /// </summary>
        public MockModuleEvents(CommonReg registers)
            : base(registers.GetRegCommon(eCommonReg.Event),
                   registers.GetRegCommon(eCommonReg.IntMask),
                   registers.GetRegCommon(eCommonReg.IntMaskSet),
                   registers.GetRegCommon(eCommonReg.IntMaskClr))
        {
            mEventRegister = registers.GetRegCommon(eCommonReg.Event);
        }

        /// <summary>
        /// The event bit of a module event.
        /// </summary>
        public static CommonEventBF ToBitField(ModuleEvent which)
        {
            switch (which)
            {
                case ModuleEvent.BusError:
                    return CommonEventBF.Error;
                case ModuleEvent.InternalError:
                    return CommonEventBF.SlugError;
                case ModuleEvent.WatchdogTimeout:
                    return CommonEventBF.Timer;
                case ModuleEvent.WatchdogCommand:
                    return CommonEventBF.Timer2;
                case ModuleEvent.Simulated:
                    return CommonEventBF.UserEvent;
                default:
                    throw new InvalidParameterException(string.Format("Module event {0} has no event bit.", which));
            }
        }

        /// <summary>
        /// The mask of an event bit (a CommonEventBF) or of a module event, taken from the bit
        /// field of the Event register.
        /// </summary>
        public override int GetEventMask(Enum EventId)
        {
            if (EventId is ModuleEvent)
            {
                EventId = ToBitField((ModuleEvent)EventId);
            }
            IBitField field = mEventRegister.Field((uint)Convert.ToInt32(EventId));
            return (int)(((1L << field.Size) - 1) << field.StartBit);
        }
    }
}
