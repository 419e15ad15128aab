using System;


using Keysight.ModularInstruments.Common.IO;

using Keysight.ModularInstruments.Core.Utility;
using Keysight.ModularInstruments.Core.Utility.Log; using Keysight.ModularInstruments.Core.Register;

namespace Keysight.ModularInstruments.Core.Module
{
    public class PCIeRegDriver : IRegDriver
    {  
        static private bool mUseWriteDelay;
        static private double mWriteDelay;

        readonly private ILogger mLogger = Keysight.ModularInstruments.Core.Utility.Log.LogManager.RootLogger;
        private int mBarOffsetBlockReadStart;
        private short mAddressSpace;
        private ISession mActiveSession;


        public PCIeRegDriver(ISession[] sessionArray)
            : this(sessionArray, AddressSpace.Bar0)
        {
        }

        public PCIeRegDriver(ISession[] sessionArray, AddressSpace space)
        {
            // One mutex per driver instance, exposed for callers to coordinate access. No method
            // in this class takes it.
            Resource = new System.Threading.Mutex();
            Sessions = sessionArray;
            AddressSpace = space;
        }

        public System.Threading.Mutex Resource { get; private set; }

        public ISession[] Sessions { get; set; }

        public ISession Session(AddressSpace bar)
        {
            // Sessions is indexed relative to Bar0, so the array holds one session per space
            // starting at Bar0.
            return Sessions[(int)bar - (int)AddressSpace.Bar0];
        }

        public ISession ActiveSession
        {
            get { return this.mActiveSession; }
        }

        public AddressSpace AddressSpace
        {
            get { return (AddressSpace)mAddressSpace; }

            set
            {
                // Sessions must already be set before this setter runs; the constructors assign
                // Sessions before AddressSpace for that reason.
                int offset = (int)value - (int)AddressSpace.Bar0;
                mAddressSpace = (short)value;
                mActiveSession = Sessions[offset];

                //Useful so one doesn't have to use CVI to get the PCIe BAR offset:
                
                //IIVI_PCIE::VI_ATTR_BASE_ADDRESS 
                //which is (1073676833 + offset) where offset is from 0 to 3

                // NI_PCIe BAR orders might differ on some equipment:
                // http://digital.ni.com/public.nsf/allkb/6560C68BB0B40E0C86257F8C000D43D1

                InternalBAR = mActiveSession.GetSessionAttribute(1073676833 + offset);
                // These session attribute reads only feed the log line below.
                int space = mActiveSession.GetSessionAttribute(1073676817 + offset);
                int length = mActiveSession.GetSessionAttribute(1073676849 + offset);
                mLogger.LogAppend(new LoggingEvent(LogLevel.Info, string.Format("AddressSpace: {0}, base: 0x{1:x8}, type: {2}, size: {3}", value, (uint)InternalBAR, space, length)));
            }
        }

        public int InternalBAR { get; protected set; } 

        /// <summary>
        /// Is the driver currently "Recording" its transactions to a data file? Normally false for "live" sessions.
        /// </summary>
        public virtual bool IsRecordingSession {get { return false; } }
        public void Close() { }

        /// <summary>
        /// Start buffering register driver transactions (not executed until EndBuffering() is called)
        /// </summary>
        public virtual void BeginBuffering() { } 


        /// <summary>
        /// Flush all buffered transactions.
        /// </summary>
        public virtual void EndBuffering() { }

        static public double WriteDelay
        {
            get { return mWriteDelay; }
            // Any value above zero turns on a spin wait before every RegWrite overload. The
            // setting is static, so it applies to every driver instance at once.
            set
            {
                mWriteDelay = value;
                mUseWriteDelay = (value > 0);
            }
        }


        public virtual void RegWrite(int barOffset, int value)
        {
            // The delay applies to single register writes only; array and FIFO writes never wait.
            if (mUseWriteDelay) Utility.Timer.SpinDelay(mWriteDelay);

            mActiveSession.Out32(mAddressSpace, barOffset, value);
        }

