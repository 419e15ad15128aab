namespace Keysight.ModularInstruments.Core.Flash
{
    using System.Security.Cryptography;

    using Keysight.ModularInstruments.Core.Module;
    using Keysight.ModularInstruments.Core.Register;

    /// <summary>
    /// Inherited class of AbstractFlash. Contains the Atmel flash specific functions and settings.
    /// </summary>
    public class AtmelFlash : AbstractFlash
    {
        private readonly Reg32T<CommonPluginFlashCmdBF> mFlashCmdReg;
        private readonly Reg<int> mFlashLockReg;

        /// <summary>
        /// 8388608 bytes is 32 sectors of 262144 bytes, so the one-block-size constructor maps the
        /// whole chip with no second block size.
        /// </summary>
        private const int AtmelFlashSize = 8388608;
        /// <summary>
        /// 262144 is 2^18, which is why GetSectorLockRegValue shifts by 18 to get the sector
        /// number.
        /// </summary>
        private const int AtmelSectorSize = 262144;
        private const int AtmelNumSectors = 32;

        /// <summary>
        /// The values are command codes written into the Cmd field of the command register, so
        /// their numbers must not be changed.
        /// </summary>
        private enum RfFlashCmd
        {
            SetPageSize1024Bytes = 0x00,
            ReadPageOfData = 0x01,
            WritePageOfData = 0x02,
            ErasePageOfData = 0x03,
            EraseSectorOfData = 0x04,
            SetLockRegister = 0x05,
            ReadDeviceRegisters = 0x06,
            RefreshEntireFlash = 0x07,
        }

        /// <summary>
        /// Initializes a new instance of the AtmelFlash class.
        /// Constructor for Antfarm CommonPlugin.
        /// </summary>
        /// <param name="flashBuffer"> Flash data buffer register.</param>
        /// <param name="flashError">Flash error register.</param>
        /// <param name="flashBusy">Flash busy register.</param>
        /// <param name="flashCommand">Flash operation command register.</param>
        /// <param name="flashLock">Flash block-enable/-lock register.</param>
        public AtmelFlash(
            Buffer32 flashBuffer, 
            IBitField flashError, 
            IBitField flashBusy, 
            Reg32T<CommonPluginFlashCmdBF> flashCommand, 
            Reg<int> flashLock)
            : this(
                AtmelFlashSize,
                AtmelSectorSize,
                AtmelNumSectors,
                0,
                0,
                flashBuffer,
                flashError,
                flashBusy,
                flashCommand,
                flashLock)
        {
        }

        /// <summary>
        /// Initializes a new instance of the AtmelFlash class.
        /// Constructor for Antfarm CommonPlugin.
        /// </summary>
        /// <param name="flashSizeInBytes">Flash size in bytes.</param>
        /// <param name="blockSize1">First block size in bytes.</param>
        /// <param name="numBlocks1">First block count to the total blocks in the flash.</param>
        /// <param name="blockSize2">Second block size in bytes.</param>
        /// <param name="numBlocks2">Second block count to the total blocks in the flash.</param>
        /// <param name="flashBuffer">Flash data buffer register.</param>
        /// <param name="flashError">Flash error register.</param>
        /// <param name="flashBusy">Flash busy register.</param>
        /// <param name="flashCommand">Flash operation command register.</param>
        /// <param name="flashLock">Flash block-enable/-lock register.</param>
        public AtmelFlash(
            uint flashSizeInBytes,
            uint blockSize1,
            uint numBlocks1,
            uint blockSize2,
            uint numBlocks2,
            Buffer32 flashBuffer,
            IBitField flashError,
            IBitField flashBusy,
            Reg32T<CommonPluginFlashCmdBF> flashCommand,
            Reg<int> flashLock)
            : base(
            flashSizeInBytes, 
            blockSize1, 
            numBlocks1, 
            blockSize2, 
            numBlocks2, 
            flashBuffer, 
            flashBusy, 
            flashError, 
            null, 
            false)
        {
            // The base constructor receives null and false here, so every command and lock write
            // goes through these two registers.
            this.mFlashCmdReg = flashCommand;
            this.mFlashLockReg = flashLock;
        }

        internal void SetPageSizeTo1024Bytes()
        {
            // Zero is the SetPageSize1024Bytes command code, written without setting a byte
            // address first.
            this.mFlashCmdReg.Field(CommonPluginFlashCmdBF.Cmd).Write(0);
        }

        internal bool PageSizeIs1024Bytes
        {
            get
            {
                // ByteAddr is assigned before Cmd is written, so the device-register read starts
                // at offset 0x10 when the command fires.
                this.mFlashCmdReg.Field(CommonPluginFlashCmdBF.ByteAddr).Value = 0x10;
                this.mFlashCmdReg.Field(CommonPluginFlashCmdBF.Cmd).Write((int)RfFlashCmd.ReadDeviceRegisters);
                this.PollingDelayLoop(1, this.GeneralOperationTimeout, "Reading Page Size");

                // Only bit 0 of the first buffer word is tested; a set bit reports the 1024-byte
                // page size.
                if ((this.FlashBuffer.Read(1)[0] & 1) == 1)
                {
                    return true;
                }

                return false;
            }
        }

        /// <summary>
        /// Returns a one-hot mask for the sector holding the address. For example, 0x90000 &amp;
        /// -262144 is 0x80000, which shifts down to sector 2 and gives the mask 0b100.
        /// </summary>
        private int GetSectorLockRegValue(int addressInBlock)
        {
            // Because the sector size is a power of two, its negation clears the offset bits
            // inside the sector.
            int sectMask = -AtmelSectorSize;
            int sectorNum = (addressInBlock & sectMask) >> 18;
            int regBit = 1;

            // The shift stays within 32 sectors, so the mask fits the 32-bit lock register; a
            // sector number of 31 yields the sign bit.
            for (int i = 0; i < sectorNum; i++)
            {
                regBit <<= 1;
            }

            return regBit;
        }

        public override void UniqueFlashID(out ulong id)
        {
            int[] uniqueIdVals = new int[4];
            byte[] data = new byte[128];
            ulong id1 = 0;
            ulong id2 = 0;

            // Byte address 8 selects where the device-register read starts within the device
            // registers.
            this.WriteFlashCmd(RfFlashCmd.ReadDeviceRegisters, 8);
            this.PollingDelayLoop(0, ReadUniqueIdTimeout, "Flash Device Unique ID Read Timeout");
            // Thirty-two 32-bit words fill the 128-byte array exactly; the MD5 below hashes only
            // the upper 64 bytes.
            System.Buffer.BlockCopy(this.FlashBuffer.Read(32), 0, data, 0, 128);

            // compute the unique ID
            MD5 hash = MD5.Create();
            byte[] hashValue = hash.ComputeHash(data, 64, 64);
            for (int i = 0; i < 8; i++)
            {
                hashValue[i] ^= hashValue[i + 8];
                uniqueIdVals[i / 2] = (uniqueIdVals[i / 2] << 8) | hashValue[i];
            }

            id1 = (ulong)(uniqueIdVals[0]) << 48;
            id2 = (ulong)(uniqueIdVals[1]) << 32;
            id1 |= id2;
            id1 |= (ulong)(uniqueIdVals[2]) << 16;
            id1 |= (ulong)(uniqueIdVals[3]);
            id = id1;
        }

        protected override void UnLockBlock(int addressInBlock)
        {
            int regVal = this.GetSectorLockRegValue(addressInBlock);
            // The inverted mask clears only this sector's bit and leaves every other sector's bit
            // set.
            this.mFlashLockReg.Write(~regVal);
            this.WriteFlashCmd(RfFlashCmd.SetLockRegister);
        }

        protected override void LockBlock(int addressInBlock)
        {
            // All ones sets every bit, so the write re-locks every sector and not only the one at
            // the given address.
            this.mFlashLockReg.Write(unchecked((int)(0xffffffff))); // locked
            this.WriteFlashCmd(RfFlashCmd.SetLockRegister);
        }

        protected override void InitiateFlashWrite(int numBytesToWrite, int firstFlashAddr)
        {
            // Write one whole page of data to the flash array. 256 bytes or 1024 bytes dependant on the page size setting
            this.WriteFlashCmd(RfFlashCmd.WritePageOfData, firstFlashAddr);
        }

        protected override void InitiateFlashDmaRead(int numBytesToRead, int nextFlashAddr)
        {
            throw new System.NotSupportedException("DMA read is not supported by this flash.");
        }

        protected override void InitiateFlashBufferRead(int numBytesToRead, int firstFlashAddr)
        {
            this.WriteFlashCmd(RfFlashCmd.ReadPageOfData, firstFlashAddr);
        }

        protected override void EraseBlock(int addressInSector)
        {
            this.WriteFlashCmd(RfFlashCmd.EraseSectorOfData, addressInSector);
        }

        private void WriteFlashCmd(RfFlashCmd cmd)
        {
            this.mFlashCmdReg.Field(CommonPluginFlashCmdBF.Cmd).Write((int)cmd);
        }

        private void WriteFlashCmd(RfFlashCmd cmd, int byteAddress)
        {
            // Setting ByteAddr through Value happens before the Cmd write that starts the
            // operation, so the address is already in place when the command fires.
            this.mFlashCmdReg.Field(CommonPluginFlashCmdBF.ByteAddr).Value = byteAddress; // to alleviate latency
            this.WriteFlashCmd(cmd);
        }
    }
}
