/*
 * Formats an event as "[Level] - ", followed by the message text, and ends it with a line break.
 */
using System;
using System.IO;
using System.Reflection;
using Keysight.ModularInstruments.Utility;

namespace Keysight.ModularInstruments.Core.Utility.Log.Layouts
{
    [Obfuscation(Exclude = true)]
    public sealed class SimpleLayout : AbstractLayout
    {
        public override void Format(TextWriter writer, LoggingEvent logEvent, char specialFormating)
        {
            if (logEvent == null)
                throw new ArgumentNullException("logEvent");

            writer.Write(string.Format("[{0}] - ", Description.GetAttribute(logEvent.Level)));
            // A string message is used as a format string with Tag as its argument. Any other
            // message goes to the first registered renderer whose type the message's type can be
            // assigned to, with the tag ignored; when there is no such renderer, its ToString is
            // used.
            if (logEvent.Message is string)
            {
                writer.Write(logEvent.Message as string, logEvent.Tag);
            }
            else
            {
                IRenderer renderer;
                if (LogManager.TryFindRenderer(logEvent.Message.GetType(), out renderer))
                {
                    writer.Write(renderer.Render(logEvent.Message));
                }
                else
                {
                    writer.Write(logEvent.Message.ToString());
                }
            }
            writer.WriteLine();
        }
    } 
}