        public virtual void RegWrite(int barOffset, long value)
        {
            if (mUseWriteDelay) Utility.Timer.SpinDelay(mWriteDelay);

            mActiveSession.Out64(mAddressSpace, barOffset, value);
        }
        /// <summary>
        /// Uses the requested space number but still goes through the active session, not
        /// Session(space).
        /// </summary>
        public virtual void RegWrite(AddressSpace space, int barOffset, int value)
        {
            if (mUseWriteDelay) Utility.Timer.SpinDelay(mWriteDelay);

            mActiveSession.Out32((short)space, barOffset, value);
        }
        public virtual void RegWrite(AddressSpace space, int barOffset, long value)
        {
            if (mUseWriteDelay) Utility.Timer.SpinDelay(mWriteDelay);

            mActiveSession.Out64((short)space, barOffset, value);
        }




        public virtual int RegRead(int barOffset)
        {
            return mActiveSession.In32(mAddressSpace, barOffset);
        }
        public virtual long RegRead64(int barOffset)
        {
            return mActiveSession.In64(mAddressSpace, barOffset);
        }

        /// <summary>
        /// Uses the requested space number but still goes through the active session, not
        /// Session(space).
        /// </summary>
        public virtual int RegRead(AddressSpace space, int barOffset)
        {
            return mActiveSession.In32((short)space, barOffset);
        }
        public virtual long RegRead64(AddressSpace space, int barOffset)
        {
            return mActiveSession.In64((short)space, barOffset);
        }

        public virtual void ArrayWrite(int barOffset, byte[] data8)
        {
            ArrayWrite(barOffset, data8, 0, data8.Length);
        }

        public virtual void ArrayWrite(int barOffset, int[] data32)
        {
            mActiveSession.MoveOut32(mAddressSpace, barOffset, data32.Length, data32);
        }

        /// <summary>
        /// Note numBytes may not be a multiple of four; check numBytes % 4 for fractional bytes - these will not be sent.
        /// </summary>
        /// <param name="PxiBar"></param>
        /// <param name="barOffset"></param>
        /// <param name="data8"></param>
        /// <param name="startIndex"></param>
        /// <param name="numBytes"></param>
        public virtual void ArrayWrite(AddressSpace PxiBar, int barOffset, byte[] data8, int startIndex, int numBytes)
        {
            int num32BitWords;
            // The whole word count is sent, so any bytes past numBytes in the last word go out as
            // zeros. Example: 6 bytes are sent as 2 words, the last with two zero bytes.
            int[] data32 = Get32BitArray(numBytes, out num32BitWords);    // may pad with 0

            // Note: since non-multiples-of-4 bytes are zeroed, odd-size-alloc will prevent later bytes from being sent)
            Buffer.BlockCopy(data8, startIndex, data32, 0, numBytes);

            Session(PxiBar).MoveOut32((short)PxiBar, barOffset, num32BitWords, data32);
        }

        public virtual void ArrayWrite(AddressSpace PxiBar, int barOffset, int[] data32, int length)
        {
            Session(PxiBar).MoveOut32((short)PxiBar, barOffset, length, data32);
        }

        public virtual void ArrayWrite(AddressSpace PxiBar, int barOffset, int[] data32, int length, int offset)
        {
            // With an offset, the requested slice is first copied into a new array starting at
            // zero, because the session calls take no source index. Offset and length count 32-bit
            // words, so the copy moves length * 4 bytes from byte offset * 4.
            if (offset == 0)
            {
                // Bar0 uses the plain block move; every other space uses the page-aligned variant.
                if (PxiBar != AddressSpace.Bar0)
                {
                    Session(PxiBar).MoveOut32PageAligned((short)PxiBar, barOffset, length, data32);
                }
                else
                {
                    Session(PxiBar).MoveOut32((short)PxiBar, barOffset, length, data32);
                }
            }
            else
            {
                int[] newData32 = new int[length];
                Buffer.BlockCopy(data32, (offset * 4), newData32, 0, length * 4);
                if (PxiBar != AddressSpace.Bar0)
                {
                    Session(PxiBar).MoveOut32PageAligned((short)PxiBar, barOffset, length, newData32);
                }
                else
                {
                    Session(PxiBar).MoveOut32((short)PxiBar, barOffset, length, newData32);
                }
            }
        }

        public virtual void FifoWrite(AddressSpace PxiBar, int[] data32)
        {
            FifoWrite(PxiBar, data32, data32.Length);
        }
        public virtual void FifoWrite(AddressSpace PxiBar, int[] data32, int length)
        {
            // FIFO writes always target offset 0 of the given space.
            Session(PxiBar).MoveOut32PageAligned((short)PxiBar, 0, length, data32);
        }

