namespace Keysight.ModularInstruments.Core.Module
{
    /// <summary>
    /// Width of the word in which capture memory sizes are counted.
    /// </summary>
    public enum WordSize
    {
        /// <summary>16-bit words.</summary>
        Word16,

        /// <summary>32-bit words.</summary>
        Word32
    }
}
