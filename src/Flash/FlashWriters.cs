/*
 * Writes to and reads from a FlashMemRegion, the shared object that tracks the region's current
 * address, block offset and erase state. FlashStream_Static does the actual work. Read picks a DMA
 * or buffered path, and a write is split into an alignment head, full-buffer chunks and a tail,
 * each passed to WriteWithErase. WriteWithErase sets the extended-address register, erases the
 * block once, clamps the write at the block boundary, retries failed verification and advances the
 * region address. FlashStreamWriter and FlashWriter wrap this with forward-only seeking or
 * address-first writes.
 */
using System;
using System.Threading;

using Keysight.ModularInstruments.Core.Register;
using Keysight.ModularInstruments.Core.Utility;
using System.Diagnostics.CodeAnalysis;

namespace Keysight.ModularInstruments.Core.Flash
{
    public class FlashStreamWriter : FlashWriterBase
    {
        public FlashStreamWriter(AbstractFlash flash, uint startingBlock, uint numberOfBlocks) :
            base(flash, startingBlock, numberOfBlocks)
        {
        }

        public virtual void Write(byte[] data)
        {
            WriteEnforcing64bitAlignment(data, 0, data.Length);
        }

        /// <summary>
        /// This is only used in calibration driver, which is a 64 byte aligned flash writer,
        /// so there is no need to check 64 bit alignment. 
        /// Limit G200 FlashCalPage size to 64kB, or patch code.
        /// </summary>
        public void Seek(int newWriteAddress)
        {
            // The old flash address is captured before moving, because it identifies the block to
            // lock once the move has been made.
            UInt32 lastRegionAddr = mFMR.NextRegionReadWriteAddr;
            UInt32 lastFlashAddr = mFMR.NextFlashReadWriteAddr;

            if (newWriteAddress < lastRegionAddr)
            {
                throw new InternalApplicationException("Attempt to seek backwards. Moving backwards is not allowed on FlashStreamWriter.");
            }

            mFMR.ValidateRegionAddress((uint)(newWriteAddress));
            bool result = mFMR.SetRegionAddress((uint)(newWriteAddress));

            // The lock happens only when SetRegionAddress returns true; the block left behind is
            // locked, not the one just entered.
            if (result)
            {
                // Lock flash memory block at the previous address.
                mFlash.LockBlockAndWait((int)lastFlashAddr);

            }

        }
    }

    public static class FlashStream_Static
    {
        /// <summary>
        /// A process-wide count, shared by every region and flash, of failed write attempts that
        /// were retried. It is never reset here.
        /// </summary>
        public static int WriteRetryCount
        {
            get;
            set;
        }

