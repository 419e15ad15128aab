/*
 * Shows a register access as the value's decimal and hex columns, the register offset with at
 * least four hex digits, and the register name. Any address space other than BAR0 is named in
 * parentheses; a register with no driver counts as BAR0.
 */
using System.Reflection;
using Keysight.ModularInstruments.Common.IO;

namespace Keysight.ModularInstruments.Core.Utility.Log.Renderers
{
    [Obfuscation(Exclude = true)]
    internal class RegRenderer : AbstractRenderer
    {
        private static readonly string[] mBarNames = new[] {"BAR0", "BAR1", "BAR2", "BAR3", "BAR4", "BAR5"};

        public override string Render(object value, object tag)
        {
            var register = tag as Core.Register.IRegister;
            if (register == null) return base.Render(value);
            AddressSpace space = register.Driver == null ? AddressSpace.Bar0 : register.Driver.AddressSpace;
            if(space == AddressSpace.Bar0)
                return string.Format("{0} 0x{1:X4} {2}", HexDataValueString(value), register.Offset, register.Name);
            return string.Format("{0} 0x{1:X4} {2} ({3})", HexDataValueString(value), register.Offset, register.Name, GetName(space));
        }

        internal static string GetName(AddressSpace bar)
        {
            // Indexing by bar - Bar0 assumes Bar0 through Bar5 are consecutive enum values, so
            // Bar0 + 2 maps to "BAR2". Any other space falls back to its enum name.
            if (AddressSpace.Bar0 <= bar && bar <= AddressSpace.Bar5) return mBarNames[bar - AddressSpace.Bar0];
            return bar.ToString();
        }

    } 
}
