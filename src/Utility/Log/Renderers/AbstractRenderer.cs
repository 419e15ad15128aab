/*
 * Base for renderers that turn a logged value into text. Render(message) returns ToString, or an
 * empty string for null; Render(message, tag) returns "tag:message". HexDataValueString builds the
 * aligned decimal and hex columns used by the register renderers.
 */
using System.Collections.Specialized;

namespace Keysight.ModularInstruments.Core.Utility.Log.Renderers
{
    internal abstract class AbstractRenderer : IRenderer
    {
        internal const string NAME = "Name";

        internal virtual void Initialize(NameValueCollection properties)
        {
            Name = properties.Get(NAME) ?? "Unnamed Appender";
        }

        internal string Name { get; private set; }

        public virtual string Render(object message)
        {
            if (message == null) return string.Empty;
            return message.ToString();
        }

        public virtual string Render(object message, object tag)
        {
            return string.Format("{0}:{1}", tag == null ? string.Empty : tag.ToString(), message == null ? string.Empty : message.ToString());
        }

        protected internal static string HexDataValueString(object value)
        {
            if (value == null) return string.Empty;
            // A short is widened to int, so -1 shows as -1 with hex 0xFFFFFFFF. The :D on the
            // string argument has no effect because strings ignore format specifiers. For example,
            // int 255 gives 255 right-aligned in 11 characters, then " | ", then "0xFF"
            // right-aligned in 18.
            if (value is short)
            {
                int s = (short) value;
                var str = string.Format("0x{0:X}", s);
                return string.Format(" {0,11} | {1,18:D} ", s, str);
            }
            if (value is int)
            {
                int i = (int) value;
                var str = string.Format("0x{0:X}", i);
                return string.Format(" {0,11} | {1,18:D} ", i, str);
            }
            if (value is long)
            {
                long l = (long) value;
                var str = string.Format("0x{0:X}", l);
                return string.Format(" {0,11} | {1,18:D} ", l, str);
            }
            long d;
            // Any other value (for example a byte, a uint or a string of digits) is used when its
            // ToString parses as a long; otherwise that text is returned unchanged.
            if (long.TryParse(value.ToString(), out d))
            {
                var str = string.Format("0x{0:X}", d);
                return string.Format(" {0,11} | {1,18:D} ", d, str);
            }
            return value.ToString();
        }
    } 
}
