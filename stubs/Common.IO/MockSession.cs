// Stand-in for the Common.IO simulated session (outside assembly, not available here): the simulated PXI device.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using System.Threading;
using Keysight.ModularInstruments.Common.IO.AgVisa32;
using Keysight.ModularInstruments.Core.Module;
using Keysight.ModularInstruments.Core.Utility;

namespace Keysight.ModularInstruments.Common.IO
{
    /// <summary>
    /// A session to a simulated PXI module (by default model M0001A in slot 2 of chassis 1; Open takes
    /// the slot from the resource string, the number after "PXI0::" or "SLOTn"). Each
    /// address space is kept in memory, little-endian, in pages made on first write (unwritten
    /// memory reads as 0), so a read returns what was last written at the same space and offset.
    /// Every write is reported to the optional hardware simulation. The session answers the
    /// timeout, chassis, BAR (type, base of the slot's own, size), manufacturer and model attributes; trigger
    /// reservations and mappings are recorded; a peer-to-peer transfer copies its bytes at once.
    /// </summary>
    public class MockSession : ISession
    {
        private const int VI_ATTR_TMO_VALUE = 0x3FFF001A;
        private const int VI_ATTR_PXI_CHASSIS = 0x3FFF0206;
        private const int VI_ATTR_PXI_MEM_TYPE_BAR0 = 0x3FFF0211;
        private const int VI_ATTR_PXI_MEM_BASE_BAR0 = 0x3FFF0221;
        private const int VI_ATTR_PXI_MEM_SIZE_BAR0 = 0x3FFF0231;
        private const int VI_ATTR_MANF_NAME = unchecked((int)0xBFFF0072);
        private const int VI_ATTR_MODEL_NAME = unchecked((int)0xBFFF0077);
        private const int VI_PXI_ADDR_MEM = 1;
        private const int kBarSize = 0x100000;
        private const int kPageSize = 4096;
        private const int kBarsPerSlot = 8;

        private static readonly Dictionary<int, MockSession> mSessions = new Dictionary<int, MockSession>();
        private static int mLastSessionId;

        private readonly Dictionary<short, Dictionary<long, byte[]>> mSpaces;
        private viEventHandler mInterruptHandlers;
        private short mMappedSpace;
        private readonly List<(short Bus, short Line)> mReservedTriggers = new List<(short Bus, short Line)>();
        private readonly List<(short Source, short Destination)> mTriggerMappings = new List<(short Source, short Destination)>();

        /// <summary>
        /// Creates an open session to a new simulated device.
        /// </summary>
        /// <param name="simulation">told of every write; may be null</param>
        public MockSession(IHardwareSimulation simulation = null)
            : this(new Dictionary<short, Dictionary<long, byte[]>>(), simulation)
        {
        }

        private MockSession(Dictionary<short, Dictionary<long, byte[]>> spaces, IHardwareSimulation simulation)
        {
            mSpaces = spaces;
            HardwareSimulation = simulation;
            ModelCode = (int)ModuleNameDeviceID.M0001A_MockModule;
            SlotNumber = 2;
            SessionID = Interlocked.Increment(ref mLastSessionId);
            Open(null, 0, false, false);
        }

        /// <summary>The simulation told of every write; may be null.</summary>
        public IHardwareSimulation HardwareSimulation { get; set; }

        public object Resource { get; } = new object();
        public string ResourceDescriptor { get; private set; }
        public int SessionID { get; }
        public int Timeout { get; private set; }

        /// <summary>True from creation or Open until Close.</summary>
        public bool IsOpen
        {
            get { lock (mSessions) return mSessions.ContainsKey(SessionID); }
        }

        public bool IsSimulated => true;
        public bool IsSessionLocked { get; private set; }
        public string SharedLockKey { get; private set; }
        public int ModelCode { get; set; }
        public int SlotNumber { get; set; }

        /// <summary>Trigger lines reserved through PxiReserveTriggers, as (bus, line).</summary>
        public IReadOnlyList<(short Bus, short Line)> ReservedTriggers => mReservedTriggers;

        /// <summary>Trigger routes made by MapTrigger and not yet removed by UnmapTrigger, as (source, destination).</summary>
        public IReadOnlyList<(short Source, short Destination)> TriggerMappings => mTriggerMappings;
        public int DmaChannel { get; set; }
        public bool DmaEnabled { get; set; }
        public int DmaReadThreshold { get; set; }
        public int DmaWriteThreshold { get; set; }
        public int DmaSourceIncrement { get; set; }
        public int DmaDestinationIncrement { get; set; }

        /// <summary>Simulates a PXI interrupt: calls the installed interrupt handlers on the calling thread.</summary>
        public void RaiseInterrupt()
        {
            mInterruptHandlers?.Invoke(SessionID, (int)VisaEvents.PxiInterrupt, 0, 0);
        }

