/*
 * Base for loggers that filter events by level and pass them to a list of appenders. Initialize
 * reads Name (required), Level and a comma-separated list of Appender names, and resolves each
 * name through LogManager, so those appenders must already be registered. Clear, Flush and Close
 * are each passed on to every appender while holding mLock. Capacity and Length combine the values
 * of all the appenders.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using Keysight.ModularInstruments.Utility;

namespace Keysight.ModularInstruments.Core.Utility.Log.Loggers
{
    internal abstract class AbstractLogger : ILogger
    {
        protected readonly object mLock = new object();
        protected readonly IList<IAppender> mAppenders = new List<IAppender>();

        public string Name { get; private set; }
        public LogLevel LoggingLevel { get; set; }

        public virtual int Capacity
        {
            get
            {
                // Reports the smallest appender capacity, or int.MaxValue when there are no
                // appenders. AbstractAppender reports int.MaxValue by default, so only buffering
                // appenders lower it: a MemoryAppender of 100000 next to a FileAppender gives
                // 100000.
                int capacity = int.MaxValue;
                foreach (var appender in mAppenders)
                    capacity = Math.Min(appender.Capacity, capacity);
                return capacity;
            }
            set
            {
                // The same value is pushed to every appender; the base appender's setter ignores
                // it.
                foreach (var appender in mAppenders)
                    appender.Capacity = value;
            }
        }

        public virtual int Length
        {
            get
            {
                int length = int.MaxValue;
                foreach (var appender in mAppenders)
                    length = Math.Min(appender.Length, length);
                return length;
            }
        }

        public abstract void LogAppend(LoggingEvent LogEvent);

        public virtual void AddAppender(IAppender appender)
        {
            lock (mLock)
            {
                mAppenders.Add(appender);
            }
        }

        public virtual void RemoveAppender(IAppender appender)
        {
            lock (mLock)
            {
                mAppenders.Remove(appender);
            }
        }

        public virtual bool IsLoggingEnabledFor(LogLevel level)
        {
            // An event passes when its level compares greater than or equal to LoggingLevel, so
            // the outcome depends on the numeric order of the LogLevel values.
            return level >= this.LoggingLevel;
        }

        public virtual void Clear()
        {
            lock (mLock)
            {
                foreach (var appender in mAppenders)
                    appender.Clear();
            }
        }

        public virtual void Flush()
        {
            lock (mLock)
            {
                foreach (var appender in mAppenders)
                    appender.Flush();
            }
        }

        public virtual void Flush(string fileName)
        {
            lock (mLock)
            {
                foreach (var appender in mAppenders)
                    appender.Flush(fileName);
            }
        }

        public virtual void Flush(System.IO.Stream output)
        {
            lock (mLock)
            {
                foreach (var appender in mAppenders)
                    appender.Flush(output);
            }
        }

        public void Close()
        {
            lock (mLock)
            {
                foreach (var appender in mAppenders)
                    appender.Close();
            }
        }

        internal virtual void Initialize(NameValueCollection properties)
        {
            Name = properties.Get("Name");
            if (String.IsNullOrEmpty(Name)) throw new System.ApplicationException("The Logger definition needs a 'Name' property set.");
            // Level must exactly match one of these names, including case; a missing or unknown
            // value leaves the logger at Off.
            IList<string> loggingLevels = new List<string>(new[] { "Off", "Fatal", "Severe", "Error", "Warning", "Info", "Debug", "Fine", "Finest", "All" });
            string myLevel = properties.Get("Level");
            LogLevel level = LogLevel.Off;
            if (!String.IsNullOrEmpty(myLevel) && loggingLevels.Contains(myLevel))
            {
                level = (LogLevel)Description.FindByDescription(myLevel, typeof(LogLevel));
            }
            LoggingLevel = level;

            string appenderCSV = properties.Get("Appender");
            if (String.IsNullOrEmpty(appenderCSV)) throw new System.ApplicationException("The Logger definition needs an 'Appender' property set.");
            // The names are split on commas without trimming, so "A, B" looks for " B". Names that
            // are not found are skipped, but at least one must resolve, and a name listed twice
            // adds the same appender twice.
            string[] appenders = appenderCSV.Split(',');
            bool foundAtLeastOneAppender = false;
            foreach (string s in appenders)
            {
                IAppender appender;
                if (LogManager.TryFindAppender(s, out appender))
                {
                    foundAtLeastOneAppender = true;
                    this.AddAppender(appender);
                }
            }
            if (!foundAtLeastOneAppender) throw new System.ApplicationException("The Logger definition found no valid Appenders in " + appenderCSV);
        }

    } 
}
