/*
 * Writes a bit file into a range of flash blocks and, on parts that support dual boot, finds the
 * flash block that holds the image to program or the image that is active now. A write runs
 * InitializeDelegate first. That builds a FlashWriter over FlashStartBlock and the block count,
 * unless the caller supplied one. Then XilinxBitFile.WriteBitFileInThread is given
 * WriteBitArrayDelegate and CleanupDelegate. Dual boot is detected by comparing the first flash
 * bytes with DualBootHeader under DualBootMask. The factory or application block is then picked
 * from module service settings or from the IsFactoryImage bit field.
 */
using Keysight.ModularInstruments.Core.Flash;
using Keysight.ModularInstruments.Core.Register;
using Keysight.ModularInstruments.Core.Utility;
using System;
using System.IO;

namespace Keysight.ModularInstruments.Core.Fpga
{
    public class FpgaBitFileFlash : AbstractFpgaBitFile
    {
        /// <summary>
        /// Block count passed, together with FlashStartBlock, to each FlashWriter that
        /// InitializeDelegate creates.
        /// </summary>
        readonly uint mFlashBlocksForBitFile;  // Flash blocks needed for bit file

        /// <summary>
        /// Creates a flash target without dual boot; the chained constructor still installs the
        /// default header and mask.
        /// </summary>
        internal FpgaBitFileFlash(AbstractFlash flash, uint blocksUsedByBitFile, DataSwapping swapping) : this(flash, blocksUsedByBitFile, swapping, false)
        {
        }

        /// <summary>
        /// Bytes expected at the start of flash, compared after data swapping; 56 bytes, the same
        /// length as the default mask.
        /// </summary>
        readonly byte[] mDefaultDualBootHeader = new byte[]
        {
            0xFF, 0xFF, 0xFF, 0xFF, 0xAA, 0x99, 0x55, 0x66,                 // sync header for 32 bit transfer
            0x31, 0xE1, 0xFF, 0xFF, 0x32, 0x61, 0x00, 0x00,
            0x32, 0x81, 0x03, 0x4C, 0x32, 0xA1, 0x00, 0x00,
            0x32, 0xC1, 0x03, 0x04, 0x32, 0xE1, 0x00, 0x00,
            0x30, 0xA1, 0x00, 0x00, 0x33, 0x01, 0x21, 0x00,
            0x32, 0x01, 0x00, 0x1F, 0x30, 0xA1, 0x00, 0x0E,
            0x20, 0x00, 0x20, 0x00, 0x20, 0x00, 0x20, 0x00,
        };

        /// <summary>
        /// A 0x00 mask byte makes that position ignored in the header comparison, and 0xFF requires
        /// an exact match.
        /// </summary>
        readonly byte[] mDefaultDualBootMask = new byte[]
        {
            0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF,                 // sync header for 32 bit transfer
            0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0x00, 0x00,
            0xFF, 0xFF, 0xFF, 0x00, 0xFF, 0xFF, 0x00, 0x00,
            0xFF, 0xFF, 0xFF, 0x00, 0xFF, 0xFF, 0xFF, 0xFF,
            0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF,
            0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF,
            0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF,
        };

        internal FpgaBitFileFlash (AbstractFlash flash, uint blocksUsedByBitFile, DataSwapping swapping, bool isDualBootSupported) : base ("Writing .bit file to Flash.")
        {
            mFlash = flash;
            mFlashBlocksForBitFile = blocksUsedByBitFile;
            mDataSwapping = swapping;
            IsDualBootSupported = isDualBootSupported;

            // These defaults can be replaced later through the DualBootHeader and DualBootMask
            // properties.
            DualBootHeader = mDefaultDualBootHeader;
            DualBootMask = mDefaultDualBootMask;
        }

        
        ///<summary>Write BitArray Delegate</summary>        
        public override void WriteBitArrayDelegate (Byte[] bitArray, Boolean bFileIsEmpty)
        {
            // Uses the writer that InitializeDelegate made or that the caller passed in; the
            // last-array flag is not passed on.
            mFlashWriter.Write (bitArray);
        }

        ///<summary>Close Flash</summary> 
        public override void CleanupDelegate()
        {
            // Clearing the flag means the next write without a caller-supplied FlashWriter gets a
            // fresh writer from InitializeDelegate instead of reusing this one.
            mUseUserSuppliedFMR = false;
        }

        public override void InitializeDelegate()
        {
            // The WriteBitFileToFlash overloads that take a FlashWriter set mFlashWriter and this
            // flag before reaching here, so their writer is kept.
            if (mUseUserSuppliedFMR == false)
            {
                mFlashWriter = new FlashWriter(mFlash, this.FlashStartBlock, mFlashBlocksForBitFile);
            }
        }

