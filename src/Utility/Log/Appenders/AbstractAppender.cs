using System;
using System.Collections.Specialized;
using System.Globalization;
using System.IO;

namespace Keysight.ModularInstruments.Core.Utility.Log.Appenders
{
    /// <summary>
    /// Base for appenders. It handles close-once behaviour, Layout lookup during Initialize, and a
    /// reusable string buffer for rendering.
    /// </summary>
    internal abstract class AbstractAppender : IAppender, IDisposable
    {
        private bool mClosed;
        private bool mDisposed;
        private ResettableStringWriter mWriter;
        /// <summary>
        /// After each render, a buffer that grew past 1 KB is shrunk back to 256 characters, so one
        /// large event does not keep a large buffer alive.
        /// </summary>
        private const int BUFFER_MAX_CAPACITY= 1024;        // 1KB Buffer
        private const int INTITIAL_BUFFER_SIZE = 256;       // 256B Initial Size - will auto extend

        public abstract void Append(LoggingEvent logEvent);
        public abstract void SetProperty(string name, string value);

        internal ILayout Layout { get; private set; }

        public virtual bool EnableCaching { get { return true; } }
        public virtual char SpecialFormating { get { return ' '; } }

        public string Name { get; set; }

        /// <summary>
        /// OnClose runs at most once. Later calls only mark the appender as closed again.
        /// </summary>
        public void Close()
        {
            lock (this)
            {
                // do the appender specific closing operations
                if (!mClosed)
                {
                    OnClose();
                }

                mClosed = true;
            }
        }

        /// <summary>
        /// The defaults report unlimited capacity and length and ignore capacity changes. Buffering
        /// appenders override these.
        /// </summary>
        public virtual int Capacity
        {
            get { return Int32.MaxValue; }
            set { }
        }

        public virtual int Length
        {
            get { return Int32.MaxValue; }
        }

        protected virtual void OnClose()
        {
            // Do nothing
        }

        public virtual void Clear()
        {
            // Do nothing
        }

        public virtual void Flush()
        {
            // Do nothing
        }

        public virtual void Flush(string fileName)
        {
            // Do nothing
        }

        public virtual void Flush(Stream output)
        {
            // Do nothing
        }

        /// <summary>
        /// Layout must already be registered in LogManager when this runs, or it throws.
        /// </summary>
        internal virtual void Initialize(NameValueCollection properties)
        {
            Name = properties.Get("Name") ?? "Unnamed Appender";

            string layoutName = properties.Get("Layout");
            if(String.IsNullOrEmpty(layoutName))
            {
                throw new System.ApplicationException(string.Format("The Appender {0} has no Layout name reference in the properties", Name));
            }
            ILayout newLayout;
            if (LogManager.TryFindLayout(layoutName, out newLayout))
            {
                Layout = newLayout;
            }
            else
            {
                throw new System.ApplicationException(string.Format("The Appender {0} references a Layout {1} that doesn't exist in the LogManager", Name, layoutName));
            }
        }

        /// <summary>
        /// Renders the logging event and returns the resulting string.
        /// </summary>
        /// <param name="logEvent"><see cref="LoggingEvent"/> to render.</param>
        /// <returns>Logging event message rendered as a string.</returns>
        protected string RenderLoggingEvent(LoggingEvent logEvent)
        {
            // The writer is created lazily outside any lock, so the first calls from two threads
            // can each create one.
            if (mWriter == null)
            {
                mWriter = new ResettableStringWriter(CultureInfo.InvariantCulture);
            }

            lock (mWriter)
            {
                mWriter.Reset(BUFFER_MAX_CAPACITY, INTITIAL_BUFFER_SIZE);
                RenderLoggingEvent(mWriter, logEvent);
                return mWriter.ToString();
            } 
        }

        /// <summary>
        /// Renders the logging event into a TextWriter using the appender's Layout.
        /// </summary>
        /// <param name="writer"><see cref="System.IO.TextWriter"/> writer to render to.</param>
        /// <param name="logEvent"><see cref="LoggingEvent"/> to render.</param>
        protected void RenderLoggingEvent(TextWriter writer, LoggingEvent logEvent)
        {
            if(this.Layout == null)
            {
                throw new InvalidOperationException(string.Format("The Appender {0} does not have a Layout", Name));
            }
            // The layout receives this appender's separator, which is a space by default.
            this.Layout.Format(writer, logEvent, this.SpecialFormating);
        }

        #region Implementation of IDisposable

        /// <summary>
        /// <see cref="System.IDisposable"/>
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Besides the normal <see cref="System.IDisposable"/> interface implementation.  This should 
        /// also handle cleanup in the case of Finalization.
        /// </summary>
        /// <param name="disposing">false when finalization occurs</param>
        /// <remarks>Note that classes that extend <see cref="AbstractAppender"/> are required to 
        /// call this method.
        /// </remarks> 
        protected virtual void Dispose(bool disposing)
        {
            if (!mDisposed)
            {
                lock (this)
                {
                    if (disposing)
                    {
                        if (mWriter != null)
                        {
                            mWriter.Dispose();
                            mWriter = null;
                        }
                    }

                    mDisposed = true;
                }
            }
        }

        #endregion Implementation of IDisposable
    }

    internal sealed class ResettableStringWriter : StringWriter
    {
        public ResettableStringWriter(IFormatProvider formatProvider) : base(formatProvider) { }

        /// <summary>
        /// Clears the text, and reduces the capacity to defaultSize only when it grew beyond
        /// maxCapacity.
        /// </summary>
        public void Reset(int maxCapacity, int defaultSize)
        {
            var sb = GetStringBuilder();
            sb.Length = 0;
            if (sb.Capacity > maxCapacity)
            {
                sb.Capacity = defaultSize;
            }
        }
    }
}
