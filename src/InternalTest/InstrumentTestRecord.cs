/*
 * Test records that carry the module's model, serial number, manufacturing number and slots. Each
 * constructor sets the error message template that TestRecord.Message fills with model, slots and
 * detail text.
 */
using System.Collections.Generic;

namespace Keysight.ModularInstruments.Core.InternalTest
{
    public class InstrumentTestRecord : TestRecord
    {
        private const string DEFAULT_MODULE_ERROR_MESSAGE_FORMAT = "Module {0} in slot {1}: {2}";
        private const string DEFAULT_SYSTEM_ERROR_MESSAGE_FORMAT = "System {0} in slots {1}: {2}";

        /// <summary>
        /// Wraps the single slot in a one-element array so that both module constructors share one
        /// path.
        /// </summary>
        public InstrumentTestRecord(string model, string serialNumber, string manufacturingNumber, int slot, string parameter, double measuredValue, double measuredTemperature)
            : this(model, serialNumber, manufacturingNumber, new[] { slot }, parameter, measuredValue, measuredTemperature)
        {
        }

        public InstrumentTestRecord(string model, string serialNumber, string manufacturingNumber, IEnumerable<int> slot, string parameter, double measuredValue, double measuredTemperature)
            : base(parameter, measuredValue, measuredTemperature)
        {
            Model = model;
            SerialNumber = serialNumber;
            ManufacturingNumber = manufacturingNumber;
            Slots = new Slots(slot);
            ErrorMessageFormatter = DEFAULT_MODULE_ERROR_MESSAGE_FORMAT;
        }

        /// <summary>
        /// System-level variant: it has no manufacturing number and no temperature (the base sets
        /// temperature to 0) and uses the plural template, giving for example 'System M in slots
        /// [2&amp;3]: ...'.
        /// </summary>
        public InstrumentTestRecord(string model, string serialNumber, IEnumerable<int> slots, string parameter, object measuredValue)
            : base(parameter, measuredValue)
        {
            Model = model;
            SerialNumber = serialNumber;
            Slots = new Slots(slots);
            ErrorMessageFormatter = DEFAULT_SYSTEM_ERROR_MESSAGE_FORMAT;
        }
    }
}
