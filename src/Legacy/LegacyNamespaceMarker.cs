namespace Keysight.ModularInstruments.Core.Legacy
{
    /// <summary>
    /// Holds no code: it only declares the namespace Keysight.ModularInstruments.Core.Legacy, which sources of
    /// this library name in using lines without taking a type from it.
    /// </summary>
    internal static class LegacyNamespaceMarker
    {
    }
}
