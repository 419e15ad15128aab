namespace Keysight.ModularInstruments.Core.Status
{
    /// <summary>
    /// Further bits of the core status event register, beside CoreStatusEventBits.
    /// </summary>
    public enum CoreStatusEventEnum : long
    {
        /// <summary>
        /// The module powered down (thermal shutdown); bit 17, next to CheckErrorQueue at bit 16.
        /// </summary>
        ModulePowerDown = 0x0001L << 17
    }
}
