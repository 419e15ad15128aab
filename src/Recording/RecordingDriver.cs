/*
 * Records PCIe register writes into an IRecordingBuffer instead of touching hardware, so the
 * writes can be replayed later as a control stream. A master instance owns the recording. Each
 * non-master instance takes the master's buffer when it is constructed, so writes from every
 * module land in one stream in call order. Each write first calls InitializeWrite, which disables
 * peer forwarding for the master or lets a derived driver enable it. It then appends the address
 * and data words, OR-ing any pending stall bit into the first address word. Reads, FIFO operations
 * and byte-array writes throw instead of recording.
 */
using System;
using System.Threading;
using Keysight.ModularInstruments.Common.IO;
using Keysight.ModularInstruments.Core.Events;
using Keysight.ModularInstruments.Core.Module;
using Keysight.ModularInstruments.Core.Register;
using Keysight.ModularInstruments.Core.Utility;

namespace Keysight.ModularInstruments.Core.Recording
{
    public abstract class RecordingDriver : PCIeRegDriver, IRecordingDriver, IRegDriver 
    {
        /// <summary>
        /// Bits OR-ed into the next recorded address word. Each write method clears it afterwards,
        /// so a stall applies to one entry only.
        /// </summary>
        protected int mStall;
        /// <summary>
        /// Null when built by the master constructor. Derived non-master drivers forward to it.
        /// </summary>
        protected readonly IRecordingDriver mMasterDriver;
        /// <summary>
        /// BAR written to the peer-forwarding register before this module's writes. It stays zero
        /// for the master.
        /// </summary>
        protected readonly int mPeerForwardedModulesBAR;

        public abstract bool Record { get; set;}

        /// <summary>
        /// Called before every write on a non-master driver. On the master, InitializeWrite
        /// disables forwarding instead of calling this.
        /// </summary>
        public abstract void EnablePeerForwarding();

        public abstract void Wait(double secs);

        public abstract void WaitForEvent(ICoreWaitObject waitForEventObject, int timeout);

        public abstract void Synchronize();

        public abstract void SendControlBuffer(IRecordingBuffer csb, int timeout);

        #region IRegDriver

        /// <summary>
        /// In the master form, RecordingBuffer stays unset here. The deriving class must assign it
        /// before the first write and before any non-master driver is built from this one.
        /// </summary>
        protected RecordingDriver(ISession[] sessionArray)
            : base(sessionArray)
        {
            IsMaster = true;
            SupportedAddressSpace = AddressSpace.ExtendedMemory4M | AddressSpace.ExtendedMemory64M;
        }

        /// <summary>
        /// The master's buffer is read once, here. Replacing the master's RecordingBuffer later
        /// does not reach this driver.
        /// </summary>
        protected RecordingDriver(ISession[] sessionArray, AddressSpace addressSpace, int internalBAR, IRecordingDriver masterModuleRegDriver)
            : base(sessionArray, addressSpace)
        {
            IsMaster = false;
            SupportedAddressSpace = AddressSpace.ExtendedMemory4M | AddressSpace.ExtendedMemory64M;
            mPeerForwardedModulesBAR = internalBAR;
            mMasterDriver = masterModuleRegDriver;
            RecordingBuffer = masterModuleRegDriver.RecordingBuffer;
        }

        public bool IsMaster { get; private set; }
        public IRecordingBuffer RecordingBuffer { get; set; }

        public void DisablePeerForwarding()
        {
            RecordingBuffer.DisablePeerForwarding();
        }

        /// <summary>
        /// Polling a register cannot be recorded, so this always throws.
        /// </summary>
        public void WaitForRead(int offset, int anyMask, int matchMask, int matchValue)
        {
            throw new NotImplementedException("WaitForRead is not supported.");
        }

        /// <summary>
        /// Runs before each recorded write. A master write resets the buffer's last forwarded BAR
        /// to zero. Because of that, the next non-master write, or a switch between modules with
        /// different BARs, makes the buffer append a write of the BAR to the peer-forwarding
        /// register.
        /// </summary>
        private void InitializeWrite()
        {
            if (IsMaster)
                DisablePeerForwarding();
            else
                EnablePeerForwarding();
        }

