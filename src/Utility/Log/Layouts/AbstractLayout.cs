/*
 * Base for layouts that write a logging event to a TextWriter. The only setting read from the
 * properties is Name, which defaults to "Unnamed Appender" when it is absent.
 */
using System.Collections.Specialized;
using System.IO;
using Keysight.ModularInstruments.Utility;

namespace Keysight.ModularInstruments.Core.Utility.Log.Layouts
{
    public abstract class AbstractLayout : ILayout
    {
        public string Name { get; set; }

        public abstract void Format(TextWriter writer, LoggingEvent logEvent, char specialFormating);

        internal virtual void Initialize(NameValueCollection properties)
        {
            this.Name = properties.Get("Name") ?? "Unnamed Appender";
        }
    } 
}
