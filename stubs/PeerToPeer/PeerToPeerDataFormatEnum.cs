// Stand-in for the PeerToPeer data format enumeration (outside assembly, not available here).
namespace Keysight.ModularInstruments.PeerToPeer
{
    /// <summary>
    /// Format of the data moved by a peer-to-peer transfer.
    /// </summary>
    public enum PeerToPeerDataFormatEnum
    {
        /// <summary>Raw bytes.</summary>
        FormatRaw
    }
}