        protected virtual void Validate(AddressSpace space)
        {
            // SupportedAddressSpace is the combined flags value, so any space that shares a flag
            // with that combination passes this check.
            if ((space & SupportedAddressSpace) == 0)
                throw new InternalApplicationException($"System error. Register recording attempting to write a BAR space other than {space}.");

        }

        /// <summary>
        /// Both constructors set the 4M and 64M flags, and Validate tests requested spaces against
        /// this value.
        /// </summary>
        public AddressSpace SupportedAddressSpace { get; set; }

        public override bool IsRecordingSession { get { return true; } }

        /// <summary>
        /// A 64-bit value becomes two entries. The low word is written at barOffset with the
        /// pending stall, then the high word at barOffset + 4 without a stall. For example,
        /// 0x1_0000_0002 records 2, then 1.
        /// </summary>
        public override void RegWrite(int barOffset, long value)
        {
            InitializeWrite();
            RecordingBuffer.AppendAddressAndWriteData(mStall, barOffset, value);
            mStall = 0;
        }

        public override void RegWrite(int barOffset, int value)
        {
            InitializeWrite();
            RecordingBuffer.AppendAddressAndWriteData(mStall, barOffset, value);
            mStall = 0;
        }

        /// <summary>
        /// The space only has to pass Validate. The recorded entry carries just the offset, so any
        /// spaces that pass are recorded the same way.
        /// </summary>
        public override void RegWrite(AddressSpace space, int barOffset, int value)
        {
            Validate(space);
            RegWrite(barOffset, value);
        }

        public override void RegWrite(AddressSpace space, int barOffset, long value)
        {
            Validate(space);
            RegWrite(barOffset, value);
        }

        public override void ArrayWrite(AddressSpace bar, int barOffset, int[] data32, int length)     
        {
            Validate(bar);
            ArrayWrite(barOffset, data32, length);
        }

        public override void ArrayWrite(AddressSpace bar, int barOffset, int[] data32, int length, int offset) 
        {
            Validate(bar);
            ArrayWrite(barOffset, data32, length, offset);
        }

        public override void ArrayWrite(int barOffset, int[] data32) 
        {
            ArrayWrite(barOffset, data32, data32.Length);
        }

        /// <summary>
        /// A nonzero offset copies length words, starting at data32[offset], into a new array. For
        /// example, offset 3 with length 4 takes elements 3 to 6.
        /// </summary>
        public override void ArrayWrite(int barOffset, int[] data32, int length, int offset) 
        {
            if (offset == 0)
            {
                ArrayWrite(barOffset, data32, length);
                return;
            }
            int[] words = new int[length];
            Buffer.BlockCopy(data32, offset * sizeof(int), words, 0, length * sizeof(int));
            ArrayWrite(barOffset, words, length);
        }

        public override void ArrayWrite(int barOffset, int[] data32, int length)
        {
            // Holds the Resource mutex across all chunks and releases it in finally, even when an
            // append throws.
            Resource.WaitOne();
            try
            {
                int wordsLeft = length;
                int sourceOffset = 0;
                InitializeWrite();
                // A length of zero records no entry, although InitializeWrite has already run and
                // may have appended a forwarding write.
                while (wordsLeft > 0)
                {
                    // Bits 18 to 30 hold the count minus one, so a chunk carries at most 8192
                    // words. For example, 10000 words become 8192 words at barOffset and 1808
                    // words at barOffset + 32768.
                    int chunkLength = Math.Min(wordsLeft, 8192);
                    // The address word gets the peer-forwarding bit and offset shift of single
                    // writes; the chunk starts at the byte offset of its first word.
                    RecordingBuffer.AppendAddress(this.mStall | chunkLength - 1 << 18, barOffset + sourceOffset * sizeof(int));
                    // Only the first chunk carries the pending stall.
                    mStall = 0;
                    RecordingBuffer.Append(data32, sourceOffset, chunkLength);
                    // An even-length chunk gets one zero padding word, so the address word, data
                    // and padding fill an even number of slots. Both chunks in the example above
                    // are even and get padded.
                    if ((chunkLength & 1) == 0)
                        RecordingBuffer.AppendData(0);
                    wordsLeft -= chunkLength;
                    sourceOffset += chunkLength;
                }
            }
            finally
            {
                Resource.ReleaseMutex();
            }
        }
        /// <summary>
        /// A recording driver has nothing to read from, so every Read, ReadFifo and WriteFifo
        /// overload throws. The shorter WriteFifo forwards to the overload that throws.
        /// </summary>
        public void Read(uint target, int length, int[] data)
        {
            throw new InternalApplicationException("RecordingDriver: Invalid call to Read.");
        }

