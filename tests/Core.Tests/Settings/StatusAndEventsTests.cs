/*
 * Tests core status events and the core wait object. Status events are bits in a register, set and
 * cleared either by bit value or by enum. The wait object's Wait returns true once it is set,
 * false on timeout, and throws when the abort handle is signalled.
 */
using System.Threading;
using Keysight.ModularInstruments.Core.Events;
using Keysight.ModularInstruments.Core.Status;
using Keysight.ModularInstruments.Core.Utility;
using Xunit;

namespace Core.Tests.Settings
{
    public class StatusAndEventsTests
    {
        [Fact]
        public void StatusBitsAreSetClearedAndReported()
        {
            var status = new CoreStatusEvents();
            status.SetStatusEvent(CoreStatusEventBits.CheckErrorQueue);
            status.SetStatusEvent(CoreStatusEventEnum.ModulePowerDown);
            Assert.True(status.GetStatusEventState(CoreStatusEventBits.CheckErrorQueue));
            Assert.True(status.GetStatusEventState(CoreStatusEventEnum.ModulePowerDown));

            // Clearing one bit leaves the other set; Reset then zeroes the whole register.
            status.ClearStatusEvent(CoreStatusEventBits.CheckErrorQueue);
            Assert.False(status.GetStatusEventState(CoreStatusEventBits.CheckErrorQueue));
            Assert.True(status.GetStatusEventState(CoreStatusEventEnum.ModulePowerDown));

            status.Reset();
            Assert.Equal(0L, status.StatusEventRegister);
        }

        [Fact]
        public void WaitObjectWaitsForSetOrTimesOutOrAborts()
        {
            var wait = new CoreWaitObject(0x4);
            // Sets the object from another thread after 50 ms, so the 5000 ms wait returns true
            // well before its timeout.
            var setter = new Thread(() => { Thread.Sleep(50); wait.Set(); });
            setter.Start();
            Assert.True(wait.Wait(5000, null));
            setter.Join();

            // Auto reset: the signal was used up by the first wait.
            Assert.False(wait.Wait(50, null));

            using (var abort = new ManualResetEvent(true))
            {
                // The abort event is already signalled, so Wait throws instead of waiting out its
                // 5000 ms.
                Assert.Throws<WaitForEventAbortException>(() => wait.Wait(5000, abort));
            }
        }
    }
}