        public virtual void ArrayWrite(int barOffset, int[] data32, int length)
        {
            mActiveSession.MoveOut32(mAddressSpace, barOffset, length, data32);
        }

        /// <summary>
        /// Applies a 2000 ms timeout to the active session only.
        /// </summary>
        public void VisaTimeOutDefault()
        {
            VisaTimeOut(2000);
        }
        public void VisaTimeOut(int msTimeout)
        {
            mActiveSession.SetSessionAttribute(1073676314, msTimeout);
        }
        public void VisaTimeOutDefault(AddressSpace bar)
        {
            VisaTimeOut(bar, 2000);
        }
        /// <summary>
        /// Sets the timeout on the session for that space, not on the active session.
        /// </summary>
        public void VisaTimeOut(AddressSpace bar, int msTimeout)
        {
            Session(bar).SetSessionAttribute(1073676314, msTimeout);
        }

        public virtual void ArrayWrite(int barOffset, int[] data32, int length, int offset)
        {
            if (offset == 0)
            {
                mActiveSession.MoveOut32(mAddressSpace, barOffset, length, data32);
            }
            else
            {
                int[] newData32 = new int[length];
                Buffer.BlockCopy(data32, (offset * 4), newData32, 0, length * 4);
                mActiveSession.MoveOut32(mAddressSpace, barOffset, length, newData32);
            }
        }

        /// <summary>
        /// Note numBytes may not be a multiple of four; check numBytes % 4 for fractional bytes - these will not be sent.
        /// </summary>
        /// <param name="barOffset"></param>
        /// <param name="data8"></param>
        /// <param name="startIndex"></param>
        /// <param name="numBytes"></param>
        public virtual void ArrayWrite(int barOffset, byte[] data8, int startIndex, int numBytes)
        {
            int num32BitWords;
            int[] data32 = Get32BitArray(numBytes, out num32BitWords);    // may pad with 0

            // Note: since non-multiples-of-4 bytes are zeroed, odd-size-alloc will prevent later bytes from being sent)
            Buffer.BlockCopy(data8, startIndex, data32, 0, numBytes);

            mActiveSession.MoveOut32(mAddressSpace, barOffset, num32BitWords, data32);
        }

        public virtual void ArrayRead(int barOffset, ref byte[] data8, int startIndex, int numBytes)
        {
            int num32BitWords = BytesTo32BitWords(numBytes);
            int[] inData = mActiveSession.MoveIn32(mAddressSpace, barOffset, num32BitWords);

            // Note: because non-multiples-of-4 bytes are zeroed, odd-size-alloc will prevent later bytes from being sent)
            Buffer.BlockCopy(inData, 0, data8, startIndex, numBytes);
        }

        /// <summary>
        /// Reads numWords words into the caller's array from startIndex on; the rest of it is kept.
        /// </summary>
        public virtual void ArrayRead(int barOffset, ref int[] data32, int startIndex, int numWords)
        {
            int[] inData = mActiveSession.MoveIn32(mAddressSpace, barOffset, numWords);
            Array.Copy(inData, 0, data32, startIndex, numWords);
        }
        public virtual void ArrayRead(AddressSpace PxiBar, int barOffset, ref byte[] data8, int startIndex, int numBytes)
        {
            int num32BitWords = BytesTo32BitWords(numBytes);
            int[] inData = Session(PxiBar).MoveIn32((short)PxiBar, barOffset, num32BitWords);

            // Note: because non-multiples-of-4 bytes are zeroed, odd-size-alloc will prevent later bytes from being sent)
            Buffer.BlockCopy(inData, 0, data8, startIndex, numBytes);
        }

        public virtual byte[] ArrayRead8(int barOffset, int numBytes)
        {
            int num32BitWords = BytesTo32BitWords(numBytes);
            int[] inData = mActiveSession.MoveIn32(mAddressSpace, barOffset, num32BitWords);
            byte[] data8 = new byte[numBytes];

            Buffer.BlockCopy(inData, 0, data8, 0, numBytes);
            return data8;
        }