        public void Open(string resourceDescriptor, int timeout, bool idQuery, bool reset)
        {
            Match slot = Regex.Match(resourceDescriptor ?? string.Empty, @"SLOT(\d+)", RegexOptions.IgnoreCase);
            if (!slot.Success)
                slot = Regex.Match(resourceDescriptor ?? string.Empty, @"^PXI\d*::(\d+)", RegexOptions.IgnoreCase);
            if (slot.Success)
                SlotNumber = int.Parse(slot.Groups[1].Value);
            ResourceDescriptor = resourceDescriptor;
            Timeout = timeout;
            lock (mSessions)
                mSessions[SessionID] = this;
        }

        public void Close()
        {
            lock (mSessions)
                mSessions.Remove(SessionID);
        }

        public void Dispose()
        {
            Close();
        }

        /// <summary>Nothing to do: the simulated memory keeps its contents.</summary>
        public void Reset()
        {
        }

        /// <summary>Creates an open session to the same simulated device.</summary>
        public ISession CreateSession()
        {
            return new MockSession(mSpaces, HardwareSimulation) { ModelCode = ModelCode, SlotNumber = SlotNumber };
        }

        public void LockSession(bool exclusive, int timeout, string sharedKey)
        {
            SharedLockKey = sharedKey;
            IsSessionLocked = true;
        }

        public void UnlockSession()
        {
            IsSessionLocked = false;
        }

        /// <summary>Answers the timeout, the chassis number (1) and, per BAR, its type (memory), base (in the slot's own range) and size; other attributes read as 0.</summary>
        public int GetSessionAttribute(int attribute)
        {
            if (attribute == VI_ATTR_TMO_VALUE)
                return Timeout;
            if (attribute == VI_ATTR_PXI_CHASSIS)
                return 1;
            if (attribute >= VI_ATTR_PXI_MEM_TYPE_BAR0 && attribute < VI_ATTR_PXI_MEM_TYPE_BAR0 + 6)
                return VI_PXI_ADDR_MEM;
            if (attribute >= VI_ATTR_PXI_MEM_BASE_BAR0 && attribute < VI_ATTR_PXI_MEM_BASE_BAR0 + 6)
                return (SlotNumber * kBarsPerSlot + attribute - VI_ATTR_PXI_MEM_BASE_BAR0) * kBarSize;
            if (attribute >= VI_ATTR_PXI_MEM_SIZE_BAR0 && attribute < VI_ATTR_PXI_MEM_SIZE_BAR0 + 6)
                return kBarSize;
            return 0;
        }

        public void GetSessionAttribute(int attribute, out int value) => value = GetSessionAttribute(attribute);

        /// <summary>Answers the manufacturer and model names; other string attributes read as empty.</summary>
        public void GetSessionAttribute(int attribute, out string value)
        {
            value = attribute == VI_ATTR_MANF_NAME ? "Simulated device"
                : attribute == VI_ATTR_MODEL_NAME ? ((ModuleNameDeviceID)ModelCode).ToString().Split('_')[0]
                : string.Empty;
        }

        /// <summary>Sets the timeout; other attributes are ignored.</summary>
        public void SetSessionAttribute(int attribute, int value)
        {
            if (attribute == VI_ATTR_TMO_VALUE)
                Timeout = value;
        }

        public byte In8(short space, int offset) => Load(space, offset, new byte[1], 0, 1)[0];
        public short In16(short space, int offset) => Load(space, offset, new short[1], 0, 1)[0];
        public int In32(short space, int offset) => Load(space, offset, new int[1], 0, 1)[0];
        public long In64(short space, int offset) => Load(space, offset, new long[1], 0, 1)[0];
        public void Out8(short space, int offset, byte value) => Store(space, offset, new[] { value }, 1, value);
        public void Out16(short space, int offset, short value) => Store(space, offset, new[] { value }, 1, value);
        public void Out32(short space, int offset, int value) => Store(space, offset, new[] { value }, 1, value);
        public void Out64(short space, int offset, long value) => Store(space, offset, new[] { value }, 1, value);

        public void MoveIn8(short space, long offset, int count, byte[] data) => Load(space, offset, data, 0, count);
        public void MoveIn16(short space, long offset, short[] data, int count) => Load(space, offset, data, 0, count);
        public void MoveIn32(short space, long offset, int[] data, int count) => Load(space, offset, data, 0, count);
        public int[] MoveIn32(short space, int offset, int count) => Load(space, offset, new int[count], 0, count);
        public void MoveIn8PageAligned(short space, int offset, int count, byte[] data, int destination) => Load(space, offset, data, destination, count);
        public void MoveIn16PageAligned(short space, int offset, int count, short[] data, int destination) => Load(space, offset, data, destination, count);
        public void MoveIn32PageAligned(short space, int offset, int count, int[] data, int destination) => Load(space, offset, data, destination, count);
        public void MoveOut8(short space, long offset, int count, byte[] data) => Store(space, offset, data, count, data);
        public void MoveOut16(short space, long offset, int count, short[] data) => Store(space, offset, data, count, data);
        public void MoveOut32(short space, long offset, int count, int[] data) => Store(space, offset, data, count, data);
        public void MoveOut32PageAligned(short space, int offset, int count, int[] data) => Store(space, offset, data, count, data);

