// Stand-in for the Common.IO simulated session (outside assembly, not available here): the simulated PXI device.
using System;
using System.Collections.Generic;
using System.Threading;
using Keysight.ModularInstruments.Common.IO.AgVisa32;
using Keysight.ModularInstruments.Core.Module;
using Keysight.ModularInstruments.Core.Utility;

namespace Keysight.ModularInstruments.Common.IO
{
    /// <summary>
    /// A session to a simulated PXI module. Each address space is kept in memory, little-endian,
    /// in pages that are created on first write (unwritten memory reads as 0), so every read
    /// returns what was last written at the same space and offset. Sessions made by
    /// CreateSession reach the same device memory. Every write is reported to the optional
    /// hardware simulation. A new session is open; Close ends it.
    /// </summary>
    public class MockSession : ISession
    {
        private const int VI_SUCCESS = 0;
        private const int VI_ERROR_INV_OBJECT = unchecked((int)0xBFFF000E);
        private const int VI_ERROR_TMO = unchecked((int)0xBFFF0015);
        private const int VI_ERROR_NSUP_ATTR = unchecked((int)0xBFFF001D);
        private const int VI_ATTR_TMO_VALUE = 0x3FFF001A;
        private const int VI_ATTR_PXI_CHASSIS = 0x3FFF0206;
        private const int VI_ATTR_PXI_MEM_TYPE_BAR0 = 0x3FFF0211;
        private const int VI_ATTR_PXI_MEM_BASE_BAR0 = 0x3FFF0221;
        private const int VI_ATTR_PXI_MEM_SIZE_BAR0 = 0x3FFF0231;
        private const int VI_ATTR_MANF_NAME = unchecked((int)0xBFFF0072);
        private const int VI_ATTR_MODEL_NAME = unchecked((int)0xBFFF0077);
        private const int VI_PXI_ADDR_MEM = 1;
        private const int kBarCount = 6;
        private const int kBarSize = 0x01000000;
        private const int kBarBase = 0x40000000;
        private const int kChassis = 1;
        private const int kPageSize = 4096;

        private static readonly Dictionary<int, MockSession> mOpenSessions = new Dictionary<int, MockSession>();
        private static int mLastSessionId;
        private static int mLastJobId;

        private readonly Dictionary<short, Dictionary<long, byte[]>> mSpaces;
        private readonly object mResource;
        private readonly Dictionary<VisaEvents, List<KeyValuePair<viEventHandler, int>>> mHandlers = new Dictionary<VisaEvents, List<KeyValuePair<viEventHandler, int>>>();
        private readonly HashSet<VisaEvents> mEnabledEvents = new HashSet<VisaEvents>();
        private readonly List<(short Bus, short Line)> mReservedTriggers = new List<(short Bus, short Line)>();
        private readonly List<(short SourceSegment, short Source, short DestinationSegment, short Destination)> mTriggerMappings = new List<(short SourceSegment, short Source, short DestinationSegment, short Destination)>();
        private readonly List<int> mFinishedJobs = new List<int>();
        private short mMappedSpace;
        private string mLastPeerError = string.Empty;

        /// <summary>
        /// Creates an open session to a new simulated device.
        /// </summary>
        /// <param name="simulation">Told of every write; may be null.</param>
        public MockSession(IHardwareSimulation simulation = null)
            : this(new Dictionary<short, Dictionary<long, byte[]>>(), new object(), simulation)
        {
        }

        private MockSession(Dictionary<short, Dictionary<long, byte[]>> spaces, object resource, IHardwareSimulation simulation)
        {
            mSpaces = spaces;
            mResource = resource;
            HardwareSimulation = simulation;
            ModelCode = (int)ModuleNameDeviceID.M0001A_MockModule;
            ModelName = "M0001A";
            SlotNumber = 2;
            Timeout = 2000;
            ResourceDescriptor = "Simulated";
            SessionID = Interlocked.Increment(ref mLastSessionId);
            Register();
        }

        /// <summary>The simulation told of every write; may be null.</summary>
        public IHardwareSimulation HardwareSimulation { get; set; }

        /// <summary>Trigger lines reserved through PxiReserveTriggers, as (bus, line).</summary>
        public IReadOnlyList<(short Bus, short Line)> ReservedTriggers
        {
            get { return mReservedTriggers; }
        }

        /// <summary>Trigger routes made by MapTrigger and not yet removed by UnmapTrigger.</summary>
        public IReadOnlyList<(short SourceSegment, short Source, short DestinationSegment, short Destination)> TriggerMappings
        {
            get { return mTriggerMappings; }
        }

        /// <summary>Model name reported by the model name attribute.</summary>
        public string ModelName { get; set; }

        /// <inheritdoc/>
        public int ModelCode { get; set; }

        /// <inheritdoc/>
        public int SlotNumber { get; set; }