        public virtual byte[] ArrayRead8(AddressSpace PxiBar, int barOffset, int numBytes)
        {
            int num32BitWords = BytesTo32BitWords(numBytes);
            int[] inData = Session(PxiBar).MoveIn32((short)PxiBar, barOffset, num32BitWords);
            byte[] data8 = new byte[numBytes];

            Buffer.BlockCopy(inData, 0, data8, 0, numBytes);
            return data8;
        }

        public virtual int[] ArrayRead32(int barOffset, int num32BitWords)
        {
            return mActiveSession.MoveIn32(mAddressSpace, barOffset, num32BitWords);
        }
        public virtual int[] ArrayRead32(AddressSpace PxiBar, int barOffset, int num32BitWords)
        {
            return Session(PxiBar).MoveIn32((short)PxiBar, barOffset, num32BitWords);
        }
        public virtual void ReadFifo(AddressSpace bar, int barOffset, int length, int[] data)
        {
            Session(bar).MoveIn32PageAligned((short)bar, barOffset, length, data, 0);
        }
        public virtual void ReadFifo(AddressSpace bar, int barOffset, int length, int[] data, int offset)
        {
            // Reads into a temporary array, then copies it to data starting at word offset; offset
            // counts 32-bit words.
            if (offset == 0)
            {
                ReadFifo(bar, barOffset, length, data);
            }
            else
            {
                int[] newData32 = new int[length];
                ReadFifo(bar, barOffset, length, newData32);
                Buffer.BlockCopy(newData32, 0, data, offset * 4, length * 4);
            }
        }
        public virtual void ReadFifo(AddressSpace bar, int barOffset, int length, byte[] data)
        {
            Session(bar).MoveIn8PageAligned((short)bar, barOffset, length, data, 0);
        }
        public virtual void ReadFifo(AddressSpace bar, int barOffset, int length, byte[] data, int offset)
        {
            // Here offset counts bytes, unlike the int[] overload above.
            if (offset == 0)
            {
                ReadFifo(bar, barOffset, length, data);
            }
            else
            {
                byte[] newData = new byte[length];
                ReadFifo(bar, barOffset, length, newData);
                Buffer.BlockCopy(newData, 0, data, offset, length);
            }
        }

        public virtual void RegRefresh(IRegister[] regArray)
        {
            // An empty array gives endIndex -1, so the loop does nothing and nothing is read.
            RegRefresh(regArray, 0, regArray.Length - 1);
        }

        /// <summary>
        /// Walks regArray from firstIndex to endIndex inclusive and merges runs of registers whose
        /// addresses follow on without a gap into one block read each. Example: 4-byte registers at
        /// 0x10, 0x14 and 0x18 give a single 12-byte read at 0x10; a register at 0x20 after them
        /// starts a new block.
        /// </summary>
        public virtual void RegRefresh(IRegister[] regArray, int firstIndex, int endIndex)
        {
            int regIndex;

            // Pending read state:
            int countInBytes = 0;   // total bytes to read
            int startBarOffset = 0;
            int startRegArrayIndex = 0;
            // Starts at a value no register offset can equal, so the first eligible register
            // always opens a new block.
            int previousOffset = -999;
            int numRegisters = 0;

            for (regIndex = firstIndex; regIndex <= endIndex; regIndex++)
            {
                IRegister reg = regArray[regIndex];

                // Many regs are virtual (Labview composite regs) or can't pre-fetch (device clear flags) or are RAM
                if (reg == null || !reg.IsMemoryMapped || reg.IsWriteOnly) continue;

                int currentOffset = reg.Offset;
                int sizeInBytes = reg.SizeInBytes;

                // Test for contiguous address
                if (currentOffset != previousOffset)
                {
                    // Not contiguous. Dump existing active pipeline
                    if (countInBytes > 0)
                    {
                        RegRefresh(regArray, startRegArrayIndex, numRegisters, mBarOffsetBlockReadStart, countInBytes);
                    }

                    // Start a new block
                    mBarOffsetBlockReadStart = currentOffset;
                    startRegArrayIndex = regIndex;
                    countInBytes = sizeInBytes;
                    numRegisters = 1;
                }
                else
                {
                    // Contiguous. Add to read pipeline
                    countInBytes += sizeInBytes;
                    numRegisters++;
                }

                // Note: there may be gaps as it is not required that all virtual BARs in a module have the same number of registers
                // Make sure no writable (hole) registers (offset only) are accidentally accumulated in the above read pipeline
                previousOffset = currentOffset + sizeInBytes; // the next register must start here to count as "contiguous"
            }

            // Force a last read if any registers are pending
            if (countInBytes > 0)
            {
                RegRefresh(regArray, startRegArrayIndex, numRegisters, mBarOffsetBlockReadStart, countInBytes);
            }
        }

