/*
 * Maps each InternalModulationTypes value to the matching ModulationGenerator subclass and hands
 * every instance the same error log, so callers work only with the base type.
 */
using System;
using Keysight.ModularInstruments.Core.Utility;

namespace Keysight.ModularInstruments.Core.ModulationLib
{
    public static class ModulationFactory
    {
        public static ModulationGenerator CreateGenerator(InternalModulationTypes modType, IErrorLog errorLog)
        {
            switch (modType)
            {
                case InternalModulationTypes.AM:
                    return new AMGeneration(errorLog);

                case InternalModulationTypes.PM:
                    return new PMGenerator(errorLog);

                case InternalModulationTypes.FM:
                    return new FMGeneration(errorLog);

                case InternalModulationTypes.Pulse:
                    return new PulseModulationGeneration(errorLog);

                case InternalModulationTypes.MultiTone:
                    return new MultitoneGenerator(errorLog);

                case InternalModulationTypes.SSB:
                    return new SSBGeneration(errorLog);

                default:
                    // Six types are handled; any other value throws NotSupportedException rather
                    // than returning null.
                    throw new NotSupportedException("The modulation type is not supported.");
            }
        }
    }//class
}
