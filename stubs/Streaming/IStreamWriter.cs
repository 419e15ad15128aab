// Stand-in for the Streaming writer interface (outside assembly, not available here).
namespace Keysight.ModularInstruments.Streaming
{
    /// <summary>
    /// A writer of streamed data.
    /// </summary>
    public interface IStreamWriter
    {
    }
}