        public void Read(uint target, int length, int[] data, int offset)
        {
            throw new InternalApplicationException("RecordingDriver: Invalid call to Read.");
        }

        public void ReadFifo(uint target, int length, int[] data, int offset)
        {
            throw new InternalApplicationException("RecordingDriver: Invalid call to Read.");
        }

        public void ReadFifo(uint target, int length, int[] data, int offset, int msTimeout, WaitHandle abortEvent)
        {
            throw new InternalApplicationException("RecordingDriver: Invalid call to ReadFifo.");
        }

        public void WriteFifo(uint target, int length, int[] data, int offset, int msTimeout, WaitHandle abortEvent)
        {
            throw new InternalApplicationException("RecordingDriver: Invalid call to WriteFifo.");
        }

        public void WriteFifo(uint target, int length, int[] data, int offset)
        {
            WriteFifo(target, length, data, offset, -1, null);
        }

        #endregion

        /// <summary>
        /// The ArrayRead, RegRead, ReadFifo and RegRefresh overrides all throw
        /// NotImplementedException, some of them without a message.
        /// </summary>
        public override void ArrayRead(int barOffset, ref byte[] data8, int startIndex, int numBytes) 
        {
            throw new NotImplementedException("Can't read from RecordingDriver");
        }

        public override void ArrayRead(AddressSpace bar, int barOffset, ref byte[] data8, int startIndex, int numBytes) 
        {
            throw new NotImplementedException();
        }

        public override void ArrayRead(int barOffset, ref int[] data32, int startIndex, int num32BitWords) 
        {
            throw new NotImplementedException("Can't read from RecordingDriver");
        }

        public override int[] ArrayRead32(int barOffset, int num32BitWords) 
        {
            throw new NotImplementedException("Can't read from RecordingDriver");
        }

        public override int[] ArrayRead32(AddressSpace bar, int barOffset, int num32BitWords) 
        {
            throw new NotImplementedException();
        }

        public override byte[] ArrayRead8(int barOffset, int numBytes) 
        {
            throw new NotImplementedException("Can't read from RecordingDriver");
        }

        public override byte[] ArrayRead8(AddressSpace bar, int barOffset, int numBytes) 
        {
            throw new NotImplementedException();
        }

        public override void ReadFifo(AddressSpace bar, int barOffset, int length, int[] data) 
        {
            throw new NotImplementedException("Can't read from RecordingDriver");
        }

        public override void ReadFifo(AddressSpace bar, int barOffset, int length, int[] data, int offset) 
        {
            throw new NotImplementedException("Can't read from RecordingDriver");
        }

        public override int RegRead(int barOffset) 
        {
            throw new NotImplementedException("Can't read from RecordingDriver");
        }

        public override long RegRead64(int barOffset) 
        {
            throw new NotImplementedException("Can't read from RecordingDriver");
        }

        public override int RegRead(AddressSpace space, int barOffset) 
        {
            throw new NotImplementedException("Can't read from RecordingDriver");
        }

        public override long RegRead64(AddressSpace space, int barOffset) 
        {
            throw new NotImplementedException("Can't read from RecordingDriver");
        }

        public override void ReadFifo(AddressSpace bar, int barOffset, int length, byte[] data, int offset) 
        {
            throw new NotImplementedException();
        }

        public override void RegRefresh(IRegister[] regArray) 
        {
            throw new NotImplementedException("Can't read from RecordingDriver");
        }

        public override void RegRefresh(IRegister[] regArray, int startIndex, int endIndex) 
        {
            throw new NotImplementedException("Can't read from RecordingDriver");
        }

        /// <summary>
        /// Byte-array writes are not recorded. Only 32-bit word writes reach the buffer.
        /// </summary>
        public override void ArrayWrite(int barOffset, byte[] data8) 
        {
            throw new NotImplementedException();
        }

        public override void ArrayWrite(int barOffset, byte[] data8, int startByte, int numBytes) 
        {
            throw new NotImplementedException();
        }

        public override void ArrayWrite(AddressSpace bar, int barOffset, byte[] data8, int startByte, int numBytes) 
        {
            throw new NotImplementedException();
        }
    }
}
