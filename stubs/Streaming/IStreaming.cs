// Stand-in for the Streaming configuration interface (outside assembly, not available here).
namespace Keysight.ModularInstruments.Streaming
{
    /// <summary>
    /// Streaming configuration of a device.
    /// </summary>
    public interface IStreaming
    {
    }
}