        public static void Read(FlashMemRegion mFMR, byte[] buffer, UInt32 bufferOffset, UInt32 numberOfBytes)
        {
            AbstractFlash flash = mFMR.Flash;
            UInt32 nNextFlashReadAddr = mFMR.NextFlashReadWriteAddr;
            UInt32 totalBytesToRead = numberOfBytes;

            // Fix for device G008 MSMT register read fail
            // Update Extended Address register value 
            if (mFMR.Flash.ExtendedAddress != null)
            {
                // Reads set the register to the region's base extended address only. Unlike
                // WriteWithErase, they do not add the segment of the current address.
                mFMR.Flash.ExtendedAddress.Value = mFMR.ExtendedAddress;
            }

            if (flash.SupportsDMA)
            {
                if ((numberOfBytes & 0x7) != 0)
                {
                    // DMA transfers are rounded up to a multiple of 8. For example, 13 bytes
                    // becomes (13+7)&~7 = 16; the padded range is validated and read into a
                    // temporary array, and only the 13 requested bytes are copied out.
                    int newBytesCount = ((int)(numberOfBytes + 0x7) & ~0x7);
                    mFMR.ValidateRegionAddress(mFMR.NextRegionReadWriteAddr + (UInt32)(newBytesCount) - 1);
                    byte[] tempData = new byte[newBytesCount];
                    flash.ReadFlashUsingDMA(tempData, (UInt32)newBytesCount, nNextFlashReadAddr);
                    System.Buffer.BlockCopy(tempData, 0, buffer, (int)bufferOffset, (int)numberOfBytes); //copy only the requested buffer.
                }
                else
                {
                    mFMR.ValidateRegionAddress(mFMR.NextRegionReadWriteAddr + numberOfBytes - 1);
                    if (bufferOffset != 0)
                    {
                        // A nonzero bufferOffset also goes through a temporary array, because the
                        // DMA read fills its destination from index 0.
                        byte[] tempData = new byte[numberOfBytes];
                        flash.ReadFlashUsingDMA(tempData, numberOfBytes, nNextFlashReadAddr);
                        System.Buffer.BlockCopy(tempData, 0, buffer, (int)bufferOffset, (int)numberOfBytes);
                    }
                    else
                    {
                        flash.ReadFlashUsingDMA(buffer, numberOfBytes, nNextFlashReadAddr);
                    }
                }
            }
            else
            {
                UInt32 bufferTraverseIndex = bufferOffset;
                UInt32 ReadBufferSize = flash.FlashBufSize_Bytes;
                // Non-DMA reads move through the flash buffer one FlashBufSize_Bytes chunk at a
                // time. For example, 5000 bytes with a 2048-byte buffer is read as 2048, 2048 and
                // then 904.
                while (numberOfBytes > ReadBufferSize)
                {
                    flash.ReadFlashBuf(buffer, bufferTraverseIndex, ReadBufferSize, nNextFlashReadAddr);
                    bufferTraverseIndex += ReadBufferSize;
                    nNextFlashReadAddr += ReadBufferSize;
                    numberOfBytes -= ReadBufferSize;
                }
                if (numberOfBytes > 0)
                {
                    flash.ReadFlashBuf(buffer, bufferTraverseIndex, numberOfBytes, nNextFlashReadAddr);
                }
            }

            // The region advances by the originally requested count, not the 8-byte padded DMA
            // count.
            mFMR.IncNextRegionReadWriteAddress(totalBytesToRead);
        }

        /// <summary>
        /// 1. The confusingly-named "numBytes" param (which represents index in data to write) has been renamed to arrayIndex.
        /// 2. Additional error checking.
        /// </summary>
        /// <param name="data"></param>
        /// <param name="arrayIndex">Index in array to write to Flash</param>
        /// <param name="numBytes">number of bytes to write.</param>
        public static void WriteEnforcing64bitAlignment(
            FlashMemRegion mFMR, byte[] data, int arrayIndex, int numBytes)
        {
            AbstractFlash flash = mFMR.Flash;

            UInt32 nextBlockAddr = mFMR.nextBlockAddr;

            // The whole range is validated up front, so an overrunning write fails before anything
            // is erased or written.
            mFMR.ValidateRegionAddress((UInt32)(mFMR.NextRegionReadWriteAddr + numBytes - 1));

            // For writes to non-extended flash, this amounts to an equivalent
            // operation to mFlash.FlashCmdStartAddr = mFMR.NextFlashReadWriteAddr;
            mFMR.SetCmdStartAddr();

            // Next check whether the start of writing is 64 bit aligned, and if not,
            // then write up to the 64 bit alignment.
            int bytesTo64BitAlign = (int)(mFMR.NextRegionReadWriteAddr & 0x3F);
            // The masked value is the start address's offset within a 64-byte (0x40) boundary. For
            // example, at region address 0x1234 the offset is 0x34, so first min(0x40-0x34,
            // numBytes) = 12 bytes are written to reach the boundary.
            if (bytesTo64BitAlign != 0)
            {
                //Verify 64 bit alignment is possible.
                flash.Verify32BitAlignment((UInt32)(bytesTo64BitAlign));

                int bytesWritten;
                int bytesToBeWritten = Math.Min(0x40 - bytesTo64BitAlign, numBytes);

                byte[] newData = data;
                // When the whole array is shorter than the head write, the data is copied from
                // index 0 into a zero-filled array of the head size, so the head write reads
                // padding instead of running past the array.
                if (data.Length < bytesToBeWritten)
                {
                    newData = new byte[bytesToBeWritten];
                    System.Buffer.BlockCopy(data, 0, newData, 0, data.Length);
                }
                bytesWritten = WriteWithErase(mFMR, newData, arrayIndex, bytesToBeWritten);

                arrayIndex += bytesWritten;
                numBytes -= bytesWritten;
            }

            int maxBytesPerWrite = (int)flash.FlashBufSize_Bytes;
            while (numBytes > maxBytesPerWrite)
            {
                // Each step advances by the count WriteWithErase returns, which can be smaller
                // than requested when a write is clipped at a block boundary, so the loop keeps
                // going until the remainder fits in one buffer.
                int bytesWritten = WriteWithErase(mFMR, data, arrayIndex, maxBytesPerWrite);
                arrayIndex += bytesWritten;
                numBytes -= bytesWritten;
            }
            if (numBytes > 0)
            {
                int bytesWritten = WriteWithErase(mFMR, data, arrayIndex, numBytes);
                arrayIndex += bytesWritten;
                numBytes -= bytesWritten;
            }
        }

