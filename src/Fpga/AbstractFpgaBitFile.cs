using Keysight.ModularInstruments.Core.Flash;
using Keysight.ModularInstruments.Core.Utility;
using System;
using System.IO;

namespace Keysight.ModularInstruments.Core.Fpga
{
    ///<summary>Abstract Base Class for Fpga Programming Files.</summary>
    public abstract class AbstractFpgaBitFile
    {
        #region Constructor

        /// <summary>
        /// FlashStartBlock starts at 0, so reads and writes target block 0 unless a caller sets it.
        /// </summary>
        protected AbstractFpgaBitFile (string WriteOperationDescription)
        {
            this.mDescription = WriteOperationDescription;
            this.FlashStartBlock = 0;
        }
        #endregion


        protected readonly String mDescription;
        protected AbstractFlash mFlash;
        protected DataSwapping mDataSwapping;
        protected FlashWriter mFlashWriter;
        /// <summary>
        /// Set only by the WriteBitFileToFlash overloads that take a FlashWriter, so
        /// InitializeDelegate keeps that writer instead of building one.
        /// </summary>
        protected bool mUseUserSuppliedFMR;    // If we are using user suppled FlashMemoryRange

        #region Properties

        public String Description { get { return mDescription; } }

        ///<summary>Specifies The Flash Memory These Files Are Written To</summary>
        public AbstractFlash Flash { get { return mFlash; } }

        ///<summary>This FpFpga File Supports Retreiving File Information From Flash</summary>
        public virtual bool IsFileInfoSupported { get { return true; } }
        ///<summary>File Extension for this type of FPGA image</summary>
        public virtual string FileExtension { get { return "bit"; } }

        ///<summary>A Flash Memory May Be Partitionen Into Multiple Blocks. This Property Indicates The
        ///Starting (Flash) Block Index For This FPGA Programming File</summary>
        public uint FlashStartBlock { get; set; }

        /// <summary>
        /// The base class always starts at block 0; dual-boot subclasses override this to choose
        /// the factory or application image.
        /// </summary>
        public virtual uint StartBlockForProgramFpga(IModuleService service) { return 0; }
        #endregion

        ///<summary>Implenment this Method to Initialize a Operation, For Example,
        ///Initalize FpgaConfig For FPGA Configuration, Or Open Flash Memory In Write Only Mode</summary>
        public abstract void  InitializeDelegate();
        ///<summary>Write BitArray Delegate.</summary>       
        public abstract void WriteBitArrayDelegate(Byte[] bitArray, Boolean bLastBitArray);
        ///<summary>After Writing . bit file, do any cleanup, for example, complete JTAG operation
        ///or close Flash.</summary>
        public abstract void  CleanupDelegate();

        ///<summary>Return Bitfile Inforamation From Flash</summary>   
        public abstract void ReadBitFileInfoFromFlash(uint startingBlock, out string srcFile, 
            out string userId, out string deviceName, out string buildDate, out string buildTime, out int bitStreamSizeInBytes);

        public bool IsDualBootSupported { get; protected set; }

        /// <summary>
        /// Subclasses own the whole write: initialize, stream the chunks, then clean up and report
        /// completion.
        /// </summary>
        protected abstract void WriteBitFile (BinaryReader br, DataSwapping dataSwapping, BitFileWriteProgressDelegate progressFunc, BitFileWriteFinishedDelegate writeFinishedFunc);

        /// <summary>Return Bit File Information From Flash. Assumes Information Located Starting FlashStartBlock.</summary>
        public void ReadBitFileInfoFromFlash(out String srcFile, out String userId, out String deviceName, out String buildDate, out String buildTime, out int bitStreamSizeInBytes)
        {
            ReadBitFileInfoFromFlash(FlashStartBlock, out srcFile, out userId, out deviceName, out buildDate, out buildTime, out bitStreamSizeInBytes);
        }

