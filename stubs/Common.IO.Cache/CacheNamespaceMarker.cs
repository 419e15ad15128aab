// Stand-in for the Common.IO.Cache namespace of an outside assembly (not available here); only its name is used.
namespace Keysight.ModularInstruments.Common.IO.Cache
{
    /// <summary>
    /// Holds no code: it only declares the namespace Keysight.ModularInstruments.Common.IO.Cache, which sources of
    /// this library name in using lines without taking a type from it.
    /// </summary>
    internal static class CacheNamespaceMarker
    {
    }
}
