// Stand-in for the Common.IO VISA session (outside assembly, not available here).
using System;
using Keysight.ModularInstruments.Common.IO.AgVisa32;

namespace Keysight.ModularInstruments.Common.IO
{
    /// <summary>
    /// A VISA session to a PXI resource. There is no VISA library here: Open throws a
    /// VisaException that says so, and the members that need an open session throw.
    /// </summary>
    public class VisaSession : ISession
    {
        private readonly object mResource = new object();

        /// <summary>Returns the chassis slot of the resource.</summary>
        public delegate int SlotNumberDelegate();

        /// <summary>Returns the trigger bus number of the resource.</summary>
        public delegate int TriggerBusNumberDelegate();

        /// <summary>Supplies the slot number when set.</summary>
        public SlotNumberDelegate SlotNumberMethod { get; set; }

        /// <summary>Supplies the trigger bus number when set.</summary>
        public TriggerBusNumberDelegate TriggerBusNumberMethod { get; set; }

        /// <inheritdoc/>
        public object Resource
        {
            get { return mResource; }
        }

        /// <inheritdoc/>
        public string ResourceDescriptor { get; private set; }

        /// <summary>Always 0: the session never opens.</summary>
        public int SessionID
        {
            get { return 0; }
        }

        /// <inheritdoc/>
        public int Timeout { get; private set; }

        /// <summary>Always false: the session never opens.</summary>
        public bool IsOpen
        {
            get { return false; }
        }

        /// <inheritdoc/>
        public bool IsSimulated
        {
            get { return false; }
        }

        /// <summary>Always false: the session never opens.</summary>
        public bool IsSessionLocked
        {
            get { return false; }
        }

        /// <summary>Always null: the session never opens.</summary>
        public string SharedLockKey
        {
            get { return null; }
        }

        /// <summary>Throws: the session never opens.</summary>
        public int ModelCode
        {
            get { throw NotOpen(); }
        }

        /// <summary>The slot from SlotNumberMethod when it is set; otherwise throws, the session never opens.</summary>
        public int SlotNumber
        {
            get
            {
                if (SlotNumberMethod != null)
                    return SlotNumberMethod();
                throw NotOpen();
            }
        }

        /// <inheritdoc/>
        public int DmaChannel { get; set; }

        /// <inheritdoc/>
        public bool DmaEnabled { get; set; }

        /// <inheritdoc/>
        public int DmaReadThreshold { get; set; }

        /// <inheritdoc/>
        public int DmaWriteThreshold { get; set; }

        /// <inheritdoc/>
        public int DmaSourceIncrement { get; set; }

        /// <inheritdoc/>
        public int DmaDestinationIncrement { get; set; }

        /// <summary>Throws a VisaException: there is no VISA library here.</summary>
        public virtual void Open(string resourceDescriptor, int timeout, bool idQuery, bool reset)
        {
            ResourceDescriptor = resourceDescriptor;
            Timeout = timeout;
            throw new VisaException(string.Format("Cannot open '{0}': no VISA library is available.", resourceDescriptor));
        }

        /// <summary>Nothing to close: the session never opens.</summary>
        public void Close()
        {
        }

        /// <summary>Nothing to release: the session never opens.</summary>
        public void Dispose()
        {
        }

        /// <summary>Throws: the session never opens.</summary>
        public void Reset()
        {
            throw NotOpen();
        }

        /// <summary>Creates a new, unopened session with the same slot and trigger bus methods.</summary>
        public ISession CreateSession()
        {
            return new VisaSession { SlotNumberMethod = SlotNumberMethod, TriggerBusNumberMethod = TriggerBusNumberMethod };
        }

        /// <summary>Throws: the session never opens.</summary>
        public void LockSession(bool exclusive, int timeout, string sharedKey)
        {
            throw NotOpen();
        }

        /// <summary>Nothing to unlock: the session never opens.</summary>
        public void UnlockSession()
        {
        }

        /// <summary>Throws: the session never opens.</summary>
        public int GetSessionAttribute(int attribute)
        {
            throw NotOpen();
        }

        /// <summary>Throws: the session never opens.</summary>
        public void GetSessionAttribute(int attribute, out int value)
        {
            throw NotOpen();
        }

        /// <summary>Throws: the session never opens.</summary>
        public void GetSessionAttribute(int attribute, out string value)
        {
            throw NotOpen();
        }

        /// <summary>Throws: the session never opens.</summary>
        public void SetSessionAttribute(int attribute, int value)
        {
            throw NotOpen();
        }

        /// <summary>Throws: the session never opens.</summary>
        public byte In8(short space, int offset)
        {
            throw NotOpen();
        }

        /// <summary>Throws: the session never opens.</summary>
        public short In16(short space, int offset)
        {
            throw NotOpen();
        }

        /// <summary>Throws: the session never opens.</summary>
        public int In32(short space, int offset)
        {
            throw NotOpen();
        }

        /// <summary>Throws: the session never opens.</summary>
        public long In64(short space, int offset)
        {
            throw NotOpen();
        }

        /// <summary>Throws: the session never opens.</summary>
        public void Out8(short space, int offset, byte value)
        {
            throw NotOpen();
        }

        /// <summary>Throws: the session never opens.</summary>
        public void Out16(short space, int offset, short value)
        {
            throw NotOpen();
        }

        /// <summary>Throws: the session never opens.</summary>
        public void Out32(short space, int offset, int value)
        {
            throw NotOpen();
        }

