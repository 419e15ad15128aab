using System.Threading;

using Keysight.ModularInstruments.Core.Register;
using Keysight.ModularInstruments.Core.Utility;
using System;

namespace Keysight.ModularInstruments.Core.Flash
{
    /// <summary>
    /// Flash driver that sends commands through a command register and a byte address register,
    /// with a length register and an optional DMA target bit.
    /// </summary>
    public class NumonyxFlash : AbstractFlash
    {
        public NumonyxFlash(UInt32 flashSizeInBytes, UInt32 blockSize1, UInt32 numBlocks1, UInt32 blockSize2, UInt32 numBlocks2) 
            : base(flashSizeInBytes, blockSize1, numBlocks1, blockSize2, numBlocks2)
        {

        }

        public NumonyxFlash(UInt32 flashSizeInBytes, UInt32 blockSize1, UInt32 numBlocks1, UInt32 blockSize2, UInt32 numBlocks2, 
            IBitField flashError, bool flashSupportsDma, IBitField flashBusyBF, IBitField flashCmd, IBitField flashByteAddr, IBitField flashRdDestDma, Reg32 flashLength, Buffer32 flashBuf, Buffer32 flashDmaBuf) 
            : base(flashSizeInBytes, blockSize1, numBlocks1, blockSize2, numBlocks2, flashBuf, flashBusyBF, flashError, flashDmaBuf, flashSupportsDma)
        {
                       
            // For _Rev3 roms, there was only one command register, but byte address 
            // registers were introduced at the same time. Here is new code, which supercedes
            // the previous partial obsoleted code. 

            FlashLenReg = flashLength;
            FlashCommand = flashCmd;
            FlashByteAddr = flashByteAddr;
            FlashRdDestDma = flashRdDestDma;
        }



        public IBitField FlashCommand { get; set; }

        public IBitField FlashByteAddr { get; set; }

        public IBitField FlashRdDestDma { get; set; }

        public  Reg32 FlashLenReg { get; set; }

        private enum FlashCmd
        {// for the FlashCmd register, similar to the Flash writer core.
            ReadDataToBuf = 0x1, // c1hex
            WriteDataFromBuf = 0x2, // c2hex
            BlockErase = 0x3,  // c3hex
            BlockLock = 0x4,  //c4hex
            BlockUnLock = 0x5,  // c5 hex
            ReadDeviceIDReg = 0x6,  // c6 hex
        };
        
        /// <summary>
        /// Reads one 16-bit device ID word at byte address IdCode. The extended address is set to
        /// segment 0 first, so the read is taken from that segment.
        /// </summary>
        private void ReadDeviceIDInfo(int IdCode, out int data)
        {
            // Fix for device G008 MSMT register read fail
            // Update Extended Address register value 
            if (ExtendedAddress != null)
            {
                // ExtendedAddress always refer to a 4MB segment which contains firmware ROM

                ExtendedAddress.Value = 0;
            }

            // according to the Numonyx data sheet:
            //Byte# Data
            //0000h M0h
            //0001h I0h
            //0002h Don’t care
            //0003h Don’t care 
            //0004h Don’t care 
            //0005h 17h
            //0006h 88h
            //0014h PLDI code  (programming region size)
            //0015h PLDI code

            FlashByteAddr.Value = IdCode;

            FlashCommand.Write((Int32)FlashCmd.ReadDeviceIDReg);

            PollingDelayLoop(
                    sleepDelay_mS: 0
                   , maxDelay_mS: ReadUniqueIdTimeout
                   , exceptionString: "Flash Device ID Read Timeout"
                   , sleepArrayTimes: null);

            Int32[] flashIdData = FlashBuffer.Read(1);
            data = flashIdData[0];
            // Only the low 16 bits of the buffer word are kept.
            data &= 0xFFFF;
        }

