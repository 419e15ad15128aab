namespace Keysight.ModularInstruments.Core.Instruments
{
    /// <summary>
    /// Holds no code: it only declares the namespace Keysight.ModularInstruments.Core.Instruments, which sources of
    /// this library name in using lines without taking a type from it.
    /// </summary>
    internal static class InstrumentsNamespaceMarker
    {
    }
}
