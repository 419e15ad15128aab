/*
 * Keeps logging events in memory in a fixed-size ring buffer and writes them out only when
 * flushed. Initialize sets FileName, Append and Length through SetProperty; setting Length assigns
 * Capacity, which allocates the array. Once the buffer is full, Append overwrites the oldest
 * event. Flush() passes the configured FileName to Flush(string), which builds a timestamped file
 * and calls Flush(Stream). Flush(Stream) writes the events from oldest to newest, adds a "flush
 * request" trailer and then empties the buffer. All three take mLock, and the lock is re-entrant,
 * so the nested calls do not block.
 */
using System;
using System.Collections.Specialized;
using System.IO;
using System.Reflection;

namespace Keysight.ModularInstruments.Core.Utility.Log.Appenders
{
    /// <summary> 
    /// Appender that buffers events 
    /// in memory for later delivery. 
    /// </summary> 
    [Obfuscation(Exclude = true)]
    internal class MemoryAppender : AbstractAppender
    {
        private readonly object mLock = new object();

        /// <summary>
        /// Ring buffer state: mNext is the slot written next, mCount holds the number of valid
        /// entries (never more than the array length), and mLogOverFlow becomes true once an entry
        /// has been overwritten, which puts the oldest entry at mNext.
        /// </summary>
        private LoggingEvent[] mLogItems;
        private int mNext;
        private int mCount;
        private int mCapacity;
        private bool mLogOverFlow;
        internal const string FILE_NAME = "FileName";
        internal const string APPEND = "Append";
        internal const string LENGTH = "Length";

        private bool AppendFile { get;  set; }
        private string FileName { get; set; }

        internal override void Initialize(NameValueCollection properties)
        {
            base.Initialize(properties);
            // base.Initialize must run first so the Layout is set. The LENGTH call is what
            // allocates the buffer, so the ResetCache call that follows changes nothing when the
            // size already matches.
            SetProperty(FILE_NAME, properties.Get(FILE_NAME) ?? Environment.GetFolderPath(Environment.SpecialFolder.Personal) + "\\cachedlogger");
            SetProperty(APPEND, properties.Get(APPEND) ?? "false");
            SetProperty(LENGTH, properties.Get(LENGTH) ?? "100000");
            ResetCache();
        }

        private void ResetCache()
        {
            lock (mLock)
            {
                // The buffer is reallocated only when it is missing or its size differs. Setting
                // Capacity to the value it already has keeps the cached events, while Clear and
                // Flush set mLogItems to null so that a fresh, empty buffer is made.
                if (mLogItems == null || mLogItems.Length != mCapacity)
                {
                    mLogItems = new LoggingEvent[mCapacity];
                    mNext = 0;
                    mCount = 0;
                    mLogOverFlow = false;
                }
            }
        }

        public override int Capacity
        {
            get { return mCapacity; }
            set 
            { 
                mCapacity = value; 
                ResetCache(); 
            }
        }

        public override int Length
        {
            get { return mCount; }
        }

        public override void Append(LoggingEvent logEvent)
        {
            lock (mLock)
            {
                // Example with capacity 3 after four appends: the fourth event lands in slot 0,
                // mNext is 1, mCount stays at 3 and mLogOverFlow is true, so the oldest event is
                // now in slot 1.
                mLogItems[mNext] = logEvent;
                mNext++;
                mCount++;
                if (mCount > mLogItems.Length)
                {
                    mCount = mLogItems.Length;
                    mLogOverFlow = true;
                }
                if (mNext >= mLogItems.Length) mNext = 0;
            }
        }

