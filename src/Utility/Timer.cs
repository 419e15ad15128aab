using System;
using System.Diagnostics;
using System.Threading;

namespace Keysight.ModularInstruments.Core.Utility
{
    /// <summary>
    /// A more windows multimedia like hi-precision timer for use with my simple measurements
    /// </summary>
    public abstract class Timer
    {
        /// <summary>
        /// One millisecond in Stopwatch ticks; with a 10 MHz Stopwatch frequency this is 10000.
        /// </summary>
        private static readonly long minSleepDelta = (long)(Stopwatch.Frequency * 0.001);

        /// <summary>
        /// Precision delay routine in seconds.
        /// </summary>
        /// <param name="delaySeconds">Value in seconds to delay by.</param>
        /// <remarks>
        /// This routine spins for sharp delays plus sleeps for longer delays.
        /// </remarks>
        public static void SpinDelay(double delaySeconds)
        {
            if (delaySeconds <= 0.0) return;

            Stopwatch sw = new Stopwatch();
            sw.Start();

            long ticksToWait = (long)Math.Ceiling(Stopwatch.Frequency * delaySeconds);
            long clockTicksSpan;
            while ((clockTicksSpan = ticksToWait - sw.ElapsedTicks) > 0)
            {
                // The thread yields only while more than a millisecond remains, so the last
                // millisecond is spent spinning and the wake-up delay cannot push past the target.
                if (clockTicksSpan > minSleepDelta)
                {
                    Thread.Sleep(0);
                }
            }

            sw.Stop();
        }
    }
}
