/*
 * Shows a buffer transfer: the value as a byte count plus its hex, the buffer's offset with at
 * least four hex digits, and its name. The address-space name is added in parentheses unless the
 * space is BAR0; a buffer with no driver counts as BAR0.
 */
using System.Reflection;
using Keysight.ModularInstruments.Common.IO;

namespace Keysight.ModularInstruments.Core.Utility.Log.Renderers
{
    [Obfuscation(Exclude = true)]
    internal class BufferRenderer : AbstractRenderer
    {
        public override string Render(object value, object tag)
        {
            var buf32 = tag as Core.Register.Buffer32;
            if (buf32 == null) return base.Render(value);
            AddressSpace space = buf32.Driver == null ? AddressSpace.Bar0 : buf32.Driver.AddressSpace;
            if (space == AddressSpace.Bar0)
                return string.Format("{0} 0x{1:X4} {2}", ByteLengthString(value),  buf32.Offset, buf32.Name);
            return string.Format("{0} 0x{1:X4} {2} ({3})", ByteLengthString(value), buf32.Offset, buf32.Name, RegRenderer.GetName(space));
        }

        /// <summary>
        /// For example, 4096 becomes "Bytes:" followed by 4096 right-aligned in 5 characters, then
        /// " | " and "0x1000" right-aligned in 18.
        /// </summary>
        private static string ByteLengthString(object value)
        {
            if (value == null) return string.Empty;
            long d;
            if (long.TryParse(value.ToString(), out d))
            {
                var str = string.Format("0x{0:X}", d);
                return string.Format(" Bytes:{0,5} | {1,18} ", d, str);
            }
            return value.ToString();
        }
    } 
}
