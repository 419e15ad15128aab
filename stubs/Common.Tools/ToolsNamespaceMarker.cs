// Stand-in for the Common.Tools namespace of an outside assembly (not available here); only its name is used.
namespace Keysight.ModularInstruments.Common.Tools
{
    /// <summary>
    /// Holds no code: it only declares the namespace Keysight.ModularInstruments.Common.Tools, which sources of
    /// this library name in using lines without taking a type from it.
    /// </summary>
    internal static class ToolsNamespaceMarker
    {
    }
}
