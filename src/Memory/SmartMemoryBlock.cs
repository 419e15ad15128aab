/*
 * Routes each memory operation to one of two inner blocks by transfer size: counts at or above the
 * DMA threshold go to the DMA block and smaller ones to the non-DMA block. The chosen block is
 * kept as the active block. The properties and configure methods that follow report on or act on
 * whichever block the latest transfer or Test used, starting with the non-DMA block. A single lock
 * covers both the choice and the delegated call, so the active block stays fixed for the length of
 * each operation. The threshold is held in bytes and converted to shorts and words by integer
 * division.
 */
using System;

namespace Keysight.ModularInstruments.Core.Memory
{
    /// <summary>
    /// class to support intelligent operations on a memory block.
    /// Wraps a DMA and non-DMA memory block into one class
    /// and selects plan of execute for memory operations.
    /// </summary>
    public class SmartMemoryBlock : IMemoryBlock
    {
        /// <summary>
        /// Replaced by every transfer and by Test; starts as the non-DMA block.
        /// </summary>
        private IMemoryBlock mActiveMemoryBlock;
        private readonly IMemoryBlock mDmaMemoryBlock;
        private readonly IMemoryBlock mNonDmaMemoryBlock;
        private readonly object mLock = new object();

        public SmartMemoryBlock(string name, IMemoryBlock dmaMemoryBlock, IMemoryBlock nonDmaMemoryBlock)
        {
            Name = name;
            mDmaMemoryBlock = dmaMemoryBlock;
            mNonDmaMemoryBlock = nonDmaMemoryBlock;
            // Default threshold of 64 bytes, which is 32 shorts or 16 words.
            DmaThresholdInBytes = 64;
            mActiveMemoryBlock = nonDmaMemoryBlock;
        }

        #region IMemoryBlock

        public string Name { get; private set; }

        /// <summary>
        /// Every property reads the active block, so its value can change after a transfer of a
        /// different size selects the other block.
        /// </summary>
        public long Size
        {
            get
            {
                lock (mLock)
                {
                    return mActiveMemoryBlock.Size;
                }
            }
        }

        public int Status
        {
            get
            {
                lock (mLock)
                {
                    return mActiveMemoryBlock.Status;
                }
            }
        }

        public bool IsNonvolatile
        {
            get
            {
                lock (mLock)
                {
                    return mActiveMemoryBlock.IsNonvolatile;
                }
            }
        }

        public MemoryAccessType AccessType
        {
            get
            {
                lock (mLock)
                {
                    return mActiveMemoryBlock.AccessType;
                }
            }
        }

        public int WriteProtectMode
        {
            get
            {
                lock (mLock)
                {
                    return mActiveMemoryBlock.WriteProtectMode;
                }
            }
            set
            {
                // Only the active block's setter is called; the other block is not touched.
                lock (mLock)
                {
                    mActiveMemoryBlock.WriteProtectMode = value;
                }
            }
        }

        public long AddressMask
        {
            get
            {
                lock (mLock)
                {
                    return mActiveMemoryBlock.AddressMask;
                }
            }
        }

        /// <summary>
        /// Goes to the block chosen by the last transfer, not by the size of the one that is about
        /// to run.
        /// </summary>
        public virtual void ConfigureReadOperation(long Address)
        {
            lock (mLock)
            {
                mActiveMemoryBlock.ConfigureReadOperation(Address);
            }
        }

        public virtual void ConfigureWriteOperation(long Address)
        {
            lock (mLock)
            {
                mActiveMemoryBlock.ConfigureWriteOperation(Address);
            }
        }

        public void Read8(long Address, long NumberOfBytes, ref byte[] Data)
        {
            lock (mLock)
            {
                // With the default threshold, 64 bytes or more go to the DMA block and 63 or fewer
                // go to the non-DMA block.
                mActiveMemoryBlock = NumberOfBytes >= DmaThresholdInBytes ? mDmaMemoryBlock : mNonDmaMemoryBlock;
                mActiveMemoryBlock.Read8(Address, NumberOfBytes, ref Data);
            }
        }

        public void Read16(long Address, long NumberOfShorts, ref short[] Data)
        {
            lock (mLock)
            {
                // Compared in shorts: a 64-byte threshold gives 32, so 32 shorts use DMA and 31 do
                // not.
                mActiveMemoryBlock = NumberOfShorts >= DmaThresholdInShorts ? mDmaMemoryBlock : mNonDmaMemoryBlock;
                mActiveMemoryBlock.Read16(Address, NumberOfShorts, ref Data);
            }
        }

        public void Read32(long Address, long NumberOfWords, ref int[] Data)
        {
            lock (mLock)
            {
                // Compared in words: a 64-byte threshold gives 16.
                mActiveMemoryBlock = NumberOfWords >= DmaThresholdInWords ? mDmaMemoryBlock : mNonDmaMemoryBlock;
                mActiveMemoryBlock.Read32(Address, NumberOfWords, ref Data);
            }
        }

        public void Write8(long Address, long Offset, long NumberOfBytes, ref byte[] Data)
        {
            lock (mLock)
            {
                mActiveMemoryBlock = NumberOfBytes >= DmaThresholdInBytes ? mDmaMemoryBlock : mNonDmaMemoryBlock;
                mActiveMemoryBlock.Write8(Address, Offset, NumberOfBytes, ref Data);
            }
        }

        public void Write16(long Address, long Offset, long NumberOfShorts, ref short[] Data)
        {
            lock (mLock)
            {
                mActiveMemoryBlock = NumberOfShorts >= DmaThresholdInShorts ? mDmaMemoryBlock : mNonDmaMemoryBlock;
                mActiveMemoryBlock.Write16(Address, Offset, NumberOfShorts, ref Data);
            }
        }

        public void Write32(long Address, long Offset, long NumberOfWords, ref int[] Data)
        {
            lock (mLock)
            {
                mActiveMemoryBlock = NumberOfWords >= DmaThresholdInWords ? mDmaMemoryBlock : mNonDmaMemoryBlock;
                mActiveMemoryBlock.Write32(Address, Offset, NumberOfWords, ref Data);
            }
        }

        public bool Test(long StartAddress, int BlockSizeInBytes, long NumberOfBlocks, int Seed, out string Results)
        {
            lock (mLock)
            {
                // The block is chosen by the size of a single test block, not by the total across
                // all blocks.
                mActiveMemoryBlock = BlockSizeInBytes >= DmaThresholdInBytes ? mDmaMemoryBlock : mNonDmaMemoryBlock;
                return mActiveMemoryBlock.Test(StartAddress, BlockSizeInBytes, NumberOfBlocks, Seed, out Results);
            }
        }

        #endregion //IMemoryBlock

        /// <summary>
        /// threshold to use when deciding DMA vs non-DMA operation
        /// </summary>
        public int DmaThresholdInBytes { get; set; }

        /// <summary>
        /// automatic calculation of Dma Threshold In Shorts
        /// </summary>
        public int DmaThresholdInShorts
        {
            // Integer division, recomputed on each read: a 65-byte threshold gives 32 shorts and
            // 16 words, and a threshold of 0 sends every non-negative count to the DMA block.
            get { return DmaThresholdInBytes / 2; }
        }

        /// <summary>
        /// automatic calculation of Dma Threshold In Words
        /// </summary>
        public int DmaThresholdInWords
        {
            get { return DmaThresholdInBytes / 4; }
        }
    }
}
