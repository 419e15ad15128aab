using Keysight.ModularInstruments.Utility;

namespace Keysight.ModularInstruments.Core.Status
{
    /// <summary>
    /// Enum containing bits of the core status event.
    /// </summary>
    public enum CoreStatusEventBits : long
    {
        [DescriptionAttribute( "All Bits" )]
        All                                         = -1L,
        /// <summary>
        /// 0x0001 &lt;&lt; 16 is 0x10000, bit 16 (65536); All is -1, with every bit set.
        /// </summary>
        [DescriptionAttribute( "Check Error Queue" )]
        CheckErrorQueue                             = 0x0001 << 16
    };
}
