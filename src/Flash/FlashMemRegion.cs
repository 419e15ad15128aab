namespace Keysight.ModularInstruments.Core.Flash
{
    using System;

    using Keysight.ModularInstruments.Core.Utility;

    /// <summary>
    /// Exposed to the external world (user code). It implements basic flash functionality.  Holds
    /// flash memory region information, provides access to the flash memory region and moves the flash
    /// memory read/write pointer accordingly.
    /// </summary>
    public class FlashMemRegion : IDisposable
    {
        #region Instance Fields

        /// <summary>Holds a reference to the flash instance.</summary>
        private AbstractFlash mFlash;

        /// <summary>Holds flag indicating whether or not this FlashMemoryRegion has been disposed.</summary>
        private bool m_disposed;

        /// <summary>Holds the absolute flash start address of the region.</summary>
        private uint mAddrRegion_Start;

        /// <summary>Holds the absolute flash end address of the region.</summary>
        private uint mAddrRegion_End;

        /// <summary>Holds the next read/write address within the region.</summary>
        private uint mAddrRegion_NextReadWrite;

        /// <summary>Holds the last read/write address.</summary>
        private uint mAddrRegion_LastReadWrite;

        /// <summary>Holds the beginning command address.</summary>
        private uint mAddrRegion_CmdBeginning;

        /// <summary>Holds the region address at which the block size changes.</summary>
        private uint mAddRegion_BlockSizeTransition;

        /// <summary>Holds the block number at which the block size changes.</summary>
        private uint mBlockNum_BlockSizeTransition;

        /// <summary>Offset of the next read/write address within the current block.</summary>
        public uint nextBlockAddr;

        /// <summary>Size of the current block in bytes.</summary>
        public uint blockSize;

        /// <summary>Current block number.</summary>
        public uint currentBlockNum;

        /// <summary>Starting block number of the region.</summary>
        public uint startBlock;

        /// <summary>Number of blocks in the region.</summary>
        public uint blocksInRegion;

        /// <summary>Number of blocks erased.</summary>
        public uint blocksErased;

        /// <summary>Average block erase time in seconds.</summary>
        public double blockEraseTimeAve_sec;

        /// <summary>Total block erase time in seconds.</summary>
        public double blockEraseTimeTotal_sec;

        /// <summary>Total program time in seconds.</summary>
        public double programTimeTotal_sec;

        /// <summary>Program time per byte in seconds.</summary>
        public double programTimePerByte_sec;

        /// <summary>Flag indicating whether the block must be erased before writing.</summary>
        public bool bEraseBeforeWrite;

        /// <summary>Erased state of each block in the region.</summary>
        public bool[] bBlockIsErased;
        #endregion

        /// <summary>Gets the flash instance.</summary>
        public AbstractFlash Flash
        {
            get
            {
                return this.mFlash;
            }
        }
        
        /// <summary>
        /// GC disposable method
        /// </summary>
        public void Dispose()
        {
           Dispose(true);
           GC.SuppressFinalize(this);
        }
        
        protected virtual void Dispose(bool disposing)
        {
           m_disposed = true;           
        }

        #region Instance Properties

        /// <summary>Gets extended address value.</summary>
        internal int ExtendedAddress { get; private set; }

        /// <summary>Gets starting region address.</summary>
        internal uint RegionStartAddr
        {
            get
            {
                return this.mAddrRegion_Start;
            }
        }

        /// <summary>Gets ending region address.</summary>
        internal uint RegionEndAddr
        {
            get
            {
                return this.mAddrRegion_End;
            }
        }

        /// <summary>Gets next read/write address within the flash memory region.</summary>
        internal uint NextRegionReadWriteAddr
        {
            get
            {
                return this.mAddrRegion_NextReadWrite;
            }
        }

        /// <summary>Gets next read/write address in flash memory absolute address space.</summary>
        internal uint NextFlashReadWriteAddr
        {
            get
            {
                return this.mAddrRegion_NextReadWrite + this.RegionStartAddr;
            }
        }

        /// <summary>Gets last read/write address within the flash memory region.</summary>
        internal uint LastFlashReadWriteAddr
        {
            get
            {
                return this.mAddrRegion_LastReadWrite;
            }
        }

        /// <summary>Gets beginning command address within the flash memory region.</summary>
        internal uint RegionBeginningCmdAddr
        {
            get
            {
                return this.mAddrRegion_CmdBeginning;
            }
        }
        #endregion

        /// <summary>
        /// Initializes a new instance of the FlashMemRegion class.
        /// </summary>
        /// <param name="startBlock">The flash memory region starting block number.</param>
        /// <param name="numBlocks">The flash memory region number of blocks</param>
        /// <param name="flash">The flash instance.</param>
        public FlashMemRegion(uint startBlock, uint numBlocks, AbstractFlash flash)
            : this(startBlock, numBlocks, 0, flash)
        {
        }

        /// <summary>
        /// Initializes a new instance of the FlashMemRegion class.
        /// </summary>
        /// <param name="startBlock">The flash memory region starting block number.</param>
        /// <param name="numBlocks">The flash memory region number of blocks.</param>
        /// <param name="extendedAddress">The flash memory region extended address.</param>
        /// <param name="flash">The flash instance.</param>
        public FlashMemRegion(uint startBlock, uint numBlocks, int extendedAddress, AbstractFlash flash)
        {
            this.mFlash = flash;

            this.blocksInRegion = numBlocks;
            this.startBlock = startBlock;
            // There is one erased flag per block in the region, indexed by the block number
            // relative to the start of the region.
            this.bBlockIsErased = new bool[numBlocks];
            this.ExtendedAddress = extendedAddress;
            this.Reset();
        }

        /// <summary>
        /// Method to reset the entire memory region.
        /// </summary>
        internal void Reset()
        {
            for (int i = 0; i < this.bBlockIsErased.Length; i++)
            {
                this.bBlockIsErased[i] = false;
            }

            this.bEraseBeforeWrite = true;

            this.nextBlockAddr = 0;
            this.blocksErased = 0;
            this.blockEraseTimeTotal_sec = 0;

            this.mAddrRegion_Start = 0;
            this.mAddrRegion_NextReadWrite = 0;
            this.mAddrRegion_LastReadWrite = 0;
            this.mAddrRegion_End = 0;

            this.currentBlockNum = 0;
            this.blockSize = 0;

            this.InitializeBlockTransitions(this.startBlock, this.blocksInRegion);
            // Start must be computed before End. The start call also sets blockSize to the size of
            // the first block, while the end call leaves it unchanged.
            this.mAddrRegion_Start = this.AddrFromBlock(this.startBlock, this.mFlash, false);
            // End is inclusive: it is the last byte of the last block, so region checks use >
            // rather than >=.
            this.mAddrRegion_End = this.AddrFromBlock(this.startBlock + this.blocksInRegion - 1, this.mFlash, true);
            this.mFlash.ClearErrorBit();
        }

        /// <summary>
        /// The InitializeBlockTransitions method is used to initialize block tranisitions.
        /// There may be more than two block sizes in which case the routine will have to be
        /// pudated.
        /// </summary>
        /// <param name="startBlock">The flash memory block from which the transition is to happen.</param>
        /// <param name="numBlocks">The number of blocks.</param>
        private void InitializeBlockTransitions(uint startBlock, uint numBlocks)
        {
            bool blockOutOfRange = false;

            // A region that lies entirely in the first-size blocks has no size change. MaxValue
            // then sends every address down the first-size branch.
            if (startBlock + numBlocks <= this.mFlash.Block1Count)
            {
                blockOutOfRange = true;
            }
            else if (startBlock > (this.Flash.Block1Count - 1))
            {
                // A region entirely past the first-size blocks changes size at its own start.
                this.mBlockNum_BlockSizeTransition = startBlock;
                this.mAddRegion_BlockSizeTransition = 0;
                return;
            }

            if (blockOutOfRange)
            {
                // initialize to max value so methods used to modify FMR will operate correctly
                this.mBlockNum_BlockSizeTransition = uint.MaxValue;
                this.mAddRegion_BlockSizeTransition = uint.MaxValue;
            }
            else
            {
                this.mBlockNum_BlockSizeTransition = this.mFlash.Block1Count;
                // The transition point is a region-relative byte offset. For example, starting at
                // block 30 with 32 first-size blocks of 262144 bytes puts the transition at
                // 524288.
                this.mAddRegion_BlockSizeTransition = (this.mFlash.Block1Count - startBlock) * this.mFlash.Block1Size;
            }
        }

        /// <summary>
        /// Updates the next address to read/write to/from the specfied flash memory region address.
        /// </summary>
        /// <param name="regionAddr">The address relative to beginning of flash memory region to move pointer address.</param>
        /// <returns>True if a block boundary was crossed, false otherwise.</returns>
        private bool UpdateNextRegionAddr(uint regionAddr)
        {
            uint startBlock = this.currentBlockNum;

            // the target must lie within the flash memory region (region-relative, so compared
            // with the region's size); a block boundary crossing is reported by the return value
            if (regionAddr > this.mAddrRegion_End - this.mAddrRegion_Start)
            {
                throw new InternalApplicationException("specified address is outside the flash memory region.");
            }

            this.ConvertRegionAddrToBlockNum(regionAddr);

            // currentBlockNum is used here as an index relative to the region, which matches the
            // zero-based values computed by ConvertRegionAddrToBlockNum.
            if (this.bBlockIsErased[this.currentBlockNum] == true)
            {
                this.bEraseBeforeWrite = false;
            }
            else
            {
                this.bEraseBeforeWrite = true;
            }

            this.mAddrRegion_NextReadWrite = regionAddr;
            // The return value is true when the new address falls in a different block from the
            // one before the call.
            return (startBlock != this.currentBlockNum) ? true : false;
        }

        /// <summary>
        /// Converts a flash memory region address to it's associated block number.
        /// </summary>
        /// <param name="regionAddr">The address relative to beginning of flash memory region to move pointer address.</param>
        private void ConvertRegionAddrToBlockNum(uint regionAddr)
        {
            // make sure target address lies within the Region
            if (regionAddr > this.RegionEndAddr)
            {
                throw new InternalApplicationException(
                    string.Format("region address 0x{1:x} exceeds region size of 0x:{2:x}.", regionAddr, this.RegionEndAddr));
            }

            if (regionAddr < this.mAddRegion_BlockSizeTransition)
            {
                this.nextBlockAddr = regionAddr % this.mFlash.Block1Size;
                // For example, address 600000 with 262144-byte blocks gives an offset of 75712
                // within block 2.
                this.currentBlockNum = (regionAddr - this.nextBlockAddr) / this.mFlash.Block1Size;
                this.blockSize = this.mFlash.Block1Size;
            }
            else
            {
                // Second-size blocks are counted from the transition, after the region's
                // first-size blocks.
                this.nextBlockAddr = (regionAddr - this.mAddRegion_BlockSizeTransition) % this.mFlash.Block2Size;
                this.currentBlockNum = ((regionAddr - this.mAddRegion_BlockSizeTransition - this.nextBlockAddr) / this.mFlash.Block2Size)
                    + this.mBlockNum_BlockSizeTransition - this.startBlock;
                this.blockSize = this.mFlash.Block2Size;
            }
        }
        #region General
        /// <summary>
        /// Method used to set the starting address of the region to read/write to.
        /// This is essentially the same as setting the block address except it do not
        /// return a value.
        /// </summary>
        public void SetCmdStartAddr()
        {
            this.mAddrRegion_CmdBeginning = this.mAddrRegion_NextReadWrite;
        }

        /// <summary>
        /// Method to retrieve the size of the region in bytes.
        /// </summary>
        public uint RegionSize_Bytes
        {
            get
            {
                if (this.mBlockNum_BlockSizeTransition == uint.MaxValue)
                {
                    // This uses blockSize, which Reset set to the size of the start block, so it
                    // is only right while the whole region has a single block size.
                    return this.blocksInRegion * this.blockSize;
                }

                // The first-size blocks run from the region's start block to the transition.
                uint block1Blocks = this.mBlockNum_BlockSizeTransition - this.startBlock;
                return (block1Blocks * this.mFlash.Block1Size) + 
                    ((this.blocksInRegion - block1Blocks) * this.mFlash.Block2Size);
            }
        }

        /// <summary>
        /// ethod to retreive the size of the region in 32-bit words.
        /// </summary>
        public uint RegionSize_32BitWords
        {
            get { return this.RegionSize_Bytes / 4; }
        }
        #endregion
        #region Address and Block Manipulation

        /// <summary>
        /// Method is used to validate that the provided flash address resides within the flash memory region.
        /// </summary>
        /// <param name="flashAddr">The absolute flash address to validate.</param>
        public void ValidateFlashAddress(uint flashAddr)
        {
            if (flashAddr < this.mAddrRegion_Start || flashAddr > this.mAddrRegion_End)
            {
                throw new InternalApplicationException("flash address must be within Flash Memory Region");
            }
        }

        /// <summary>
        /// Validates that the provided address
        /// offset is greater than zero and less than the
        /// flash memory region size, in bytes.
        /// </summary>
        /// <param name="regionAddr">The offset address to validate.</param>
        public void ValidateRegionAddress(uint regionAddr)
        {
            if (regionAddr > this.RegionEndAddr - this.RegionStartAddr)
            {
                throw new InternalApplicationException("address exceeds flash memory region size.");
            }
        }

        /// <summary>
        /// Method used to set the next read/write address relative to flash memory region address.
        /// </summary>
        /// <param name="regionAddr"> Offset relative to flash memory region start address.</param>
        public bool SetRegionAddress(uint regionAddr)
        {
            return this.UpdateNextRegionAddr(regionAddr);
        }

        /// <summary>
        /// Method used to set the flash read/write address.
        /// </summary>
        /// <param name="flashAddr">the flash absolute address to set.</param>
        public bool SetFlashAddress(uint flashAddr)
        {
            this.ValidateFlashAddress(flashAddr);

            return this.UpdateNextRegionAddr(flashAddr - this.mAddrRegion_Start);
        }

        /// <summary>
        /// Method to convert the provided region address into the associated flash address.
        /// </summary>
        /// <param name="regionAddr">the region address to convert.</param>
        /// <returns>flash address</returns>
        public uint GetFlashAbsoluteAddress(uint regionAddr)
        {
            this.ValidateRegionAddress(regionAddr);
            return regionAddr + this.mAddrRegion_Start;
        }

        /// <summary>
        /// Advance the flash memory address by the specified handles block boundaries crossing.
        /// </summary>
        /// <param name="numBytes">The number of bytes to advance within the region.</param>
        public bool IncNextRegionReadWriteAddress(uint numBytes)
        {
            bool ret = false;
            // The increment does not check against the region end. At most one block boundary is
            // handled per call, so numBytes should not be larger than a block.
            this.mAddrRegion_NextReadWrite += numBytes;
            this.nextBlockAddr += numBytes;

            if (this.nextBlockAddr >= this.blockSize)
            {
                this.nextBlockAddr -= this.blockSize;
                this.currentBlockNum++;

                if (this.startBlock + this.currentBlockNum >= this.mBlockNum_BlockSizeTransition)
                {
                    // Once the absolute block number reaches the transition, later blocks use the
                    // second size. If there is no transition, the MaxValue sentinel keeps the size.
                    this.blockSize = this.mFlash.Block2Size;
                }

                this.bEraseBeforeWrite = true;
                ret = true;
            }

            return ret;
        }
        #endregion
        #region Erase/Write Timing Info

        /// <summary>
        /// Method is used to update the block erase time for a generic region.
        /// </summary>
        /// <param name="newBlockEraseTime">The new block erase time.</param>
        public void UpdateBlockEraseTime(double newBlockEraseTime)
        {
            this.blockEraseTimeTotal_sec += newBlockEraseTime;
            // This divides by blocksErased, and Reset sets that to zero. With no erase counted,
            // the result is infinity or NaN.
            this.blockEraseTimeAve_sec += this.blockEraseTimeTotal_sec / this.blocksErased;
        }

        /// <summary>
        /// Method is used to update the entire program time
        /// based upon the latest written timing.
        /// </summary>
        /// <param name="newBytesProgrammedTime">The time to write the specified new bytes to flash.</param>
        public void UpdateProgramTime(double newBytesProgrammedTime)
        {
            this.programTimeTotal_sec += newBytesProgrammedTime;
            // The region-relative pointer is the byte count from the region's start.
            this.programTimePerByte_sec = this.programTimeTotal_sec / this.mAddrRegion_NextReadWrite;
        }

        #endregion

        #region Helpers

        /// <summary>
        /// Private helper method to compute the block.
        /// </summary>
        /// <param name="block"> The starting flash memory address of the block to compute.</param>
        /// <param name="flash">The instance of AbstractFlash.</param>
        /// <param name="bReturnEndBlockAddr"> If false, the block address is returned, if true the end block address is returned.</param>
        /// <returns>Address of block or end block address but doesn't do both.</returns>
        private uint AddrFromBlock(uint block, AbstractFlash flash, bool bReturnEndBlockAddr)
        {
            uint addr = 0;
            uint blockSize;

            if (block < flash.Block1Count)
            {
                addr = block * flash.Block1Size;
                blockSize = flash.Block1Size;
            }
            else if (block < (flash.Block1Count + flash.Block2Count))
            {
                addr = flash.Block1Count * flash.Block1Size;
                addr += (block - flash.Block1Count) * flash.Block2Size;
                blockSize = flash.Block2Size;
            }
            else
            {
                throw new InternalApplicationException("startBlock value out of range.");
            }

            if (bReturnEndBlockAddr == true)
            {
                addr += blockSize - 1;
            }
            else
            {
                // Only a start-address lookup sets the current blockSize. An end-address lookup
                // must leave it untouched.
                this.blockSize = blockSize;
            }
            
            return addr;
        }
        #endregion
    }
}