        /// <summary>Throws: the session never opens.</summary>
        public void Out64(short space, int offset, long value)
        {
            throw NotOpen();
        }

        /// <summary>Throws: the session never opens.</summary>
        public void MoveIn8(short space, long offset, int count, byte[] data)
        {
            throw NotOpen();
        }

        /// <summary>Throws: the session never opens.</summary>
        public void MoveIn16(short space, long offset, short[] data, int count)
        {
            throw NotOpen();
        }

        /// <summary>Throws: the session never opens.</summary>
        public void MoveIn32(short space, long offset, int[] data, int count)
        {
            throw NotOpen();
        }

        /// <summary>Throws: the session never opens.</summary>
        public int[] MoveIn32(short space, int offset, int count)
        {
            throw NotOpen();
        }

        /// <summary>Throws: the session never opens.</summary>
        public void MoveIn8PageAligned(short space, int offset, int count, byte[] data, int destination)
        {
            throw NotOpen();
        }

        /// <summary>Throws: the session never opens.</summary>
        public void MoveIn16PageAligned(short space, int offset, int count, short[] data, int destination)
        {
            throw NotOpen();
        }

        /// <summary>Throws: the session never opens.</summary>
        public void MoveIn32PageAligned(short space, int offset, int count, int[] data, int destination)
        {
            throw NotOpen();
        }

        /// <summary>Throws: the session never opens.</summary>
        public void MoveOut8(short space, long offset, int count, byte[] data)
        {
            throw NotOpen();
        }

        /// <summary>Throws: the session never opens.</summary>
        public void MoveOut16(short space, long offset, int count, short[] data)
        {
            throw NotOpen();
        }

        /// <summary>Throws: the session never opens.</summary>
        public void MoveOut32(short space, long offset, int count, int[] data)
        {
            throw NotOpen();
        }

        /// <summary>Throws: the session never opens.</summary>
        public void MoveOut32PageAligned(short space, int offset, int count, int[] data)
        {
            throw NotOpen();
        }

        /// <summary>Throws: the session never opens.</summary>
        public void MapAddress(short space, int offset, int size, int access, IntPtr suggested, out IntPtr address)
        {
            throw NotOpen();
        }

        /// <summary>Throws: the session never opens.</summary>
        public void UnmapAddress()
        {
            throw NotOpen();
        }

        /// <summary>Throws: the session never opens.</summary>
        public int Peek32(IntPtr address)
        {
            throw NotOpen();
        }

        /// <summary>Throws: the session never opens.</summary>
        public long Peek64(IntPtr address)
        {
            throw NotOpen();
        }

        /// <summary>Throws: the session never opens.</summary>
        public void Poke32(IntPtr address, int value)
        {
            throw NotOpen();
        }

        /// <summary>Throws: the session never opens.</summary>
        public void Poke64(IntPtr address, long value)
        {
            throw NotOpen();
        }

        /// <summary>Throws: the session never opens.</summary>
        public void InstallHandler(VisaEvents eventType, viEventHandler handler, int userHandle)
        {
            throw NotOpen();
        }

        /// <summary>Throws: the session never opens.</summary>
        public void UninstallHandler(VisaEvents eventType, viEventHandler handler, int userHandle)
        {
            throw NotOpen();
        }

        /// <summary>Throws: the session never opens.</summary>
        public void EnableEvent(VisaEvents eventType, EventMechanism mechanism)
        {
            throw NotOpen();
        }

        /// <summary>Throws: the session never opens.</summary>
        public void DisableEvent(VisaEvents eventType, EventMechanism mechanism)
        {
            throw NotOpen();
        }

        /// <summary>Throws: the session never opens.</summary>
        public void PxiReserveTriggers(short count, short[] trigBuses, short[] trigLines, out short failureIndex)
        {
            throw NotOpen();
        }

        /// <summary>Throws: the session never opens.</summary>
        public void MapTrigger(short srcTrigSegment, short trigSrc, short destTrigSegment, short trigDest)
        {
            throw NotOpen();
        }

        /// <summary>Throws: the session never opens.</summary>
        public void UnmapTrigger(short trigSrc, short trigDest)
        {
            throw NotOpen();
        }

        /// <summary>Throws: the session never opens.</summary>
        public int EnableEventPeerTransfer(int sessionId, int eventType, int mechanism, int context)
        {
            throw NotOpen();
        }

        /// <summary>Throws: the session never opens.</summary>
        public int StartPeerTransferAsync(int sessionId, int masterSessionId, short masterSpace, ulong masterOffset, int slaveSessionId, short slaveSpace, ulong slaveOffset, long length, out int jobId)
        {
            throw NotOpen();
        }

        /// <summary>Throws: the session never opens.</summary>
        public int WaitOnEventPeerTransfer(int sessionId, int eventType, int timeoutMs, ref int userHandle, out int jobStatus)
        {
            throw NotOpen();
        }

        /// <summary>Throws: the session never opens.</summary>
        public int TerminatePeerTransfer(int sessionId, short scope, int jobId)
        {
            throw NotOpen();
        }

        /// <summary>Throws: the session never opens.</summary>
        public string LastPeerTansferErrorDescription(int sessionId)
        {
            throw NotOpen();
        }

        /// <summary>The exception for members that need an open session.</summary>
        protected static VisaException NotOpen()
        {
            return new VisaException("The VISA session is not open: no VISA library is available.");
        }
    }
}
