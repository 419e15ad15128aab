// Stand-in for the PeerToPeer port interface (outside assembly, not available here).
namespace Keysight.ModularInstruments.PeerToPeer
{
    /// <summary>
    /// A peer-to-peer port of a device.
    /// </summary>
    public interface IPeerToPeerPort
    {
    }
}