        /// <summary>
        /// Rounds the byte count up to whole 32-bit words; for example 10 bytes give 3 words. The
        /// padding bytes stay zero because a new int array starts zeroed. A size of zero gives an
        /// empty array.
        /// </summary>
        private int[] Get32BitArray(int sizeInBytes, out int num32BitWords)
        {
            num32BitWords = sizeInBytes / 4;

            if (sizeInBytes % 4 != 0) num32BitWords += 1;

            int[] data32 = new int[num32BitWords];
            if (num32BitWords > 0) data32[num32BitWords - 1] = 0;
            return data32;
        }

        /// <summary>
        /// Same rounding without the allocation: 0 gives 0, 5 gives 2, 8 gives 2.
        /// </summary>
        private int BytesTo32BitWords(int numBytes)
        {
            int num32BitWords = numBytes / 4;

            if (numBytes % 4 != 0) num32BitWords++;

            return num32BitWords;
        }

        /// <summary>
        /// Hands one block read back to the registers it covers: reads countInBytes bytes starting
        /// at barOffset, then copies each register's slice by its offset within that buffer. Only
        /// sizes 4 and 8 are handled; any other size throws.
        /// </summary>
        private void RegRefresh(IRegister[] regArray, int regArrayStartIndex, int numRegisters, int barOffset, int countInBytes)
        {
            int loopIndex;

            // Log an ArrayRead major transaction:
            if (mLogger.IsLoggingEnabledFor(LogLevel.Fine))
            {
                string hexOffset = string.Format("0x{0:X}", countInBytes);
                mLogger.LogAppend(new LoggingEvent(LogLevel.Fine, string.Format("READ Array(8+):    Bytes: {0,4} | {1,18}  0x{2:X4}", countInBytes, hexOffset, barOffset)));
            }

            // Always reads from the active address space, whatever space the registers were
            // defined against.
            byte[] array8 = ArrayRead8(barOffset, countInBytes);
            if (mLogger.IsLoggingEnabledFor(LogLevel.Fine))
            {
                // Step 1: log the data buffer
                if (mLogger.IsLoggingEnabledFor(LogLevel.Finest))
                {
                    Buffer32.LogBuffer8("Read Array8[]=", array8, 0, countInBytes);
                }
               
                // Step 2: log end of transaction
                mLogger.LogAppend(new LoggingEvent(LogLevel.Fine, "READ Array(8-)"));
            }

            // New data is here; give it to the register objects.
            int localArraySize8 = countInBytes;

            // NOTE: because it is possible that there are gaps in addresses read due to write-only registers, update per requested registers:
            int[] data32 = new int[1];
            long[] data64 = new long[1];

            int updatedCount = 0;
            for (loopIndex = regArrayStartIndex; updatedCount < numRegisters; loopIndex++)
            {
                IRegister reg = regArray[loopIndex];

                if (reg == null || !reg.IsMemoryMapped || reg.IsWriteOnly) continue;
                updatedCount++;

                // Note: patch for virtual interpolation register inside global BAR may affect the following offset
                int localOffset8 = reg.Offset - barOffset;

                switch (reg.SizeInBytes)
                {
                    case 4:
                        // Example: in a 12-byte block at 0x10, a 4-byte register at 0x18 has local
                        // offset 8, and 8 + 4 = 12 still fits.
                        if (localOffset8 >= 0 && (localOffset8 + 4) <= localArraySize8)
                        {
                            // New data available for this register; update it
                            Buffer.BlockCopy(array8, localOffset8, data32, 0, 4);
                            reg.UpdateRegVal32(data32[0]);
                        }
                        break;

                    case 8:
                        if (localOffset8 >= 0 && (localOffset8 + 8) <= localArraySize8)
                        {
                            // New data available for this register; update it
                            Buffer.BlockCopy(array8, localOffset8, data64, 0, 8);
                            reg.UpdateRegVal64(data64[0]);
                        }
                        break;

                    default:
                        throw new InternalApplicationException("Unhandled register size in RegRefresh");
                }
            }
        }
    }
}
