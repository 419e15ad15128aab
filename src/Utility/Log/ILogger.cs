using System.IO;

namespace Keysight.ModularInstruments.Core.Utility.Log
{
    /// <summary>
    /// A named logger: keeps the events at or above its level and passes them to its appenders.
    /// </summary>
    public interface ILogger
    {
        /// <summary>
        /// The threshold: events below it are dropped.
        /// </summary>
        LogLevel LoggingLevel { get; set; }

        /// <summary>
        /// The number of events the logger (or its appenders) can hold.
        /// </summary>
        int Capacity { get; set; }

        /// <summary>
        /// True when an event of the given level passes the threshold.
        /// </summary>
        bool IsLoggingEnabledFor(LogLevel level);

        /// <summary>
        /// Logs one event if its level passes.
        /// </summary>
        void LogAppend(LoggingEvent LogEvent);

        /// <summary>
        /// Adds an appender that receives this logger's events.
        /// </summary>
        void AddAppender(IAppender appender);

        /// <summary>
        /// Drops the events held.
        /// </summary>
        void Clear();

        /// <summary>
        /// Writes out the events held through the appenders.
        /// </summary>
        void Flush();

        /// <summary>
        /// Writes out the events held to the given file.
        /// </summary>
        void Flush(string fileName);

        /// <summary>
        /// Writes out the events held to the given stream.
        /// </summary>
        void Flush(Stream output);
    }
}
