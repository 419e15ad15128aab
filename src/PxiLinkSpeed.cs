namespace Keysight.ModularInstruments.Core
{
    /// <summary>
    /// PCIe link speed of a module.
    /// </summary>
    public enum PxiLinkSpeed
    {
        /// <summary>Not read yet.</summary>
        Unknown = 0,
        /// <summary>Gen1.</summary>
        Gen1,
        /// <summary>Gen2.</summary>
        Gen2,
        /// <summary>Gen3.</summary>
        Gen3,
        /// <summary>A speed code this library does not know.</summary>
        Unsupported
    }
}
