// Stand-in for the PeerToPeer port role enumeration (outside assembly, not available here).
namespace Keysight.ModularInstruments.PeerToPeer
{
    /// <summary>
    /// Role of a peer-to-peer port in a transfer.
    /// </summary>
    public enum PeerToPeerPortRoleEnum
    {
        /// <summary>Receives data and drives the transfer.</summary>
        DataReceiverMaster,

        /// <summary>Sends data and drives the transfer.</summary>
        DataTransmitterMaster,

        /// <summary>Sends data; the peer drives the transfer.</summary>
        DataTransmitterSlave,

        /// <summary>Receives a stream and drives the transfer.</summary>
        StreamReceiverMaster,

        /// <summary>Sends a stream and drives the transfer.</summary>
        StreamTransmitterMaster,

        /// <summary>Sends a stream; the peer drives the transfer.</summary>
        StreamTransmitterSlave
    }
}
