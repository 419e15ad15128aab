/*
 * Moves data between a contiguous memory region and the host with one session call per request,
 * with no paging. Each read or write validates the block-relative address and adds the fixed
 * session offset. It then lets the configure methods pick a DMA channel when DMA use is enabled,
 * and makes a single timed transfer. The read and write channels form a pair, set at construction
 * or by ChooseTestChannels, and the lock is the session's Resource object rather than one owned by
 * this block.
 */
using System;
using Keysight.ModularInstruments.Core.Register;
using Keysight.ModularInstruments.Common.IO;

namespace Keysight.ModularInstruments.Core.Memory
{
    /// <summary>
    /// simple memory block class that corresponds to a contiguous block of memory.
    /// includes reads and writes and exposes dma channel information
    /// </summary>
    public class SimpleMemoryBlock : AbstractMemoryBlock
    {
        /// <summary>
        /// Values are passed to the session's DmaChannel as ints, and reads and writes use either
        /// the pair 0/1 or the pair 2/3.
        /// </summary>
        public enum DmaChannel
        {
            HostRead = 0,
            HostWrite = 1,
            HostRead2 = 2,
            HostWrite2 = 3
        }

        protected readonly ISession mMemorySession;
        protected readonly AddressSpace mWindowBar;
        /// <summary>
        /// When false, the configure methods leave the session's DMA channel untouched.
        /// </summary>
        protected readonly bool mUseDmaChannel;
        /// <summary>
        /// Added to every block-relative address before it reaches the session; validation still
        /// sees the address without it.
        /// </summary>
        protected readonly long mSessionOffset;

        /// <summary>
        /// constructor
        /// </summary>
        public SimpleMemoryBlock(
            string name,
            long sizeInBytes,
            ISession memorySession,
            AddressSpace bar,
            bool useDmaChannel,
            long sessionOffset = 0)
            : base(name, sizeInBytes)
        {
            mMemorySession = memorySession;
            mSessionOffset = sessionOffset;
            mWindowBar = bar;
            mUseDmaChannel = useDmaChannel;
            // The first channel pair is the default until ChooseTestChannels selects another.
            ReadChannel = DmaChannel.HostRead;
            WriteChannel = DmaChannel.HostWrite;
        }

        public override void Read8(long Address, long NumberOfBytes, ref byte[] Data)
        {
            // Locks on the session's Resource, so these transfers are serialized with any other
            // code that locks that same object.
            lock (mMemorySession.Resource)
            {
                ValidateByteOperation(Address, NumberOfBytes);

                // For example, a session offset of 0x1000 and Address 0x20 reach the session as
                // 0x1020.
                long resolvedAddress = Address + mSessionOffset;
                // The channel is chosen before the transfer; in this class the configure step does
                // not use the address.
                ConfigureReadOperation(resolvedAddress);
                if (Data == null || Data.Length < NumberOfBytes)
                {
                    Data = new byte[NumberOfBytes];
                }
                mTimer.Start();
                // The whole request is a single call, and NumberOfBytes is cast to int, so the
                // count must fit in an int.
                mMemorySession.MoveIn8((short)this.mWindowBar, resolvedAddress, (int)NumberOfBytes, Data);
                mTimer.Stop();
            }
        }

        public override void Read16(long Address, long NumberOfShorts, ref short[] Data)
        {
            lock (mMemorySession.Resource)
            {
                ValidateShortOperation(Address, NumberOfShorts);

                long resolvedAddress = Address + mSessionOffset;
                ConfigureReadOperation(resolvedAddress);
                if (Data == null || Data.Length < NumberOfShorts)
                {
                    Data = new short[NumberOfShorts];
                }
                mTimer.Start();
                this.mMemorySession.MoveIn16(
                    (short)this.mWindowBar, resolvedAddress, Data, (int)NumberOfShorts);
                mTimer.Stop();
            }
        }

