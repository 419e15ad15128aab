/*
 * Supplies a flash whose lock, unlock, erase and read/write start commands do nothing, while the
 * base class still moves data through the flash buffer and polls the busy and error bits.
 */
namespace Keysight.ModularInstruments.Core.Flash
{
    /// <summary>
    /// VolatileFlash is a trivial implementation of the AbstractFlash member functions,
    /// which does not touch the actual flash memory.
    /// </summary>
    public class VolatileFlash : AbstractFlash
    {
        /// <summary>
        /// The second region gets zero blocks, so the base constructor throws unless blockSize
        /// times blockCount equals flashSizeInBytes; for example, 64 blocks of 65536 bytes need
        /// 4194304.
        /// </summary>
        public VolatileFlash(uint flashSizeInBytes, uint blockSize, uint blockCount,
                             Register.Buffer32 flashBuf, Register.IBitField flashBusy, Register.IBitField flashError)
            : base(flashSizeInBytes, blockSize, blockCount, blockSize, 0, flashBuf, flashBusy, flashError, null, false)
        {
        }

        /// <summary>
        /// DMA is off, so the null DMA buffer passes the base null check, but the other three
        /// register arguments must be non-null.
        /// </summary>
        public VolatileFlash(uint flashSizeInBytes, uint block1Size, uint block1Count, uint block2Size,
                             uint block2Count,
                             Register.Buffer32 flashBuf, Register.IBitField flashBusy, Register.IBitField flashError)
            : base(flashSizeInBytes, block1Size, block1Count, block2Size, block2Count, flashBuf, flashBusy,
                flashError, null, false)
        {
        }

        public override void UniqueFlashID(out ulong id)
        {
            // Every instance reports zero.
            id = 0;
        }

        protected override void UnLockBlock(int addressInBlock)
        {
            //returns immediately
        }

        protected override void LockBlock(int addressInBlock)
        {
            //returns immediately
        }

        protected override void EraseBlock(int addressInBlock) { }

        protected override void InitiateFlashWrite(int numBytesToWrite, int startingFlashAddr) { }

        protected override void InitiateFlashBufferRead(int numBytesToRead, int startingFlashAddr) { }

        protected override void InitiateFlashDmaRead(int numBytesToRead, int nextFlashAddr) { }
    }
}
