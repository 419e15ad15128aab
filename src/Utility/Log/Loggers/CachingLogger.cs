/*
 * Logger that keeps accepted events in its own ring buffer while caching is enabled and hands them
 * to its appenders only when Flush is called. If any appender reports EnableCaching false, events
 * go straight to the appenders instead. Each Flush replays the buffer from oldest to newest,
 * resets it to the same size and then flushes the appenders. Capacity and Length describe this
 * buffer rather than the appenders.
 */
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Reflection;

namespace Keysight.ModularInstruments.Core.Utility.Log.Loggers
{
    [Obfuscation(Exclude = true)]
    internal class CachingLogger : AbstractLogger
    {
        /// <summary>
        /// Starts true and is only ever combined with AND, so once any appender has turned it off
        /// it stays off, even after that appender is removed.
        /// </summary>
        private bool mEnableCaching = true;
        internal const string LENGTH = "Length";

        private LoggingEvent[] mLogItems;
        private int mNext;
        private int mCount;
        private bool mLogOverFlow;

        internal override void Initialize(NameValueCollection properties)
        {
            base.Initialize(properties);
            int length;
            // A missing or unparsable Length gives a buffer of 100000 events.
            if (!int.TryParse(properties.Get(LENGTH) ?? "100000", out length)) length = 100000;
            ResetCache(length);
        }

        public override void LogAppend(LoggingEvent logEvent)
        {
            if (IsLoggingEnabledFor(logEvent.Level))
                lock (mLock)
                {
                    if (mEnableCaching)
                    {
                        // The same ring scheme as MemoryAppender. With length 2, a third event
                        // overwrites slot 0, mCount stays at 2 and the oldest event is in slot
                        // mNext, which is 1.
                        mLogItems[mNext++] = logEvent;
                        mCount++;
                        if (mCount > mLogItems.Length)
                        {
                            mCount = mLogItems.Length;
                            mLogOverFlow = true;
                        }
                        if (mNext >= mLogItems.Length) mNext = 0;
                    }
                    else
                    {
                        // Events sent on directly get the logger's name here; cached events get it
                        // when they are replayed in WriteToAppender.
                        logEvent.LoggerName = this.Name;
                        foreach (var appender in mAppenders)
                            appender.Append(logEvent);
                    }
                }
        }

        public override void AddAppender(IAppender appender)
        {
            lock (mLock)
            {
                base.AddAppender(appender);
                foreach (var app in mAppenders)
                    mEnableCaching &= app.EnableCaching;
            }
        }

        public override void RemoveAppender(IAppender appender)
        {
            lock (mLock)
            {
                base.RemoveAppender(appender);
                foreach (var app in mAppenders)
                    mEnableCaching &= app.EnableCaching;
            }
        }

        private void WriteToAppender()
        {
            // Replay starts at the oldest entry, which is mNext after a wrap and 0 otherwise.
            // Every appender receives the events in order.
            int index = mLogOverFlow ? mNext : 0;
            for (int i = 0; i < mCount; i++)
            {
                mLogItems[index].LoggerName = this.Name;
                foreach (var appender in mAppenders)
                    appender.Append(mLogItems[index]);
                index++;
                if (index == mLogItems.Length) index = 0;
            }
        }

        public override void Clear()
        {
            lock (mLock)
            {
                base.Clear();
                // The Capacity getter reads the current array length, so the cache is emptied but
                // keeps its size.
                this.ResetCache(this.Capacity);
            }
        }

        public override void Flush()
        {
            lock (mLock)
            {
                // Replaying comes before base.Flush so that the cached events reach the appenders
                // before they write out or discard their own buffers.
                this.WriteToAppender();
                this.ResetCache(mLogItems.Length);
                base.Flush();
            }
        }

        public override void Flush(string fileName)
        {
            lock (mLock)
            {
                this.WriteToAppender();
                this.ResetCache(mLogItems.Length); 
                base.Flush(fileName);
            }
        }

        public override void Flush(Stream output)
        {
            lock (mLock)
            {
                this.WriteToAppender();
                this.ResetCache(mLogItems.Length); 
                base.Flush(output);
            }
        }

        private void ResetCache(int length)
        {
            lock (mLock)
            {
                mLogItems = new LoggingEvent[length];
                mNext = 0;
                mCount = 0;
                mLogOverFlow = false;
            }
        }

        public override int Capacity
        {
            get { return mLogItems.Length; }
            // Setting a capacity always allocates a new buffer, which throws away cached events
            // even when the size does not change.
            set { ResetCache(value); }
        }

        public override int Length
        {
            get { return mCount; }
        }

    } 
}