        public override void Read32(long Address, long NumberOfWords, ref int[] Data)
        {
            lock (mMemorySession.Resource)
            {
                ValidateWordOperation(Address, NumberOfWords);

                long resolvedAddress = Address + mSessionOffset;
                ConfigureReadOperation(resolvedAddress);
                if (Data == null || Data.Length < NumberOfWords)
                {
                    Data = new int[NumberOfWords];
                }
                mTimer.Start();
                this.mMemorySession.MoveIn32(
                    (short)this.mWindowBar, resolvedAddress, Data, (int)NumberOfWords);
                mTimer.Stop();
            }
        }

        public override void Write8(long Address, long Offset, long NumberOfBytes, ref byte[] Data)
        {
            lock (mMemorySession.Resource)
            {
                ValidateByteOperation(Address, Offset, NumberOfBytes, Data);

                long writeAddress = Address + mSessionOffset;
                ConfigureWriteOperation(writeAddress);
                mTimer.Start();
                // MoveOut8 takes no source index, so a nonzero Offset passes Data[Offset..], which
                // for an array is a new array holding the tail. With Offset 0, Data is sent as is.
                this.mMemorySession.MoveOut8(
                    (short)this.mWindowBar, writeAddress, (int)NumberOfBytes, Offset == 0 ? Data : Data[(int)Offset..]);
                mTimer.Stop();
            }
        }

        public override void Write16(long Address, long Offset, long NumberOfShorts, ref short[] Data)
        {
            lock (mMemorySession.Resource)
            {
                ValidateShortOperation(Address, Offset, NumberOfShorts, Data);

                long resolvedAddress = Address + mSessionOffset;
                ConfigureWriteOperation(resolvedAddress);
                mTimer.Start();
                this.mMemorySession.MoveOut16(
                    (short)this.mWindowBar, resolvedAddress, (int)NumberOfShorts, Offset == 0 ? Data : Data[(int)Offset..]);
                mTimer.Stop();
            }
        }

        public override void Write32(long Address, long Offset, long NumberOfWords, ref int[] Data)
        {
            lock (mMemorySession.Resource)
            {
                ValidateWordOperation(Address, Offset, NumberOfWords, Data);

                long resolvedAddress = Address + mSessionOffset;
                ConfigureWriteOperation(resolvedAddress);
                mTimer.Start();
                this.mMemorySession.MoveOut32(
                    (short)this.mWindowBar, resolvedAddress, (int)NumberOfWords, Offset == 0 ? Data : Data[(int)Offset..]);
                mTimer.Stop();
            }
        }

        /// <summary>
        /// Even channel numbers select HostRead/HostWrite and odd ones HostRead2/HostWrite2; for
        /// example, 2 gives the first pair and 3 the second.
        /// </summary>
        protected override void ChooseTestChannels(int channel)
        {
            if ((channel & 1) == 0)
            {
                this.ReadChannel = DmaChannel.HostRead;
                this.WriteChannel = DmaChannel.HostWrite;
            }
            else
            {
                this.ReadChannel = DmaChannel.HostRead2;
                this.WriteChannel = DmaChannel.HostWrite2;
            }
        }

        public DmaChannel ReadChannel { get; set; }

        public DmaChannel WriteChannel { get; set; }

        /// <summary>
        /// Only sets the channel: the address is ignored, and nothing happens when DMA use is
        /// disabled.
        /// </summary>
        public override void ConfigureReadOperation(long Address)
        {
            if (mUseDmaChannel)
            {
                mMemorySession.DmaChannel = (int)this.ReadChannel;
            }
        }

        /// <summary>
        /// Write counterpart of ConfigureReadOperation, using WriteChannel.
        /// </summary>
        public override void ConfigureWriteOperation(long Address)
        {
            if (mUseDmaChannel)
            {
                mMemorySession.DmaChannel = (int)this.WriteChannel;
            }
        }
    }
}