        ///<summary>Return Bit File Information From Flash. Assumes Information Located Starting FlashStartBlock.</summary>
        public void ReadBitFileInfoFromFlash(out String buildDate, out String buildTime)
        {
            String srcFile, userId, deviceName;
            int bitStreamSizeInBytes;
            ReadBitFileInfoFromFlash(FlashStartBlock, out srcFile, out userId, out deviceName, out buildDate, out buildTime, out bitStreamSizeInBytes);
        }

        public DataSwapping DataSwapping { get { return mDataSwapping; } }

        public void WriteBitFileToFlash (String filePath, BitFileWriteProgressDelegate progressFunc, BitFileWriteFinishedDelegate writeFinishedFunc)
        {
            this.WriteBitFile (filePath, mDataSwapping, progressFunc, writeFinishedFunc);
        }

        public void WriteBitFileToFlash (BinaryReader br, BitFileWriteProgressDelegate progressFunc, BitFileWriteFinishedDelegate writeFinishedFunc)
        {
            this.WriteBitFile (br, mDataSwapping, progressFunc, writeFinishedFunc);
        }

        /// <summary>Write Bit File Data To Flash.</summary>
        protected virtual void WriteBitFile (String filePath, DataSwapping dataSwapping, BitFileWriteProgressDelegate progressFunc, BitFileWriteFinishedDelegate writeFinishedFunc)
        {
            // IsFileInfoSupported tells the opener whether the file carries header information;
            // raw images report false.
            BinaryReader br = XilinxBitFile.OpenBitFileAsBinaryReader (filePath, this.IsFileInfoSupported);
            WriteBitFile (br, dataSwapping, progressFunc, writeFinishedFunc);
        }

        /// <summary>Sets the value for mFlashWriter. Write Bit File Data To Flash. Flash Is Configured
        /// Prior Calling This Function AND Closed After This Function Returns.</summary>
        /// <param name="br">BinaryReader</param>
        /// <param name="fw">FlashWriter</param>
        /// <param name="bitFileWriteProgressFunc">BitFileWriteProgressDelegate Function</param>
        /// <param name="writeFinishedFunc">BitFileWriteFinishedDelegate Function</param>
        public void WriteBitFileToFlash (BinaryReader br, FlashWriter fw, BitFileWriteProgressDelegate bitFileWriteProgressFunc, BitFileWriteFinishedDelegate writeFinishedFunc)
        {
            // Both FlashWriter overloads set the writer and the flag before writing, because
            // InitializeDelegate reads the flag during WriteBitFile.
            mFlashWriter = fw;
            mUseUserSuppliedFMR = true;

            WriteBitFile(br, mDataSwapping, bitFileWriteProgressFunc, writeFinishedFunc);
        }
        /// <summary>Sets the value for mFlashWriter. Write Bit File Data To Flash. Flash Is Configured
        /// Prior Calling This Function AND Closed After This Function Returns.</summary>
        /// <param name="filePath">Bit File Path</param>
        /// <param name="fw">FlashWriter</param>
        /// <param name="progressFunc">BitFileWriteProgressDelegate Function</param>
        /// <param name="writeFinishedFunc">BitFileWriteFinishedDelegate Function</param>
        public void WriteBitFileToFlash (String filePath, FlashWriter fw, BitFileWriteProgressDelegate progressFunc, BitFileWriteFinishedDelegate writeFinishedFunc)
        {
            mFlashWriter = fw;
            mUseUserSuppliedFMR = true;

            WriteBitFile(filePath, mDataSwapping, progressFunc, writeFinishedFunc);
        }

