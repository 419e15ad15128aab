namespace Keysight.ModularInstruments.Core
{
    /// <summary>
    /// Caching options for drivers that use them.
    /// </summary>
    public enum CachingLevels
    {
    }
}
