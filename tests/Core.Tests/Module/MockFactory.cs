using System.Collections.Generic;
using Keysight.ModularInstruments.Common.IO;
using Keysight.ModularInstruments.Core;
using Keysight.ModularInstruments.Core.Instrument;
using Keysight.ModularInstruments.Core.Utility;

namespace Core.Tests.Module
{
    /// <summary>
    /// A driver's factory: opens a MockModule on a simulated session and registers it until it
    /// closes.
    /// </summary>
    public class MockFactory : AbstractInstrumentFactory
    {
        public override IInstrument Create(string Resource, bool Simulated, string Options)
        {
            InitializeFactory(Options);
            var module = new MockModule(new CoreApiSession(), new MockSession(), mOptionMap);
            module.HardwareEvent += InstrumentRegistry.HardwareEventHandler;
            InstrumentRegistry.Insert(module.UniqueId, module);
            return module;
        }
    }
}
