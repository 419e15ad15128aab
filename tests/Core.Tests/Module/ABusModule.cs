/*
 * A simulated mock module that lets a test plug in its own analog bus access object, which is
 * stored in the inherited ABus member.
 */
using System.Collections.Generic;
using Keysight.ModularInstruments.Common.IO;
using Keysight.ModularInstruments.Core.ABus;
using Keysight.ModularInstruments.Core.Utility;
using SimulatedModule;

namespace Core.Tests.Module
{
    /// <summary>
    /// The example's module with a caller's analog bus attached.
    /// </summary>
    public class ABusModule : MockModule
    {
        public ABusModule(IApiSession apiSession, ISession session, Dictionary<string, string> options)
            : base(apiSession, session, options)
        {
        }

        /// <summary>
        /// Any earlier bus object is replaced.
        /// </summary>
        public void AttachABus(IABusAccess abus) { ABus = abus; }
    }
}