        /// <inheritdoc/>
        public object Resource
        {
            get { return mResource; }
        }

        /// <inheritdoc/>
        public string ResourceDescriptor { get; private set; }

        /// <inheritdoc/>
        public int SessionID { get; private set; }

        /// <inheritdoc/>
        public int Timeout { get; private set; }

        /// <inheritdoc/>
        public bool IsOpen { get; private set; }

        /// <inheritdoc/>
        public bool IsSimulated
        {
            get { return true; }
        }

        /// <inheritdoc/>
        public bool IsSessionLocked { get; private set; }

        /// <inheritdoc/>
        public string SharedLockKey { get; private set; }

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

        /// <summary>
        /// Simulates a PXI interrupt: when the interrupt event is enabled, calls every handler
        /// installed for it on the calling thread.
        /// </summary>
        public void RaiseInterrupt()
        {
            List<KeyValuePair<viEventHandler, int>> handlers;
            lock (mHandlers)
            {
                if (!mEnabledEvents.Contains(VisaEvents.PxiInterrupt) || !mHandlers.TryGetValue(VisaEvents.PxiInterrupt, out handlers))
                    return;
                handlers = new List<KeyValuePair<viEventHandler, int>>(handlers);
            }
            foreach (var handler in handlers)
                handler.Key(SessionID, (int)VisaEvents.PxiInterrupt, 0, handler.Value);
        }

        /// <summary>Opens the session again under a resource descriptor and timeout.</summary>
        public void Open(string resourceDescriptor, int timeout, bool idQuery, bool reset)
        {
            ResourceDescriptor = resourceDescriptor;
            Timeout = timeout;
            Register();
        }

        /// <inheritdoc/>
        public void Close()
        {
            lock (mOpenSessions)
            {
                mOpenSessions.Remove(SessionID);
                IsOpen = false;
            }
        }

        /// <inheritdoc/>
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
            return new MockSession(mSpaces, mResource, HardwareSimulation) { ModelCode = ModelCode, ModelName = ModelName, SlotNumber = SlotNumber };
        }

        /// <inheritdoc/>
        public void LockSession(bool exclusive, int timeout, string sharedKey)
        {
            SharedLockKey = string.IsNullOrEmpty(sharedKey) ? "MockSession" + SessionID : sharedKey;
            IsSessionLocked = true;
        }

        /// <inheritdoc/>
        public void UnlockSession()
        {
            SharedLockKey = null;
            IsSessionLocked = false;
        }

        /// <summary>
        /// Answers the timeout, the chassis number and, per BAR, its type (memory), base and size.
        /// Other attributes throw a VisaException.
        /// </summary>
        public int GetSessionAttribute(int attribute)
        {
            int bar = attribute - VI_ATTR_PXI_MEM_TYPE_BAR0;
            if (attribute == VI_ATTR_TMO_VALUE)
                return Timeout;
            if (attribute == VI_ATTR_PXI_CHASSIS)
                return kChassis;
            if (bar >= 0 && bar < kBarCount)
                return VI_PXI_ADDR_MEM;
            bar = attribute - VI_ATTR_PXI_MEM_BASE_BAR0;
            if (bar >= 0 && bar < kBarCount)
                return kBarBase + bar * kBarSize;
            bar = attribute - VI_ATTR_PXI_MEM_SIZE_BAR0;
            if (bar >= 0 && bar < kBarCount)
                return kBarSize;
            throw new VisaException(VI_ERROR_NSUP_ATTR);
        }

        /// <inheritdoc/>
        public void GetSessionAttribute(int attribute, out int value)
        {
            value = GetSessionAttribute(attribute);
        }

        /// <summary>Answers the manufacturer and model names; other attributes throw a VisaException.</summary>
        public void GetSessionAttribute(int attribute, out string value)
        {
            if (attribute == VI_ATTR_MANF_NAME)
                value = "Simulated device";
            else if (attribute == VI_ATTR_MODEL_NAME)
                value = ModelName;
            else
                throw new VisaException(VI_ERROR_NSUP_ATTR);
        }

        /// <summary>Sets the timeout; other attributes throw a VisaException.</summary>
        public void SetSessionAttribute(int attribute, int value)
        {
            if (attribute != VI_ATTR_TMO_VALUE)
                throw new VisaException(VI_ERROR_NSUP_ATTR);
            Timeout = value;
        }

        /// <inheritdoc/>
        public byte In8(short space, int offset)
        {
            var data = new byte[1];
            Load(space, offset, data, 0, 1);
            return data[0];
        }

        /// <inheritdoc/>
        public short In16(short space, int offset)
        {
            var data = new short[1];
            Load(space, offset, data, 0, 1);
            return data[0];
        }

        /// <inheritdoc/>
        public int In32(short space, int offset)
        {
            var data = new int[1];
            Load(space, offset, data, 0, 1);
            return data[0];
        }

