using System;
using System.Collections.Specialized;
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
        /// Parsed from configuration but not used by Append, which writes nothing.
        /// </summary>
        private bool ImmediateFlush { get; set; }

        public override void Append(LoggingEvent logEvent)
        {
        }

        public override void SetProperty(string name, string value)
        {
            if (name == IMMEDIATE_FLUSH)
            {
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