        /// <summary>
        /// Returns 0 when dual boot is unsupported, when the service asks to write the header or to
        /// disable dual boot, or when flash lacks the header. Otherwise it returns the factory
        /// block if DualBoot.FactoryImage is set, and the application block if not. A null service
        /// skips the setting checks and gets the application block.
        /// </summary>
        public override uint StartBlockForProgramFpga(IModuleService service)
        {
            if (!IsDualBootSupported)
                return 0;

            if (service!=null)
            {
                bool writeHeader = service.GetValue("DualBoot.WriteHeader").ParseBoolean(false);
                bool disable = service.GetValue("DualBoot.Disable").ParseBoolean(false);
                if (writeHeader || disable)
                    return 0;
            }

            if (!IsDualBootEnabled(service))
                return 0;

            if (service == null)
            {
                return DualBootApplicationImageBlock(service);
            }
            else if (service.GetValue("DualBoot.FactoryImage").ParseBoolean(false)==false)
                return DualBootApplicationImageBlock(service);
            else
                return DualBootFactoryImageBlock(service);
        }

        protected virtual uint StartBlockForActiveFpga(IModuleService service)
        {
            if (IsDualBootSupported && IsDualBootEnabled(service))
            {
                // When IsFactoryImage is unset, the active image is taken to be the application
                // image.
                if (IsFactoryImage != null && IsFactoryImage.Read() != 0)
                { 
                    return DualBootFactoryImageBlock(service);
                }
                else
                    return DualBootApplicationImageBlock(service);
            }
            else
                return 0;
        }

        protected virtual bool IsDualBootEnabled(IModuleService service)
        {
            AbstractFlash flash = this.Flash;
            // Reads 64 bytes from block 0 and applies the configured swap; each swapping mode is
            // its own inverse, so the bytes come back in file order.
            FlashReader fr = new FlashReader(flash, 0, 1, 0);
            byte[] data = fr.Read(0, 64);
            if (mDataSwapping != DataSwapping.None)
                AbstractFpgaBitFile.DataSwap(data, 0, mDataSwapping);

            // Only the shortest of the three arrays is compared, which is 56 bytes with the
            // defaults; an empty header or mask compares nothing, and the method returns true.
            int cmp = Math.Min(data.Length, Math.Min(DualBootHeader.Length, DualBootMask.Length));
            for (int i = 0; i < cmp; i++)
            {
                byte dmask = DualBootMask[i];
                if ((data[i] & dmask) != (DualBootHeader[i] & dmask))
                    return false;
            }

            return true;
        }

        protected virtual uint DualBootFactoryImageBlock(IModuleService service)
        {
            // Integer division; with 65536-byte blocks this is block 4, and a size that does not
            // divide evenly rounds down.
            return 262144 / Flash.Block1Size;
        }

        protected virtual uint DualBootApplicationImageBlock(IModuleService service)
        {
            // With 65536-byte blocks: 4980736 / 65536 = block 76.
            return 4980736 / Flash.Block1Size;
        }
        public byte[] DualBootHeader { get; set; }
        public byte[] DualBootMask { get; set; }

        public IBitField IsFactoryImage { get; set; }

        public override void ReadBitFileInfoFromFlash (uint startingBlock, out String srcFile, 
            out String userId, out String deviceName, out String buildDate, out String buildTime, out int bitStreamSizeInBytes)
        {

            // The header read below takes 1024 bytes from one block, so smaller blocks give empty
            // fields and a size of 0.
            if (mFlash.Block1Size < 1024)
            {
                srcFile = "";
                userId = "";
                deviceName = "";
                buildDate = "";
                buildTime = "";
                bitStreamSizeInBytes = 0;
                return;
            }

            // The header is read at the block where the active image starts, found without a
            // module service.
            uint activeStartBlock = this.StartBlockForActiveFpga(null);
            FlashReader flashReader = new FlashReader(mFlash, activeStartBlock, 1);
            byte[] headerArray = flashReader.Read(0, 1024);
            XilinxBitFile.ParseBitFileInfo(headerArray, out srcFile, out userId, out deviceName, out buildDate, out buildTime, out bitStreamSizeInBytes);
        }

        protected override void WriteBitFile (BinaryReader br, DataSwapping dataSwapping, BitFileWriteProgressDelegate progressFunc, BitFileWriteFinishedDelegate writeFinishedFunc)
        {
            // Must run before the write starts, so that mFlashWriter exists when
            // WriteBitArrayDelegate is first called.
            this.InitializeDelegate();
            XilinxBitFile.WriteBitFileInThread (br, dataSwapping, this.WriteBitArrayDelegate, this.CleanupDelegate, progressFunc, writeFinishedFunc, mDescription);
        } // end of WriteBitFile (BinaryReader br, BitFileWriteProgressDelegate progressFunc, BitFileWriteFinishedDelegate writeFinishedFunc)
    }
}
