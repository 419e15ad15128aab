// Stand-in for the Common.IO VISA session (outside assembly, not available here).
using System;
using Keysight.ModularInstruments.Common.IO.AgVisa32;

namespace Keysight.ModularInstruments.Common.IO
{
    /// <summary>
    /// A VISA session to a PXI resource. There is no VISA library here, so the session never
    /// opens: Open and every member that needs the library throw a VisaException; Close and
    /// Dispose do nothing.
    /// </summary>
    public class VisaSession : ISession
    {
        /// <summary>Returns the chassis slot of the resource.</summary>
        public delegate int SlotNumberDelegate();

        /// <summary>Returns the trigger bus number of the resource.</summary>
        public delegate int TriggerBusNumberDelegate();

        /// <summary>Supplies the slot number of the resource.</summary>
        public SlotNumberDelegate SlotNumberMethod { get; set; }

        /// <summary>Supplies the trigger bus number of the resource.</summary>
        public TriggerBusNumberDelegate TriggerBusNumberMethod { get; set; }

        public bool IsOpen => false;
        public bool IsSimulated => false;
        public void Close() { }
        public void Dispose() { }

        public void Open(string resourceDescriptor, int timeout, bool idQuery, bool reset) => throw NoVisa();
        public object Resource => throw NoVisa();
        public string ResourceDescriptor => throw NoVisa();
        public int SessionID => throw NoVisa();
        public int Timeout => throw NoVisa();
        public bool IsSessionLocked => throw NoVisa();
        public string SharedLockKey => throw NoVisa();
        public int ModelCode => throw NoVisa();
        public int SlotNumber => throw NoVisa();
        public int DmaChannel { get => throw NoVisa(); set => throw NoVisa(); }
        public bool DmaEnabled { get => throw NoVisa(); set => throw NoVisa(); }
        public int DmaReadThreshold { get => throw NoVisa(); set => throw NoVisa(); }
        public int DmaWriteThreshold { get => throw NoVisa(); set => throw NoVisa(); }
        public int DmaSourceIncrement { get => throw NoVisa(); set => throw NoVisa(); }
        public int DmaDestinationIncrement { get => throw NoVisa(); set => throw NoVisa(); }
        public void Reset() => throw NoVisa();
        public ISession CreateSession() => throw NoVisa();
        public void LockSession(bool exclusive, int timeout, string sharedKey) => throw NoVisa();
        public void UnlockSession() => throw NoVisa();
        public int GetSessionAttribute(int attribute) => throw NoVisa();
        public void GetSessionAttribute(int attribute, out int value) => throw NoVisa();
        public void GetSessionAttribute(int attribute, out string value) => throw NoVisa();
        public void SetSessionAttribute(int attribute, int value) => throw NoVisa();
        public byte In8(short space, int offset) => throw NoVisa();
        public short In16(short space, int offset) => throw NoVisa();
        public int In32(short space, int offset) => throw NoVisa();
        public long In64(short space, int offset) => throw NoVisa();
        public void Out8(short space, int offset, byte value) => throw NoVisa();
        public void Out16(short space, int offset, short value) => throw NoVisa();
        public void Out32(short space, int offset, int value) => throw NoVisa();
        public void Out64(short space, int offset, long value) => throw NoVisa();
        public void MoveIn8(short space, long offset, int count, byte[] data) => throw NoVisa();
        public void MoveIn16(short space, long offset, short[] data, int count) => throw NoVisa();
        public void MoveIn32(short space, long offset, int[] data, int count) => throw NoVisa();
        public int[] MoveIn32(short space, int offset, int count) => throw NoVisa();
        public void MoveIn8PageAligned(short space, int offset, int count, byte[] data, int destination) => throw NoVisa();
        public void MoveIn16PageAligned(short space, int offset, int count, short[] data, int destination) => throw NoVisa();
        public void MoveIn32PageAligned(short space, int offset, int count, int[] data, int destination) => throw NoVisa();
        public void MoveOut8(short space, long offset, int count, byte[] data) => throw NoVisa();
        public void MoveOut16(short space, long offset, int count, short[] data) => throw NoVisa();
        public void MoveOut32(short space, long offset, int count, int[] data) => throw NoVisa();
        public void MoveOut32PageAligned(short space, int offset, int count, int[] data) => throw NoVisa();
        public void MapAddress(short space, int offset, int size, int access, IntPtr suggested, out IntPtr address) => throw NoVisa();
        public void UnmapAddress() => throw NoVisa();
        public int Peek32(IntPtr address) => throw NoVisa();
        public long Peek64(IntPtr address) => throw NoVisa();
        public void Poke32(IntPtr address, int value) => throw NoVisa();
        public void Poke64(IntPtr address, long value) => throw NoVisa();
        public void InstallHandler(VisaEvents eventType, viEventHandler handler, int userHandle) => throw NoVisa();
        public void UninstallHandler(VisaEvents eventType, viEventHandler handler, int userHandle) => throw NoVisa();
        public void EnableEvent(VisaEvents eventType, EventMechanism mechanism) => throw NoVisa();
        public void DisableEvent(VisaEvents eventType, EventMechanism mechanism) => throw NoVisa();
        public void PxiReserveTriggers(short count, short[] trigBuses, short[] trigLines, out short failureIndex) => throw NoVisa();
        public void MapTrigger(short srcTrigSegment, short trigSrc, short destTrigSegment, short trigDest) => throw NoVisa();
        public void UnmapTrigger(short trigSrc, short trigDest) => throw NoVisa();
        public int EnableEventPeerTransfer(int sessionId, int eventType, int mechanism, int context) => throw NoVisa();
        public int StartPeerTransferAsync(int sessionId, int masterSessionId, short masterSpace, ulong masterOffset, int slaveSessionId, short slaveSpace, ulong slaveOffset, long length, out int jobId) => throw NoVisa();
        public int WaitOnEventPeerTransfer(int sessionId, int eventType, int timeoutMs, ref int userHandle, out int jobStatus) => throw NoVisa();
        public int TerminatePeerTransfer(int sessionId, short scope, int jobId) => throw NoVisa();
        public string LastPeerTansferErrorDescription(int sessionId) => throw NoVisa();

        private static VisaException NoVisa()
        {
            return new VisaException("No VISA library is available.");
        }
    }
}
