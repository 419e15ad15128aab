using System.IO;

namespace Keysight.ModularInstruments.Core.Utility.Log
{
    /// <summary>
    /// A destination for logging events (memory ring, file, UDP, ...). Loggers hand it the events that
    /// pass their level; the appender renders them through its layout.
    /// </summary>
    public interface IAppender
    {
        /// <summary>
        /// Takes one event.
        /// </summary>
        void Append(LoggingEvent loggingEvent);

        /// <summary>
        /// The number of events the appender can hold.
        /// </summary>
        int Capacity { get; set; }

        /// <summary>
        /// The number of events the appender holds now.
        /// </summary>
        int Length { get; }

        /// <summary>
        /// True when a caching logger may keep events and pass them on only at flush time.
        /// </summary>
        bool EnableCaching { get; }

        /// <summary>
        /// Drops the events held.
        /// </summary>
        void Clear();

        /// <summary>
        /// Closes the appender's output.
        /// </summary>
        void Close();

        /// <summary>
        /// Writes out the events held to the appender's own destination.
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