        public override void SetProperty(string name, string value)
        {
            switch (name)
            {
                case FILE_NAME:
                    FileName = value;
                    break;
                case APPEND:
                    bool booleanValue;
                    // A value that does not parse as a boolean turns appending off instead of
                    // throwing.
                    if (Boolean.TryParse(value, out booleanValue))
                    {
                        AppendFile = booleanValue;
                    }
                    else
                    {
                        AppendFile = false;
                    }
                    break;
                case LENGTH:
                    int intValue;
                    // A value that does not parse as an int falls back to 100000. Both branches go
                    // through the Capacity setter, which reallocates the buffer and discards
                    // cached events when the size changes.
                    if (int.TryParse(value, out intValue))
                    {
                        Capacity= intValue;
                    }
                    else
                    {
                        Capacity = 100000;
                    }
                    break;
            }
        }

        public override void Clear()
        {
            // Setting the array to null makes ResetCache allocate a new one and zero the counters,
            // even when the size is unchanged.
            mLogItems = null;
            ResetCache();
        }

        public override void Flush()
        {
            this.Flush(this.FileName);
        }

        public override void Flush(string fileName)
        {
            lock (mLock)
            {
                string log;
                // A bare file name, one with no directory part, is placed in the personal folder;
                // a name that includes a directory is used as given.
                if (Path.GetFileName(fileName) == fileName)
                {
                    log = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), fileName);
                }
                else
                {
                    log = fileName;
                }

                // The "u" format contains colons and a trailing "Z". Colons are replaced with
                // underscores and the Z is dropped so the result can be part of a file name; it is
                // appended directly after the base name, with no separator, followed by ".txt".
                string nowString = DateTime.Now.ToString("u");
                nowString = nowString.Replace(':', '_');
                nowString = nowString.Replace("Z", "");
                string logtofile = log + nowString + ".txt";

                // With AppendFile false, an existing file is deleted and FileMode.Create makes a
                // new one; with true, FileMode.Append creates the file or adds to its end.
                if (File.Exists(logtofile) && !this.AppendFile ) File.Delete(logtofile);
                Stream stream = new FileStream(logtofile, this.AppendFile ? FileMode.Append : FileMode.Create);
                try
                {
                    Flush(stream);
                }
                finally
                {
                    stream.Close();
                }
            }
        }

        public override void Flush(Stream output)
        {
            lock (mLock)
            {
                try
                {
                    StreamWriter writer = new StreamWriter(output);
                    // Reading starts at the oldest entry: mNext once the buffer has wrapped,
                    // otherwise slot 0.
                    int index = mLogOverFlow ? mNext : 0;

                    for (int i = 0; i < mCount; ++i)
                    {
                        // A failing render writes one error line, giving the item's position and
                        // message, instead of ending the whole flush. If the message's own
                        // ToString throws, "null" is written in its place.
                        try
                        {
                            RenderLoggingEvent(writer, mLogItems[index]);
                        }
                        catch (Exception e)
                        {
                            string message;
                            try
                            {
                                message = mLogItems[index].Message.ToString();
                            }
                            catch
                            {
                                message = "null";
                            }
                            writer.WriteLine("Error formatting log item #{0} ('{1}'): {2}", i, message, e.Message);
                        }
                        index++;
                        if (index == mLogItems.Length) index = 0;
                    }

                    try
                    {
                        // A trailer line with the current time and the executing assembly's
                        // version closes each flush. It goes through the layout, and a plain
                        // WriteLine is used if the layout throws.
                        RenderLoggingEvent(writer, new LoggingEvent(LogLevel.Info, string.Format("{0} - flush request - {1}", DateTime.Now, Assembly.GetExecutingAssembly().GetName().Version)));
                    }
                    catch
                    {
                        writer.WriteLine("{0} - flush request - {1}", DateTime.Now, Assembly.GetExecutingAssembly().GetName().Version);
                    }

                    writer.Flush();
                }
                finally
                {
                    // Runs even when writing fails: the output stream is flushed but not closed
                    // here (Flush(string) closes its own FileStream), and the buffer is always
                    // emptied.
                    output.Flush();
                    mLogItems = null;
                    ResetCache();
                }
            }
        }
    } 
}
