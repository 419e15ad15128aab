// Stand-in for the Streaming reader interface (outside assembly, not available here).
namespace Keysight.ModularInstruments.Streaming
{
    /// <summary>
    /// A reader of streamed data.
    /// </summary>
    public interface IStreamReader
    {
    }
}