        /// <summary>
        /// The simulated memory has no host address: the mapping starts at IntPtr.Zero, so
        /// Peek and Poke take offsets in the mapped space.
        /// </summary>
        public void MapAddress(short space, int offset, int size, int access, IntPtr suggested, out IntPtr address)
        {
            mMappedSpace = space;
            address = IntPtr.Zero;
        }

        public void UnmapAddress() { }
        public int Peek32(IntPtr address) => In32(mMappedSpace, (int)address);
        public long Peek64(IntPtr address) => In64(mMappedSpace, (int)address);
        public void Poke32(IntPtr address, int value) => Out32(mMappedSpace, (int)address, value);
        public void Poke64(IntPtr address, long value) => Out64(mMappedSpace, (int)address, value);

        public void InstallHandler(VisaEvents eventType, viEventHandler handler, int userHandle) => mInterruptHandlers += handler;
        public void UninstallHandler(VisaEvents eventType, viEventHandler handler, int userHandle) => mInterruptHandlers -= handler;
        public void EnableEvent(VisaEvents eventType, EventMechanism mechanism) { }
        public void DisableEvent(VisaEvents eventType, EventMechanism mechanism) { }

        /// <summary>Records the lines; a simulated reservation never fails.</summary>
        public void PxiReserveTriggers(short count, short[] trigBuses, short[] trigLines, out short failureIndex)
        {
            for (int i = 0; i < count; i++)
            {
                if (!mReservedTriggers.Contains((trigBuses[i], trigLines[i])))
                    mReservedTriggers.Add((trigBuses[i], trigLines[i]));
            }
            failureIndex = -1;
        }

        public void MapTrigger(short srcTrigSegment, short trigSrc, short destTrigSegment, short trigDest) => mTriggerMappings.Add((trigSrc, trigDest));
        public void UnmapTrigger(short trigSrc, short trigDest) => mTriggerMappings.Remove((trigSrc, trigDest));

        public int EnableEventPeerTransfer(int sessionId, int eventType, int mechanism, int context) => 0;

        /// <summary>Copies length bytes at once from the master's space to the slave's space (sessions found by id).</summary>
        public int StartPeerTransferAsync(int sessionId, int masterSessionId, short masterSpace, ulong masterOffset, int slaveSessionId, short slaveSpace, ulong slaveOffset, long length, out int jobId)
        {
            MockSession master, slave;
            lock (mSessions)
            {
                master = mSessions[masterSessionId];
                slave = mSessions[slaveSessionId];
            }
            var data = master.Load(masterSpace, (long)masterOffset, new byte[length], 0, (int)length);
            slave.Store(slaveSpace, (long)slaveOffset, data, data.Length, data);
            jobId = 1;
            return 0;
        }

        /// <summary>The transfer is already done: reports the job done event.</summary>
        public int WaitOnEventPeerTransfer(int sessionId, int eventType, int timeoutMs, ref int userHandle, out int jobStatus)
        {
            userHandle = eventType;
            jobStatus = 0;
            return 0;
        }

        public int TerminatePeerTransfer(int sessionId, short scope, int jobId) => 0;
        public string LastPeerTansferErrorDescription(int sessionId) => string.Empty;

        /// <summary>Reads count elements at offset into data from element index on; returns data.</summary>
        private T[] Load<T>(short space, long offset, T[] data, int index, int count) where T : struct
        {
            int size = Marshal.SizeOf<T>();
            var bytes = new byte[count * size];
            CopyBytes(space, offset, bytes, false);
            Buffer.BlockCopy(bytes, 0, data, index * size, bytes.Length);
            return data;
        }

        /// <summary>Writes the first count elements of data at offset, then tells the simulation.</summary>
        private void Store<T>(short space, long offset, T[] data, int count, object value) where T : struct
        {
            var bytes = new byte[count * Marshal.SizeOf<T>()];
            Buffer.BlockCopy(data, 0, bytes, 0, bytes.Length);
            CopyBytes(space, offset, bytes, true);
            HardwareSimulation?.WriteNotify(this, space, (int)offset, value);
        }

        /// <summary>Copies bytes between the buffer and the pages of a space.</summary>
        private void CopyBytes(short space, long offset, byte[] bytes, bool write)
        {
            lock (mSpaces)
            {
                Dictionary<long, byte[]> pages;
                if (!mSpaces.TryGetValue(space, out pages))
                    mSpaces[space] = pages = new Dictionary<long, byte[]>();
                for (int done = 0; done < bytes.Length;)
                {
                    long address = offset + done;
                    int inPage = (int)(address % kPageSize);
                    int length = Math.Min(kPageSize - inPage, bytes.Length - done);
                    byte[] page;
                    if (!pages.TryGetValue(address / kPageSize, out page) && write)
                        pages[address / kPageSize] = page = new byte[kPageSize];
                    if (write)
                        Buffer.BlockCopy(bytes, done, page, inPage, length);
                    else if (page != null)
                        Buffer.BlockCopy(page, inPage, bytes, done, length);
                    done += length;
                }
            }
        }
    }
}
