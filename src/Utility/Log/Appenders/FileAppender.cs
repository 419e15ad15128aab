/*
 * Writes each rendered logging event to a file through one StreamWriter that Initialize opens.
 * Initialize reads ImmediateFlush (default "true"), FileName (default "logger.log" in the personal
 * folder) and Append (default "true"), then opens the file. If opening throws, the writer stays
 * null and every later Append does nothing. Append and OnClose both lock on the stream writer, so
 * writing an event and closing the file never interleave. Dispose runs the base disposal first,
 * then closes and releases the stream.
 */
using System;
using System.Collections.Specialized;
using System.IO;
using System.Reflection;

namespace Keysight.ModularInstruments.Core.Utility.Log.Appenders
{
    [Obfuscation(Exclude = true)]
    internal class FileAppender : AbstractAppender
    {
        private StreamWriter mStreamWriter;

        internal override void Initialize(NameValueCollection properties)
        {
            base.Initialize(properties);
            var immediateFlushString = properties.Get("ImmediateFlush") ?? "true";
            // Boolean.Parse accepts only "true" or "false", ignoring case, and throws a
            // FormatException for anything else, which makes Initialize fail.
            this.ImmediateFlush = Boolean.Parse(immediateFlushString);
            // The default path is built by plain string concatenation with a backslash.
            this.FileName = properties.Get("FileName") ?? Environment.GetFolderPath(Environment.SpecialFolder.Personal) + "\\logger.log";
            var appendString = properties.Get("Append") ?? "true";
            this.AppendFile = Boolean.Parse(appendString);
            this.OpenFile();
        }

        private bool ImmediateFlush
        {
            get;
            set;
        }

        private bool AppendFile
        {
            get;
            set;
        }

        private string FileName
        {
            get;
            set;
        }

        protected override void Dispose(bool disposing)
        {
            lock (this)
            {
                base.Dispose(disposing);

                if (disposing)
                {
                    if (mStreamWriter != null)
                    {
                        // Close calls OnClose only once, because the base class records mClosed,
                        // and OnClose closes the stream; the writer is then disposed and dropped
                        // so Append stops writing.
                        this.Close();
                        mStreamWriter.Dispose();
                        mStreamWriter = null;
                    }
                }
            }
        }

        /// <summary>
        /// Closes the underlying output writer.
        /// </summary>
        protected override void OnClose()
        {
            if (mStreamWriter != null)
            {
                lock (mStreamWriter)
                {
                    mStreamWriter.Close();
                    base.OnClose();
                }
            }
        }

        private void OpenFile()
        {
            try
            {
                // AutoFlush follows ImmediateFlush, so with true every event reaches the file as
                // soon as it is written; the second argument appends to an existing file rather
                // than overwriting it.
                this.mStreamWriter = new StreamWriter(this.FileName, this.AppendFile)
                {
                    AutoFlush = this.ImmediateFlush
                };
            }
            catch(Exception)
            {
                // Any failure, such as a bad path or a locked file, is swallowed and leaves the
                // appender without output.
                this.mStreamWriter = null;
            }
        }

        public override void Append(LoggingEvent logEvent)
        {
            if (mStreamWriter != null)
            {
                lock (mStreamWriter)
                {
                    RenderLoggingEvent(mStreamWriter, logEvent);
                }
            }
        }

        /// <summary>
        /// Every property name is ignored here, so these settings can only be changed through
        /// Initialize.
        /// </summary>
        public override void SetProperty(string name, string value)
        {
        }
    }
}
