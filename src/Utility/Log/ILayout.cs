using System.IO;

namespace Keysight.ModularInstruments.Core.Utility.Log
{
    /// <summary>
    /// Turns a logging event into text.
    /// </summary>
    public interface ILayout
    {
        /// <summary>
        /// Writes the event to writer; specialFormating is the appender's separator character.
        /// </summary>
        void Format(TextWriter writer, LoggingEvent logEvent, char specialFormating);
    }
}