        /// <inheritdoc/>
        public long In64(short space, int offset)
        {
            var data = new long[1];
            Load(space, offset, data, 0, 1);
            return data[0];
        }

        /// <inheritdoc/>
        public void Out8(short space, int offset, byte value)
        {
            Store(space, offset, new[] { value }, 0, 1, value);
        }

        /// <inheritdoc/>
        public void Out16(short space, int offset, short value)
        {
            Store(space, offset, new[] { value }, 0, 1, value);
        }

        /// <inheritdoc/>
        public void Out32(short space, int offset, int value)
        {
            Store(space, offset, new[] { value }, 0, 1, value);
        }

        /// <inheritdoc/>
        public void Out64(short space, int offset, long value)
        {
            Store(space, offset, new[] { value }, 0, 1, value);
        }

        /// <inheritdoc/>
        public void MoveIn8(short space, long offset, int count, byte[] data)
        {
            Load(space, offset, data, 0, count);
        }

        /// <inheritdoc/>
        public void MoveIn16(short space, long offset, short[] data, int count)
        {
            Load(space, offset, data, 0, count);
        }

        /// <inheritdoc/>
        public void MoveIn32(short space, long offset, int[] data, int count)
        {
            Load(space, offset, data, 0, count);
        }

        /// <inheritdoc/>
        public int[] MoveIn32(short space, int offset, int count)
        {
            var data = new int[count];
            Load(space, offset, data, 0, count);
            return data;
        }

        /// <inheritdoc/>
        public void MoveIn8PageAligned(short space, int offset, int count, byte[] data, int destination)
        {
            Load(space, offset, data, destination, count);
        }

        /// <inheritdoc/>
        public void MoveIn16PageAligned(short space, int offset, int count, short[] data, int destination)
        {
            Load(space, offset, data, destination, count);
        }

        /// <inheritdoc/>
        public void MoveIn32PageAligned(short space, int offset, int count, int[] data, int destination)
        {
            Load(space, offset, data, destination, count);
        }

        /// <inheritdoc/>
        public void MoveOut8(short space, long offset, int count, byte[] data)
        {
            Store(space, offset, data, 0, count, data);
        }

        /// <inheritdoc/>
        public void MoveOut16(short space, long offset, int count, short[] data)
        {
            Store(space, offset, data, 0, count, data);
        }

        /// <inheritdoc/>
        public void MoveOut32(short space, long offset, int count, int[] data)
        {
            Store(space, offset, data, 0, count, data);
        }

        /// <inheritdoc/>
        public void MoveOut32PageAligned(short space, int offset, int count, int[] data)
        {
            Store(space, offset, data, 0, count, data);
        }

        /// <summary>
        /// Maps a space. The simulated memory has no host address, so this returns IntPtr.Zero as
        /// the base of the mapping, and Peek/Poke take addresses relative to it, that is offsets
        /// in the mapped space.
        /// </summary>
        public void MapAddress(short space, int offset, int size, int access, IntPtr suggested, out IntPtr address)
        {
            mMappedSpace = space;
            address = IntPtr.Zero;
        }

        /// <inheritdoc/>
        public void UnmapAddress()
        {
        }

        /// <inheritdoc/>
        public int Peek32(IntPtr address)
        {
            return In32(mMappedSpace, (int)address);
        }

        /// <inheritdoc/>
        public long Peek64(IntPtr address)
        {
            return In64(mMappedSpace, (int)address);
        }

        /// <inheritdoc/>
        public void Poke32(IntPtr address, int value)
        {
            Out32(mMappedSpace, (int)address, value);
        }

        /// <inheritdoc/>
        public void Poke64(IntPtr address, long value)
        {
            Out64(mMappedSpace, (int)address, value);
        }

        /// <inheritdoc/>
        public void InstallHandler(VisaEvents eventType, viEventHandler handler, int userHandle)
        {
            lock (mHandlers)
            {
                List<KeyValuePair<viEventHandler, int>> handlers;
                if (!mHandlers.TryGetValue(eventType, out handlers))
                    mHandlers[eventType] = handlers = new List<KeyValuePair<viEventHandler, int>>();
                handlers.Add(new KeyValuePair<viEventHandler, int>(handler, userHandle));
            }
        }

        /// <inheritdoc/>
        public void UninstallHandler(VisaEvents eventType, viEventHandler handler, int userHandle)
        {
            lock (mHandlers)
            {
                List<KeyValuePair<viEventHandler, int>> handlers;
                if (mHandlers.TryGetValue(eventType, out handlers))
                    handlers.Remove(new KeyValuePair<viEventHandler, int>(handler, userHandle));
            }
        }

        /// <inheritdoc/>
        public void EnableEvent(VisaEvents eventType, EventMechanism mechanism)
        {
            lock (mHandlers)
                mEnabledEvents.Add(eventType);
        }

