/*
 * Carries one log entry: a level, a message, an optional exception or tag, and a HiPerfTimer
 * timestamp taken at construction. LoggerName stays unset until internal code assigns it.
 */
using System;


namespace Keysight.ModularInstruments.Core.Utility.Log
{
    [System.Reflection.Obfuscation(Exclude = true)]   
    public class LoggingEvent
    {

        /// <summary>
        /// Chains to the two-argument constructor, which already stamps the time, then takes the
        /// timestamp again after storing the exception.
        /// </summary>
        public LoggingEvent(LogLevel level, object message, Exception e) : this(level, message)
        {
            CaughtException = e;
            Timestamp = HiPerfTimer.TimeStamp;
        }

        public LoggingEvent(LogLevel level, object message)
        {
            Level = level;
            Message = message;
            Timestamp = HiPerfTimer.TimeStamp;
        }

        /// <summary>
        /// Do not pass IInstrument to LoggingEvent (may cause large memory load)
        /// </summary>
        [Obsolete("Do not pass IInstrument to LoggingEvent (may cause large memory load)", true)]
        public LoggingEvent(LogLevel level, object message, IInstrument tag)
        {
        }

        /// <summary>
        /// Unlike the exception overload, this one fills every field itself rather than chaining.
        /// </summary>
        public LoggingEvent(LogLevel level, object message, object tag)
        {
            Level = level;
            Message = message;
            Tag = tag;
            Timestamp = HiPerfTimer.TimeStamp;
        }

        /// <summary>
        /// Default constructor
        /// </summary>
        public LoggingEvent() //Create a default event
        {
            // A default event gets no timestamp, so Timestamp stays 0 and Message is null.
            Level = LogLevel.Off;
        }

        internal string LoggerName { get; set; }

        internal LogLevel Level { get; private set; }

        internal object Message { get; private set; }

        internal object Tag { get; private set; }

        internal long Timestamp { get; private set; }

        internal Exception CaughtException { get; private set; }
    }
}
