/*
 * Sends each rendered logging event to the System.Diagnostics.Trace listeners and, when
 * ImmediateFlush is true (the default), flushes Trace after every event.
 */
using System;
using System.Collections.Specialized;
using System.Diagnostics;
using System.Reflection;
using Keysight.ModularInstruments.Utility;

namespace Keysight.ModularInstruments.Core.Utility.Log.Appenders
{
    [Obfuscation(Exclude = true)]
    internal class SystemDiagnosticsAppender : AbstractAppender
    {
        internal const string IMMEDIATE_FLUSH = "ImmediateFlush";

        internal override void Initialize(NameValueCollection properties)
        {
            base.Initialize(properties);
            this.SetProperty(IMMEDIATE_FLUSH, properties.Get(IMMEDIATE_FLUSH) ?? "true");
        }

        /// <summary>
        /// When true, Append flushes System.Diagnostics.Trace after each event.
        /// </summary>
        private bool ImmediateFlush { get; set; }

        public override void Append(LoggingEvent logEvent)
        {
            // The string version of RenderLoggingEvent reuses the base class's shared string
            // writer under a lock. The layouts shown end each event with a line break, so Write is
            // used rather than WriteLine.
            Trace.Write(RenderLoggingEvent(logEvent));
            if (this.ImmediateFlush)
            {
                Trace.Flush();
            }
        }

        public override void SetProperty(string name, string value)
        {
            if (name == IMMEDIATE_FLUSH)
            {
                // Boolean.Parse throws a FormatException for any value other than true or false,
                // so a bad setting makes Initialize fail; other property names are ignored.
                this.ImmediateFlush = Boolean.Parse(value);
            }
        }

        protected override void Dispose(bool disposing)
        {
            lock (this)
            {
                base.Dispose(disposing);
            }
        }
    }
}
