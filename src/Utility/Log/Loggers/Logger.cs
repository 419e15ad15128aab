/*
 * Logger that passes every event at or above its level straight to each appender, under the shared
 * lock, after setting the event's LoggerName to this logger's name.
 */
using System.Linq;
using System.Reflection;

namespace Keysight.ModularInstruments.Core.Utility.Log.Loggers
{
    [Obfuscation(Exclude = true)]
    internal sealed class Logger : AbstractLogger
    {
        public override void LogAppend(LoggingEvent logEvent)
        {
            if (IsLoggingEnabledFor(logEvent.Level))
                lock (mLock)
                {
                    logEvent.LoggerName = this.Name;
                    foreach (var appender in mAppenders)
                        appender.Append(logEvent);
                }
        }
    } 
}
