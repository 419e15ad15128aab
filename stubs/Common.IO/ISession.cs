// Stand-in for the Common.IO VISA session interface (outside assembly, not available here).
using System;
using Keysight.ModularInstruments.Common.IO.AgVisa32;

namespace Keysight.ModularInstruments.Common.IO
{
    /// <summary>
    /// An I/O session to one PXI resource: register and memory access per address space,
    /// session attributes, locking, events, trigger routing and peer-to-peer transfers.
    /// Address spaces are passed as the short value of <see cref="AddressSpace"/>.
    /// </summary>
    public interface ISession : IDisposable
    {
        /// <summary>Object callers lock on to serialize sequences of accesses to this session.</summary>
        object Resource { get; }

        /// <summary>The resource descriptor the session was opened with.</summary>
        string ResourceDescriptor { get; }

        /// <summary>Identifier of the open session, used by peer-to-peer transfers.</summary>
        int SessionID { get; }

        /// <summary>I/O timeout in milliseconds.</summary>
        int Timeout { get; }

        /// <summary>True when the session is open.</summary>
        bool IsOpen { get; }

        /// <summary>True when the session talks to a simulated device.</summary>
        bool IsSimulated { get; }

        /// <summary>True when the session holds a lock on its resource.</summary>
        bool IsSessionLocked { get; }

        /// <summary>Key that other sessions pass to LockSession to share this session's lock.</summary>
        string SharedLockKey { get; }

        /// <summary>PCI device id of the module.</summary>
        int ModelCode { get; }

        /// <summary>Chassis slot of the module.</summary>
        int SlotNumber { get; }

        /// <summary>DMA channel used for block moves.</summary>
        int DmaChannel { get; set; }

        /// <summary>True when block moves use DMA.</summary>
        bool DmaEnabled { get; set; }

        /// <summary>Transfer size above which reads use DMA.</summary>
        int DmaReadThreshold { get; set; }

        /// <summary>Transfer size above which writes use DMA.</summary>
        int DmaWriteThreshold { get; set; }

        /// <summary>Source address increment of DMA moves.</summary>
        int DmaSourceIncrement { get; set; }

        /// <summary>Destination address increment of DMA moves.</summary>
        int DmaDestinationIncrement { get; set; }

        /// <summary>Opens the session to a resource.</summary>
        void Open(string resourceDescriptor, int timeout, bool idQuery, bool reset);

        /// <summary>Closes the session.</summary>
        void Close();

        /// <summary>Resets the device.</summary>
        void Reset();

        /// <summary>Creates a new, unopened session of the same kind.</summary>
        ISession CreateSession();

        /// <summary>Locks the resource, or joins the lock of another session by its shared key.</summary>
        void LockSession(bool exclusive, int timeout, string sharedKey);

        /// <summary>Releases the lock.</summary>
        void UnlockSession();

        /// <summary>Reads an integer session attribute.</summary>
        int GetSessionAttribute(int attribute);

        /// <summary>Reads an integer session attribute.</summary>
        void GetSessionAttribute(int attribute, out int value);

        /// <summary>Reads a string session attribute.</summary>
        void GetSessionAttribute(int attribute, out string value);

        /// <summary>Writes an integer session attribute.</summary>
        void SetSessionAttribute(int attribute, int value);

        /// <summary>Reads 8 bits.</summary>
        byte In8(short space, int offset);

        /// <summary>Reads 16 bits.</summary>
        short In16(short space, int offset);

        /// <summary>Reads 32 bits.</summary>
        int In32(short space, int offset);

        /// <summary>Reads 64 bits.</summary>
        long In64(short space, int offset);

        /// <summary>Writes 8 bits.</summary>
        void Out8(short space, int offset, byte value);

        /// <summary>Writes 16 bits.</summary>
        void Out16(short space, int offset, short value);

        /// <summary>Writes 32 bits.</summary>
        void Out32(short space, int offset, int value);

        /// <summary>Writes 64 bits.</summary>
        void Out64(short space, int offset, long value);

        /// <summary>Reads count bytes into data.</summary>
        void MoveIn8(short space, long offset, int count, byte[] data);

