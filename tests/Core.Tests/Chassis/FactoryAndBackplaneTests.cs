/*
 * Tests that the factory base turns its option string into the root logger's level and into the
 * write delay of both register drivers, and that simulated backplane creation gives one mock
 * backplane, for chassis 1, whose trigger reservations reach its session. The nested Factory makes
 * the protected InitializeFactory and CreateChassisBackplanes callable from the tests. The logger
 * level and the write delays are static, process-wide state, so each test puts them back in a
 * finally block before other tests can see them.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Keysight.ModularInstruments.Common.IO;
using Keysight.ModularInstruments.Core;
using Keysight.ModularInstruments.Core.Chassis;
using Keysight.ModularInstruments.Core.Instrument;
using Keysight.ModularInstruments.Core.Module;
using Keysight.ModularInstruments.Core.Utility.Log;
using Xunit;

namespace Core.Tests.Chassis
{
    public class FactoryAndBackplaneTests
    {
        /// <summary>The driver's factory: only Create is the caller's part.</summary>
        private class Factory : AbstractInstrumentFactory
        {
            public override IInstrument Create(string Resource, bool Simulated, string Options)
            {
                throw new NotSupportedException();
            }

            /// <summary>
            /// Runs the protected option parsing and reports the level it left on the factory's
            /// logger, so a test can check the level the options chose.
            /// </summary>
            public LogLevel Initialize(string options)
            {
                InitializeFactory(options);
                return mLogger.LoggingLevel;
            }

            public Dictionary<int, IBackplane> Backplanes(bool simulated)
            {
                return CreateChassisBackplanes(simulated);
            }
        }

        [Fact]
        public void FactoryOptionsAndSimulatedBackplane()
        {
            var factory = new Factory();
            LogLevel before = LogManager.RootLogger.LoggingLevel;
            try
            {
                // The option string has spaces around commas and equal signs and a lowercase level
                // name, so the expected Debug result shows that parsing tolerates both.
                Assert.Equal(LogLevel.Debug, factory.Initialize("Timeout=5000 ,LogLevel = debug, WriteDelay = 2e-6"));
                Assert.Equal(2e-6, PCIeRegDriver.WriteDelay);
                Assert.Equal(2e-6, MemoryMapRegDriver.WriteDelay);
            }
            finally
            {
                // Both drivers keep the delay in a static, so it is reset to 0 here or every later
                // register write in the process would be delayed.
                PCIeRegDriver.WriteDelay = 0;
                MemoryMapRegDriver.WriteDelay = 0;
                LogManager.RootLogger.LoggingLevel = before;
            }

            Dictionary<int, IBackplane> backplanes = factory.Backplanes(true);
            // Exactly one entry, keyed 1, is expected from the simulated backplanes, and it must
            // be a MockBackplane.
            var backplane = Assert.IsType<MockBackplane>(Assert.Single(backplanes, b => b.Key == 1).Value);
            Assert.Equal(1, backplane.Chassis);

            short failureIndex;
            backplane.PxiReserveTriggers(1, new short[] { 0 }, new short[] { 5 }, out failureIndex);
            // A failure index of -1 is read here as no failed reservation.
            Assert.Equal(-1, failureIndex);
            // The backplane does not expose its session, so the private mSession field is read by
            // reflection to see what the reservation passed through.
            var session = (MockSession)typeof(MockBackplane).GetField("mSession", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(backplane);
            Assert.Equal(new[] { ((short)0, (short)5) }, session.ReservedTriggers);
        }

        /// <summary>
        /// History=true alone gives Fine, LogEnabled=false gives Off, an explicit LogLevel wins
        /// over History, and an unknown level name such as "loud" falls back to Info.
        /// </summary>
        [Theory]
        [InlineData("History = true", LogLevel.Fine)]
        [InlineData("LogEnabled = false", LogLevel.Off)]
        [InlineData("History = true, LogLevel = Warning", LogLevel.Warning)]
        [InlineData("LogLevel = loud", LogLevel.Info)]
        public void LogOptionsPickTheLevel(string options, LogLevel expected)
        {
            LogLevel before = LogManager.RootLogger.LoggingLevel;
            try
            {
                Assert.Equal(expected, new Factory().Initialize(options));
            }
            finally
            {
                LogManager.RootLogger.LoggingLevel = before;
            }
        }
    }
}
