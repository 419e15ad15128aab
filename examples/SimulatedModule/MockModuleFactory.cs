using System;
using System.Collections.Generic;
using Keysight.ModularInstruments.Common.IO;
using Keysight.ModularInstruments.Core;
using Keysight.ModularInstruments.Core.Instrument;
using Keysight.ModularInstruments.Core.Utility;

namespace SimulatedModule
{
    /// <summary>
    /// The driver's factory: parses the options, finds the chassis backplanes, opens a session
    /// to the resource and the module on it, and registers the module until it closes.
    /// </summary>
    public class MockModuleFactory : AbstractInstrumentFactory
    {
        /// <summary>
        /// One API session for every module this factory creates, so each gets its own instance
        /// id and UniqueId.
        /// </summary>
        private readonly IApiSession mApiSession = new CoreApiSession();

        /// <summary>
        /// Opens the M0001A at a resource. Simulated, the session is a MockSession on the
        /// simulated chassis; otherwise a VISA session in a chassis whose backplane was found.
        /// </summary>
        public override IInstrument Create(string Resource, bool Simulated, string Options)
        {
            InitializeFactory(Options);
            try
            {
                Dictionary<int, IBackplane> backplanes = CreateChassisBackplanes(Simulated);
                if (backplanes.Count == 0)
                {
                    throw new HardwareInitializationException(string.Format("No PXI chassis backplane found for {0}; without VISA only the simulated module can be opened.", Resource));
                }

                ISession session = Simulated ? new MockSession() : CreateVisaSession();
                session.Open(Resource, (int)GetNumericOption("Timeout", DEFAULT_TIMEOUT_MS), false, false);

                MockModule module = new MockModule(mApiSession, session, mOptionMap);
                module.Backplane = FindBackplane(backplanes, session);
                module.HardwareEvent += InstrumentRegistry.HardwareEventHandler;
                InstrumentRegistry.Insert(module.UniqueId, module);
                return module;
            }
            catch (Exception ex)
            {
                throw ProcessCreateException(ex);
            }
        }
    }
}
