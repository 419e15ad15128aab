using System;


namespace Keysight.ModularInstruments.Core.Flash
{
    /// <summary>
    /// Adds the aligned, chunked write to the base class, working on its own FlashMemRegion.
    /// </summary>
    public class FlashWriterBase : FlashReaderWriterBase
    {
        public FlashWriterBase(AbstractFlash flash, uint startingBlock, uint numberOfBlocks) :
            base(flash, startingBlock, numberOfBlocks)
        {
        }

        /// <summary>
        /// This function is called by the FlashStreamWriter
        /// </summary>
        protected void WriteEnforcing64bitAlignment(byte[] data, int arrayIndex, int numBytes)
        {
            UInt32 nextBlockAddr = mFMR.nextBlockAddr;

            mFMR.ValidateRegionAddress((UInt32)(mFMR.NextRegionReadWriteAddr + numBytes - 1));

            // For writes to non-extended flash, this amounts to an equivalent
            // operation to mFlash.FlashCmdStartAddr = mFMR.NextFlashReadWriteAddr;
            mFMR.SetCmdStartAddr();

            // Next check whether the start of writing is 64 bit aligned, and if not,
            // then write up to the 64 bit alignment.
            int bytesTo64BitAlign = (int)(mFMR.NextRegionReadWriteAddr & 0x3F);
            if (bytesTo64BitAlign != 0)
            {
                //Verify 64 bit alignment is possible.
                mFlash.Verify32BitAlignment((UInt32)(bytesTo64BitAlign));

                int bytesWritten;
                int bytesToBeWritten = Math.Min(0x40 - bytesTo64BitAlign, numBytes);

                bytesWritten = WriteWithErase(data, arrayIndex, bytesToBeWritten);
                arrayIndex += bytesWritten;
                numBytes -= bytesWritten;
            }

            int maxBytesPerWrite = (int)mFlash.FlashBufSize_Bytes;
            while (numBytes > maxBytesPerWrite)
            {
                int bytesWritten = WriteWithErase(data, arrayIndex, maxBytesPerWrite);
                arrayIndex += bytesWritten;
                numBytes -= bytesWritten;
            }
            if (numBytes > 0)
            {
                int bytesWritten = WriteWithErase(data, arrayIndex, numBytes);
                arrayIndex += bytesWritten;
                numBytes -= bytesWritten;
            }
        }

        /// <summary>
        /// Forwards to the shared erase, write and retry routine using this writer's region.
        /// </summary>
        private int WriteWithErase(byte[] data, int arrayStartIndex, int numBytes)
        {
            return FlashStream_Static.WriteWithErase(mFMR, data, arrayStartIndex, numBytes);
        }
    }
}