        public override void UniqueFlashID(out UInt64 id)
        {
            
          
            UInt64 rv;

            // according to the Numonyx data sheet:
            //Byte# Data
            //0000h M0h
            //0001h I0h
            //0002h Don’t care
            //0003h Don’t care 
            //0004h Don’t care 
            //0005h 17h
            //0006h 88h
            //0014h PLDI code  (programming region size)
            //0015h PLDI code
            

            // Per the flash vendor, the device ID 
            // is 24 alphanumeric characters stored at the following byte addressed locations within Memory Bank 4's 4MB segment.
            // These also correspond to 16-bit words in the 4MB segment.
            //Thus we are told to read:
            // a) 0000 : read and ignore
            // b) 0002 and 0003: read and ignore
            // c) 0004 - 0015.
            // d) It is unclear at what address we should start from for future Flash parts.

            // acutally reading 0004 thru 0011 gave us the dat.
            int[] flashIdDataArray = new int[5];
            // Zeros the first five buffer words before the ID read, so that words the read does
            // not fill come back as zero.
            FlashBuffer.Write(flashIdDataArray); 

            ReadDeviceIDInfo(0, out flashIdDataArray[0]);
            flashIdDataArray = FlashBuffer.Read(flashIdDataArray.Length);
            
            // Words 1 to 4 all zero counts as a missing ID; in that case four 16-bit words from
            // 0x0102 are read instead.
            bool check4NullID = true;
            for (int i = 1; i < flashIdDataArray.Length; i++)
            {
                if (flashIdDataArray[i] != 0)
                {
                    check4NullID = false;
                    break;
                }
            }

            if (check4NullID)
            {
                int SerialNumberAddr = 0x0102;

                for (int i = 0; i < 4; i++)
                {
                    ReadDeviceIDInfo(SerialNumberAddr, out flashIdDataArray[i]);
                    SerialNumberAddr += 0x2;
                }

                // The four 16-bit words are packed high to low, with the word from 0x0102 in the
                // top 16 bits.
                rv = (UInt64)flashIdDataArray[0] << 48;
                UInt64 temp = ((UInt64)flashIdDataArray[1]) << 32;
                rv |= temp;
                rv |= ((UInt64)flashIdDataArray[2]) << 16;
                rv |= (UInt64)flashIdDataArray[3];
            }
            else
            {
                rv = 0;
                // Otherwise the ID is the last two 32-bit buffer words, with index 3 in the high
                // half.
                for (int i = flashIdDataArray.Length - 2; i < flashIdDataArray.Length; i++)
                {
                    rv = (rv << 32) + (UInt32)flashIdDataArray[i];
                }
            }
            id = rv;
        }

        protected override void UnLockBlock(int addressInBlock)
        {
            //writes 0x05
            FlashByteAddr.Value = addressInBlock;
            FlashCommand.Write((Int32)FlashCmd.BlockUnLock);
        }

        protected override void LockBlock(int addressInBlock)
        {
            FlashByteAddr.Value = addressInBlock;
            FlashCommand.Write((Int32)FlashCmd.BlockLock);
        }

        protected override void EraseBlock(int addressInBlock)
        {
            FlashByteAddr.Value = addressInBlock;
            FlashCommand.Write((Int32)FlashCmd.BlockErase);
        }

        protected override void InitiateFlashWrite(int numBytesToWrite, int startingFlashAddr)
        {
            // -1 here is not a programming error, it's on purpose, because this is expected.
            FlashLenReg.Value = numBytesToWrite - 1;
            FlashLenReg.Apply(false);
            FlashByteAddr.Value = startingFlashAddr;
            FlashCommand.Write((Int32)FlashCmd.WriteDataFromBuf);
            
        }

        protected override void InitiateFlashBufferRead(int numBytesToRead, int nextFlashAddr)
        {
            InitiateFlashRead(numBytesToRead, nextFlashAddr, 0);
        }

        protected override void InitiateFlashDmaRead(int numBytesToRead, int nextFlashAddr)
        {
            // DMA reads are rounded up to whole 8-byte units, for example 13 becomes 16.
            numBytesToRead = (numBytesToRead + 7) & ~7; // round up to 64 bit granularity.
            InitiateFlashRead(numBytesToRead, nextFlashAddr, 1);
        }

        private void InitiateFlashRead(int numBytesToRead, int nextFlashAddr, int useDMA)
        {
             // -1 here is not a programming error, it's on purpose, because this is expected.
            FlashLenReg.Value = numBytesToRead - 1;
            FlashLenReg.Apply(false);
            FlashByteAddr.Value = nextFlashAddr;            
            // Devices without the DMA target bit skip it, so their reads always go to the buffer.
            if (FlashRdDestDma != null)
            {
                FlashRdDestDma.Value = useDMA;
            }


            FlashCommand.Write((Int32)FlashCmd.ReadDataToBuf);
        }

       
    }
}
