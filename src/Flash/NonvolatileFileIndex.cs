namespace Keysight.ModularInstruments.Core.Flash
{
    /// <summary>
    /// File IDs of files a board reads and writes by name in its nonvolatile file system; each
    /// has the number of the matching NonvolatileFileID.
    /// </summary>
    public enum NonvolatileFileIndex
    {
        /// <summary>
        /// The license keys.
        /// </summary>
        LicenseStore = (int)NonvolatileFileID.LicenseStore
    }
}
