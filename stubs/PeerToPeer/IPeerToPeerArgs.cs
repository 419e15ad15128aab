// Stand-in for the PeerToPeer transfer-arguments interface (outside assembly, not available here).
namespace Keysight.ModularInstruments.PeerToPeer
{
    /// <summary>
    /// Arguments of a peer-to-peer transfer.
    /// </summary>
    public interface IPeerToPeerArgs
    {
        /// <summary>
        /// Number of bytes to transfer.
        /// </summary>
        long NumBytes { get; set; }
    }
}