        /// <inheritdoc/>
        public void DisableEvent(VisaEvents eventType, EventMechanism mechanism)
        {
            lock (mHandlers)
                mEnabledEvents.Remove(eventType);
        }

        /// <summary>Records the lines as reserved; a line already reserved is kept once. Never fails.</summary>
        public void PxiReserveTriggers(short count, short[] trigBuses, short[] trigLines, out short failureIndex)
        {
            for (int i = 0; i < count; i++)
            {
                if (!mReservedTriggers.Contains((trigBuses[i], trigLines[i])))
                    mReservedTriggers.Add((trigBuses[i], trigLines[i]));
            }
            failureIndex = -1;
        }

        /// <inheritdoc/>
        public void MapTrigger(short srcTrigSegment, short trigSrc, short destTrigSegment, short trigDest)
        {
            mTriggerMappings.Add((srcTrigSegment, trigSrc, destTrigSegment, trigDest));
        }

        /// <inheritdoc/>
        public void UnmapTrigger(short trigSrc, short trigDest)
        {
            mTriggerMappings.RemoveAll(m => m.Source == trigSrc && m.Destination == trigDest);
        }

        /// <summary>The job done event is always delivered in simulation.</summary>
        public int EnableEventPeerTransfer(int sessionId, int eventType, int mechanism, int context)
        {
            return VI_SUCCESS;
        }

        /// <summary>
        /// Copies length bytes at once from the master's space to the slave's space (both open
        /// simulated sessions found by id) and records the job as done.
        /// </summary>
        public int StartPeerTransferAsync(int sessionId, int masterSessionId, short masterSpace, ulong masterOffset, int slaveSessionId, short slaveSpace, ulong slaveOffset, long length, out int jobId)
        {
            jobId = 0;
            MockSession master;
            MockSession slave;
            lock (mOpenSessions)
            {
                mOpenSessions.TryGetValue(masterSessionId, out master);
                mOpenSessions.TryGetValue(slaveSessionId, out slave);
            }
            if (master == null || slave == null)
            {
                mLastPeerError = string.Format("No open simulated session with id {0}", master == null ? masterSessionId : slaveSessionId);
                return VI_ERROR_INV_OBJECT;
            }

            var data = new byte[length];
            master.Load(masterSpace, (long)masterOffset, data, 0, data.Length);
            slave.Store(slaveSpace, (long)slaveOffset, data, 0, data.Length, data);
            jobId = Interlocked.Increment(ref mLastJobId);
            lock (mFinishedJobs)
                mFinishedJobs.Add(jobId);
            return VI_SUCCESS;
        }

        /// <summary>Reports the oldest finished job as done (status 0), or times out when there is none.</summary>
        public int WaitOnEventPeerTransfer(int sessionId, int eventType, int timeoutMs, ref int userHandle, out int jobStatus)
        {
            jobStatus = 0;
            lock (mFinishedJobs)
            {
                if (mFinishedJobs.Count == 0)
                {
                    mLastPeerError = "Timeout waiting for a peer-to-peer job";
                    return VI_ERROR_TMO;
                }
                mFinishedJobs.RemoveAt(0);
            }
            userHandle = eventType;
            return VI_SUCCESS;
        }

        /// <summary>Forgets the job; simulated jobs are already done.</summary>
        public int TerminatePeerTransfer(int sessionId, short scope, int jobId)
        {
            lock (mFinishedJobs)
                mFinishedJobs.Remove(jobId);
            return VI_SUCCESS;
        }

        /// <inheritdoc/>
        public string LastPeerTansferErrorDescription(int sessionId)
        {
            return mLastPeerError;
        }

        private void Register()
        {
            lock (mOpenSessions)
            {
                mOpenSessions[SessionID] = this;
                IsOpen = true;
            }
        }

        /// <summary>Reads count elements at offset into data from element index on.</summary>
        private void Load(short space, long offset, Array data, int index, int count)
        {
            if (count == 0)
                return;
            int size = Buffer.ByteLength(data) / data.Length;
            var bytes = new byte[count * size];
            CopyBytes(space, offset, bytes, false);
            Buffer.BlockCopy(bytes, 0, data, index * size, bytes.Length);
        }

        /// <summary>Writes count elements of data from element index on at offset, then tells the simulation.</summary>
        private void Store(short space, long offset, Array data, int index, int count, object value)
        {
            if (count == 0)
                return;
            int size = Buffer.ByteLength(data) / data.Length;
            var bytes = new byte[count * size];
            Buffer.BlockCopy(data, index * size, bytes, 0, bytes.Length);
            CopyBytes(space, offset, bytes, true);
            if (HardwareSimulation != null)
                HardwareSimulation.WriteNotify(this, space, (int)offset, value);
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
