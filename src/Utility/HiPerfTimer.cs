using System;
using System.Diagnostics;

namespace Keysight.ModularInstruments.Core.Utility
{
    /// <summary>
    /// High resolution timing on the Stopwatch counter: raw time stamps, elapsed times in seconds or
    /// milliseconds, a per-thread mark, and a busy wait for delays too short to sleep.
    /// </summary>
    public static class HiPerfTimer
    {
        /// <summary>
        /// The time of the last MarkTime on this thread, in counter ticks.
        /// </summary>
        [ThreadStatic]
        private static long mMark;

        /// <summary>
        /// The counter now, in ticks of Stopwatch.Frequency per second.
        /// </summary>
        public static long TimeStamp
        {
            get { return Stopwatch.GetTimestamp(); }
        }

        /// <summary>
        /// Seconds from time stamp t0 to time stamp t1.
        /// </summary>
        public static double ElapsedTime(long t0, long t1)
        {
            return (double)(t1 - t0) / Stopwatch.Frequency;
        }

        /// <summary>
        /// Milliseconds from time stamp t0 to time stamp t1.
        /// </summary>
        public static double ElapsedTime_mS(long t0, long t1)
        {
            return ElapsedTime(t0, t1) * 1000.0;
        }

        /// <summary>
        /// Remembers the current time for ElapsedTime() on the calling thread.
        /// </summary>
        public static void MarkTime()
        {
            mMark = Stopwatch.GetTimestamp();
        }

        /// <summary>
        /// Seconds since the last MarkTime on the calling thread.
        /// </summary>
        public static double ElapsedTime()
        {
            return ElapsedTime(mMark, Stopwatch.GetTimestamp());
        }

        /// <summary>
        /// Spins for the given number of seconds without giving up the processor.
        /// </summary>
        public static void BusyWait(double seconds)
        {
            long start = Stopwatch.GetTimestamp();
            while (ElapsedTime(start, Stopwatch.GetTimestamp()) < seconds)
            {
            }
        }
    }
}
