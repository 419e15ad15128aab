/*
 * Shows a bit-field value as decimal and hex columns followed by the bit field's name, taken from
 * the tag; any other tag falls back to the plain value text.
 */
using System.Reflection;

namespace Keysight.ModularInstruments.Core.Utility.Log.Renderers
{
    [Obfuscation(Exclude = true)]
    internal class BfRenderer : AbstractRenderer
    {
        public override string Render(object value, object tag)
        {
            var bitField = tag as Core.Register.IBitField;
            if (bitField == null) return base.Render(value);
            return string.Format("{0}        {1}", HexDataValueString(value), bitField.Name);
        }
    } 
}
