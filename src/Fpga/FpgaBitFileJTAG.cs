/*
 * Configures an FPGA over a SlugJTAG link instead of writing to flash. InitializeDelegate starts
 * the configuration, each data array goes to BitArrayWrite with its flag, and CleanupDelegate
 * completes the configuration.
 */
using System;
using System.IO;

namespace Keysight.ModularInstruments.Core.Fpga
{
    public class FpgaBitFileJTAG : AbstractFpgaBitFile
    {
        readonly SlugJTAG mSlugJTAG;
        internal FpgaBitFileJTAG (SlugJTAG jtag) : base("Configuring FPGA over JTAG.")
        {
            mSlugJTAG = jtag;
        }

        internal void ConfigFpga (BinaryReader br, BitFileWriteProgressDelegate progressFunc, BitFileWriteFinishedDelegate writeFinishedFunc)
        {
            // Always uses 32-bit endian swapping, whatever the instance's DataSwapping is.
            WriteBitFile(br, DataSwapping.Endian32bitSwap, progressFunc, writeFinishedFunc);
        }

        internal void ConfigFpga (String filePath, BitFileWriteProgressDelegate progressFunc, BitFileWriteFinishedDelegate writeFinishedFunc)
        {
            // Passes true where the base class passes IsFileInfoSupported.
            BinaryReader br = XilinxBitFile.OpenBitFileAsBinaryReader (filePath, true);
            this.ConfigFpga (br, progressFunc, writeFinishedFunc);
        }

        ///<summary>Write BitArray Delegate</summary>        
        public override void WriteBitArrayDelegate (Byte[] bitArray, Boolean bFileIsEmpty)
        {
            // Forwards the flag that the writer supplies with each array, unchanged.
            mSlugJTAG.BitArrayWrite (bitArray, bFileIsEmpty);
        }

        ///<summary>Complete FpgaConfig</summary> 
        public override void CleanupDelegate()
        {
            mSlugJTAG.CompleteFpagConfiguration ();
        }

        /// <summary>
        /// Nothing is stored in flash on this path, so every field is empty and the size is 0.
        /// </summary>
        public override void ReadBitFileInfoFromFlash (uint startingBlock, out String srcFile, 
            out String userId, out String deviceName, out String buildDate, out String buildTime, out int bitStreamSizeInBytes)
        {
            // Flash Is Not Used Therefore Information Not Available
            srcFile = String.Empty;
            userId = String.Empty;
            deviceName = String.Empty;
            buildDate = String.Empty;
            buildTime = String.Empty;
            bitStreamSizeInBytes = 0;
        }

        protected override void WriteBitFile (BinaryReader br, DataSwapping dataSwapping, BitFileWriteProgressDelegate progressFunc, BitFileWriteFinishedDelegate writeFinishedFunc)
        {
            // Starts the JTAG configuration before any data array is sent.
            this.InitializeDelegate();
            XilinxBitFile.WriteBitFileInThread (br, dataSwapping, this.WriteBitArrayDelegate, this.CleanupDelegate, progressFunc, writeFinishedFunc, mDescription);
        }


        public override void InitializeDelegate()
        {
            mSlugJTAG.InitalizeFpgaConfig();
        }
    }
}