        /// <summary>Reads count 16-bit words into data.</summary>
        void MoveIn16(short space, long offset, short[] data, int count);

        /// <summary>Reads count 32-bit words into data.</summary>
        void MoveIn32(short space, long offset, int[] data, int count);

        /// <summary>Reads count 32-bit words into a new array.</summary>
        int[] MoveIn32(short space, int offset, int count);

        /// <summary>Reads count bytes into data starting at element index destination.</summary>
        void MoveIn8PageAligned(short space, int offset, int count, byte[] data, int destination);

        /// <summary>Reads count 16-bit words into data starting at element index destination.</summary>
        void MoveIn16PageAligned(short space, int offset, int count, short[] data, int destination);

        /// <summary>Reads count 32-bit words into data starting at element index destination.</summary>
        void MoveIn32PageAligned(short space, int offset, int count, int[] data, int destination);

        /// <summary>Writes count bytes from data.</summary>
        void MoveOut8(short space, long offset, int count, byte[] data);

        /// <summary>Writes count 16-bit words from data.</summary>
        void MoveOut16(short space, long offset, int count, short[] data);

        /// <summary>Writes count 32-bit words from data.</summary>
        void MoveOut32(short space, long offset, int count, int[] data);

        /// <summary>Writes count 32-bit words from data using page aligned transfers.</summary>
        void MoveOut32PageAligned(short space, int offset, int count, int[] data);

        /// <summary>Maps size bytes of an address space into the process.</summary>
        void MapAddress(short space, int offset, int size, int access, IntPtr suggested, out IntPtr address);

        /// <summary>Releases the mapping made by MapAddress.</summary>
        void UnmapAddress();

        /// <summary>Reads 32 bits through a mapped address.</summary>
        int Peek32(IntPtr address);

        /// <summary>Reads 64 bits through a mapped address.</summary>
        long Peek64(IntPtr address);

        /// <summary>Writes 32 bits through a mapped address.</summary>
        void Poke32(IntPtr address, int value);

        /// <summary>Writes 64 bits through a mapped address.</summary>
        void Poke64(IntPtr address, long value);

        /// <summary>Installs a handler for an event.</summary>
        void InstallHandler(VisaEvents eventType, viEventHandler handler, int userHandle);

        /// <summary>Removes a handler installed by InstallHandler.</summary>
        void UninstallHandler(VisaEvents eventType, viEventHandler handler, int userHandle);

        /// <summary>Enables delivery of an event.</summary>
        void EnableEvent(VisaEvents eventType, EventMechanism mechanism);

        /// <summary>Disables delivery of an event.</summary>
        void DisableEvent(VisaEvents eventType, EventMechanism mechanism);

        /// <summary>Reserves PXI trigger lines; failureIndex is the first line that failed, or -1.</summary>
        void PxiReserveTriggers(short count, short[] trigBuses, short[] trigLines, out short failureIndex);

        /// <summary>Routes a trigger line of one bus segment to a line of another.</summary>
        void MapTrigger(short srcTrigSegment, short trigSrc, short destTrigSegment, short trigDest);

        /// <summary>Removes a trigger route.</summary>
        void UnmapTrigger(short trigSrc, short trigDest);

        /// <summary>Enables an event of peer-to-peer transfers; returns a VISA status.</summary>
        int EnableEventPeerTransfer(int sessionId, int eventType, int mechanism, int context);

        /// <summary>Starts a peer-to-peer transfer from the master to the slave; returns a VISA status.</summary>
        int StartPeerTransferAsync(int sessionId, int masterSessionId, short masterSpace, ulong masterOffset, int slaveSessionId, short slaveSpace, ulong slaveOffset, long length, out int jobId);

        /// <summary>Waits for a peer-to-peer event; returns a VISA status.</summary>
        int WaitOnEventPeerTransfer(int sessionId, int eventType, int timeoutMs, ref int userHandle, out int jobStatus);

        /// <summary>Stops a peer-to-peer transfer; returns a VISA status.</summary>
        int TerminatePeerTransfer(int sessionId, short scope, int jobId);

        /// <summary>Description of the last peer-to-peer error.</summary>
        string LastPeerTansferErrorDescription(int sessionId);
    }
}