        ///<summary>Swap Bytes Or Reverse Bits Of The Data Array In Place, Starting At startIndex.</summary>
        public static void DataSwap (byte[] dataArray, int startIndex, DataSwapping dataSwapping)
        {
            // One-element buffer used as the Buffer.BlockCopy target, so each 16-bit value is read
            // in machine byte order.
            short[] shortValue = new short[1];
            int index = startIndex;
            int endIndex = dataArray.Length;
            // Only the bytes from startIndex to the end are reordered, so the length checks apply
            // to that span, not to the whole array.
            int byteCount = endIndex - index;
            byte temp;

            switch (dataSwapping)
            {
            case DataSwapping.None:
                break;

            case DataSwapping.BitReversing8Bits:
                for (; index < endIndex; index++)
                {
                    dataArray[index] = BitReverse.ReverseBits(dataArray[index]);
                }
                break;

            case DataSwapping.BitReversing16Bits:
                // An odd span throws before any byte has been changed, so the array is left
                // untouched.
                if ((byteCount & 1) != 0)
                    throw new ApplicationException("expecting even number of bytes for bit reversing");
                for (; index < endIndex; index += 2)
                {
                    Buffer.BlockCopy(dataArray, index, shortValue, 0, 2);
                    shortValue[0] = BitReverse.ReverseBits(shortValue[0]);
                    Buffer.BlockCopy(shortValue, 0, dataArray, index, 2);
                }
                break;

            case DataSwapping.BitReversing32Bits:
                // A span that is even but not a multiple of 4 is accepted: the final two bytes are
                // handled as a 16-bit pair after the loop. For example, 10 bytes from index 0 give
                // words at 0 and 4 and a tail pair at 8 and 9.
                if ((byteCount & 3) != 0)
                {
                    if ((byteCount & 1) != 0)
                        throw new ApplicationException("expecting bytes evenly divisible by 2.");
                    endIndex -= 2;
                }
                for (; index < endIndex; index += 4)
                {
                    // Reversing the bits of a 32-bit word is the same as mirroring its byte order
                    // and reversing the bits in each byte.
                    temp = dataArray[index];
                    dataArray[index] = BitReverse.ReverseBits(dataArray[index + 3]);
                    dataArray[index + 3] = BitReverse.ReverseBits(temp);
                    temp = dataArray[index + 1];
                    dataArray[index + 1] = BitReverse.ReverseBits(dataArray[index + 2]);
                    dataArray[index + 2] = BitReverse.ReverseBits(temp);
                }
                // The tail pair exists only when endIndex was shortened above.
                if (endIndex != dataArray.Length)
                {
                    temp = dataArray[endIndex];
                    dataArray[endIndex] = BitReverse.ReverseBits(dataArray[endIndex + 1]);
                    dataArray[endIndex + 1] = BitReverse.ReverseBits(temp);
                }
                break;

            case DataSwapping.Endian16bitSwap:
                if ((byteCount & 1) != 0)
                    throw new ApplicationException("expecting bytes evenly divisible by 2.");
                for (; index < endIndex; index += 2)
                {
                    temp = dataArray[index];
                    dataArray[index] = dataArray[index + 1];
                    dataArray[index + 1] = temp;
                }
                break;

            case DataSwapping.Endian32bitSwap:
                if ((byteCount & 3) != 0)
                {
                    if ((byteCount & 1) != 0)
                        throw new ApplicationException("expecting bytes evenly divisible by 2.");
                    // Same tail handling as the 32-bit bit reversal: a leftover pair of bytes is
                    // swapped as 16 bits.
                    endIndex -= 2;
                }
                for (; index < endIndex; index += 4)
                {
                    temp = dataArray[index];
                    dataArray[index] = dataArray[index + 3];
                    dataArray[index + 3] = temp;
                    temp = dataArray[index + 1];
                    dataArray[index + 1] = dataArray[index + 2];
                    dataArray[index + 2] = temp;
                }
                if (endIndex != dataArray.Length)
                {
                    temp = dataArray[endIndex];
                    dataArray[endIndex] = dataArray[endIndex + 1];
                    dataArray[endIndex + 1] = temp;
                }
                break;

            default:
                // Any value without a case throws, so every DataSwapping member must have a case
                // here.
                throw new ApplicationException("undefined data swapping");
            }
        }
    }
}
