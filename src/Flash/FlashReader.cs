using System;

namespace Keysight.ModularInstruments.Core.Flash
{
    /// <summary>
    /// Inherited class providing a reader of a region in flash.
    /// </summary>
    public class FlashReader : FlashReaderWriterBase
    {
        /// <summary>Initializes a new instance of the FlashReader class.</summary>
        /// <param name="flash"> Flash instance. </param>
        /// <param name="startingBlock"> Staring block number. </param>
        /// <param name="numberOfBlocks"> Number of block to read from, from the starting block. </param>
        public FlashReader(AbstractFlash flash, 
                           uint startingBlock, 
                           uint numberOfBlocks) : this(flash, startingBlock, numberOfBlocks, 0)
        {
        }

        /// <summary>Initializes a new instance of the FlashReader class.</summary>
        /// <param name="flash"> Flash instance. </param>
        /// <param name="startingBlock"> Staring block number. </param>
        /// <param name="numberOfBlocks"> Number of block to read from, from the starting block. </param>
        /// <param name="extendedAddress"> Bank select to use. </param>
        public FlashReader(AbstractFlash flash,
                           uint startingBlock,
                           uint numberOfBlocks,
                           int extendedAddress)
            : base(flash, startingBlock, numberOfBlocks, extendedAddress)
        {
        }

        /// <summary>
        /// This methods seeks the provided address.
        /// </summary>
        /// <param name="newAddr_regionBased">New address to seek</param>
        public void Seek(uint newAddr_regionBased)
        {
            mFMR.SetRegionAddress(newAddr_regionBased);
        }

        /// <summary>
        /// This method reads from flash and returns the vals in the method's argument.
        /// </summary>
        /// <param name="startAddr_regionBased">Starting region based address to start reading from in Flash.</param>
        /// <param name="numberOfBytes">Number of bytes to read.</param>
        /// <param name="dataRead">Byte array of read out data.  Length of array based on number of bytes.</param>
        public void Read(uint startAddr_regionBased, uint numberOfBytes, out byte[] dataRead)
        {
            dataRead = Read(startAddr_regionBased, numberOfBytes);
        }

        /// <summary>
        /// This method reads from flash and returns the vals in the method's argument.
        /// </summary>
        /// <param name="numberOfBytes">Number of bytes to read.</param>
        /// <param name="dataRead">Byte array of read out data. Length of array based on number of bytes.</param>
        public void Read(uint numberOfBytes, out byte[] dataRead)
        {
            uint startAddr_regionBased = mFMR.NextRegionReadWriteAddr;
            dataRead = Read(startAddr_regionBased, numberOfBytes);
        }

        /// <summary>
        /// This method reads from the flash array and returns this data.
        /// The actual read of flash is performed by the ReadBuf method.
        /// </summary>
        /// <param name="startAddr_regionBased">Starting region based address to start reading from in Flash.</param>
        /// <param name="numberOfBytes">Number of bytes to read.</param>
        /// <returns>Read out data as byte array.</returns>
        public byte[] Read(uint startAddr_regionBased, uint numberOfBytes)
        {
            // The last byte of the read, start plus count minus 1, must lie in the region. With a
            // count of zero, the uint subtraction wraps when the start is 0.
            mFMR.ValidateRegionAddress(startAddr_regionBased + numberOfBytes - 1);
            uint startAddr = mFMR.GetFlashAbsoluteAddress(startAddr_regionBased);

            // return data
            byte[] val = new byte[numberOfBytes];
            uint totalBytes = numberOfBytes;

            uint i = 0;
            uint flashBufSize = mFlash.FlashBufSize_Bytes;
            // The loop uses a strict >, so an exact multiple of the buffer size leaves one full
            // chunk for the final call. For example, 2500 bytes with a 1024-byte buffer reads
            // 1024, 1024 and then 452.
            while (numberOfBytes > flashBufSize)
            {
                ReadFlashBuf(val, i, flashBufSize, startAddr);
                i += flashBufSize;
                startAddr += flashBufSize;
                numberOfBytes -= flashBufSize;
            }

            if (numberOfBytes > 0)
            {
                ReadFlashBuf(val, i, numberOfBytes, startAddr);
            }

            // The region pointer moves only after every chunk has been read, so a read that throws
            // leaves the pointer where it was.
            mFMR.IncNextRegionReadWriteAddress(totalBytes);

            return val;
        }

        #region PrivateHelpers
        /// <summary>
        /// Helper private method which is used to actually read the flash at the specificed address.
        /// </summary>
        /// <param name="buffer"> The byte to read into. </param>
        /// <param name="index"> The index to read into. </param>
        /// <param name="numBytesToRead"> The number of bytes to read. </param>
        /// <param name="addressInFlashToReadFrom"> The address within the flash to read from. </param>
        private void ReadFlashBuf(byte[] buffer,
                                  uint index,
                                  uint numBytesToRead,
                                  uint addressInFlashToReadFrom)
        {
            if (mFlash.ExtendedAddress != null)
            {
                // calculate extended address by adding block number and "byte" bank
                int extendedAddress = mFMR.ExtendedAddress;
                // The masked high address bits choose a bank. (~mask)+1 is the size of one bank,
                // so the division gives the bank count added to the region's base extended
                // address.
                uint bank = addressInFlashToReadFrom & mFlash.ExtendedAddressMask;
                if (bank != 0)
                {
                    extendedAddress += (int)(bank / ((~mFlash.ExtendedAddressMask)+1) );
                }

                // Write the extended address based on the block number being read)
                mFlash.ExtendedAddress.Value = extendedAddress;
            }
            
            mFlash.ReadFlashBuf(buffer, index, numBytesToRead, addressInFlashToReadFrom);
        }
        #endregion
    }
}
