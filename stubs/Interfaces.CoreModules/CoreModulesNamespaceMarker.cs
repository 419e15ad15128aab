// Stand-in for the Interfaces.CoreModules namespace of an outside assembly (not available here); only its name is used.
namespace Keysight.ModularInstruments.Interfaces.CoreModules
{
    /// <summary>
    /// Holds no code: it only declares the namespace Keysight.ModularInstruments.Interfaces.CoreModules, which sources of
    /// this library name in using lines without taking a type from it.
    /// </summary>
    internal static class CoreModulesNamespaceMarker
    {
    }
}
