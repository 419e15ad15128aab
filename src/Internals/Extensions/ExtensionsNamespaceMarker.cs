namespace Keysight.ModularInstruments.Core.Internals.Extensions
{
    /// <summary>
    /// Holds no code: it only declares the namespace Keysight.ModularInstruments.Core.Internals.Extensions, which sources of
    /// this library name in using lines without taking a type from it.
    /// </summary>
    internal static class ExtensionsNamespaceMarker
    {
    }
}