        public static int WriteWithErase(FlashMemRegion fmr, byte[] data, int arrayStartIndex, int numBytes)
        {
            AbstractFlash flash = fmr.Flash;
            UInt32 nWriteAddr = fmr.NextFlashReadWriteAddr;
            UInt32 nNextBlockAddr = fmr.nextBlockAddr;

            // Fix for device G008 MSMT register read fail
            // Update Extended Address register value 
            if (fmr.Flash.ExtendedAddress != null)
            {
                int extendedAddress = fmr.ExtendedAddress;
                UInt32 nWriteAddrExtended = nWriteAddr & flash.ExtendedAddressMask;
                if (nWriteAddrExtended != 0)
                {
                    // Masked high address bits are divided by the segment size, ~mask+1, and added
                    // to the region's base. For example, with a mask of 0xFC000000 the segment is
                    // 0x04000000, and address 0x08000010 adds 2.
                    extendedAddress += (int)(nWriteAddrExtended / (~flash.ExtendedAddressMask + 1));
                }
                fmr.Flash.ExtendedAddress.Value = extendedAddress;
            }

            // The flag is consumed here: the block is erased once, at its first write, and
            // recorded as erased.
            if (fmr.bEraseBeforeWrite)
            {
                flash.EraseFlashBlockAndWait((int)nWriteAddr, false);
                fmr.bEraseBeforeWrite = false;
                fmr.bBlockIsErased[fmr.currentBlockNum] = true;
            }

            // Avoid spilling over to next block.
            // Larger requests will be broken to smaller request layer above. 
            if (nNextBlockAddr + numBytes > fmr.blockSize)
            {
                // The write is clamped so it does not spill into the next block. For example, with
                // a block size of 0x20000, a block offset of 0x1FFF0 and 0x40 bytes requested,
                // only 0x10 bytes are written and returned.
                numBytes = (int)(fmr.blockSize - nNextBlockAddr);
            }

            bool verifyFailed = true;
            // Up to 10 attempts are made; each failed verification increments WriteRetryCount, and
            // only a failure on all 10 throws.
            for (int i = 0; i < 10; i++)
            {
                if (flash.WriteFlashBuf(data, arrayStartIndex, numBytes, nWriteAddr))
                {
                    verifyFailed = false;
                    break;
                }
                WriteRetryCount++;
            }
            if(verifyFailed)
            {
                throw new InternalApplicationException("Flash update verify failed. DO NOT CYCLE POWER. Retry or contact support.");
            }

            // The block just written is locked only when the address increment returns true.
            if (fmr.IncNextRegionReadWriteAddress(((UInt32)(numBytes))))
            {
                // Lock flash memory block at the current address.
                flash.LockBlockAndWait((int)nWriteAddr);
            }



            // Returns the possibly clamped count, which callers use to advance arrayIndex and
            // reduce numBytes.
            return numBytes;

        }
    }

    public class FlashWriter : FlashStreamWriter
    {
        public FlashWriter(AbstractFlash flash, uint startingBlock, uint numberOfBlocks)
            : base(flash, startingBlock, numberOfBlocks)
        {
        }

        public void Write(uint startAddr_regionBased, byte[] data)
        {
            Write(startAddr_regionBased, data, data.Length);
        }

        public void Write(uint startAddr_regionBased, byte[] data, int numBytes)
        {
            Write(startAddr_regionBased, data, 0, numBytes);
        }

        public void Write(uint startAddr_regionBased, byte[] data, int startIndex, int numBytes)
        {
            // Unlike FlashStreamWriter.Seek, this sets the address directly with no backward-move
            // check and no block lock, then writes from startIndex.
            mFMR.SetRegionAddress(startAddr_regionBased);
            WriteEnforcing64bitAlignment(data, startIndex, numBytes);
        }
    }
}
