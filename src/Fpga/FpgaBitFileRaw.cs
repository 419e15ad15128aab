/*
 * Writes a raw file into a range of flash blocks on a thread-pool thread. WriteBitFile builds a
 * FlashWriter over FlashStartBlock, packs its arguments into WriteBitFileParameters and queues
 * ThreadPoolCallback. That callback runs the static WriteBitFile loop, which reads up to 8192
 * bytes at a time, pads and swaps each chunk, passes it to WriteBitArrayDelegate and reports
 * progress. At the end it closes the reader, calls cleanup and reports the total bytes and the
 * elapsed seconds. Failures reach the caller only through the finished callback.
 */
using Keysight.ModularInstruments.Core.Flash;
using Keysight.ModularInstruments.Core.Utility;
using System;
using System.IO;

namespace Keysight.ModularInstruments.Core.Fpga
{
    public class FpgaBitFileRaw : AbstractFpgaBitFile
    {
        /// <summary>
        /// Block count given to FlashWriter together with FlashStartBlock.
        /// </summary>
        readonly uint mFlashBlocksForBitFile;  // Flash blocks needed for bit file

        public FpgaBitFileRaw (AbstractFlash flash, uint blocksUsedByBitFile, DataSwapping dataSwapping) : base ("Writing raw file to Flash.")
        {
            mFlash = flash;
            mFlashBlocksForBitFile = blocksUsedByBitFile;
            mDataSwapping = dataSwapping;
        }

        /// <summary>
        /// The base class passes this to XilinxBitFile.OpenBitFileAsBinaryReader when it opens a
        /// file path.
        /// </summary>
        public override bool IsFileInfoSupported { get { return false; } }
        public override string FileExtension { get { return "rpd"; } }

		public override void InitializeDelegate()
        {
            // Creates a new FlashWriter at FlashStartBlock on every write.
            mFlashWriter = new FlashWriter(mFlash, this.FlashStartBlock, mFlashBlocksForBitFile);
        }
        ///<summary>Write BitArray Delegate</summary>        
        public override void WriteBitArrayDelegate(byte[] bitArray, bool bLastBitArray)
        {
            mFlashWriter.Write (bitArray);
        }

        ///<summary>Close Flash</summary>
        public override void CleanupDelegate()
        {
        }

        public override void ReadBitFileInfoFromFlash (uint startingBlock, out String srcFile, 
            out String userId, out String deviceName, out String buildDate, out String buildTime, out int bitStreamSizeInBytes)
        {
            // not supported for raw files
            srcFile = String.Empty;
            userId = String.Empty;
            deviceName = String.Empty;
            buildDate = String.Empty;
            buildTime = String.Empty;
            bitStreamSizeInBytes = 0;
        }

        protected override void WriteBitFile (BinaryReader br, DataSwapping dataSwapping, BitFileWriteProgressDelegate progressFunc, BitFileWriteFinishedDelegate writeFinishedFunc)
        {
            // Runs on the calling thread, so the writer exists before the queued work starts.
            this.InitializeDelegate();
            var wbParam = new WriteBitFileParameters (br, dataSwapping, this.WriteBitArrayDelegate, progressFunc, writeFinishedFunc, this.CleanupDelegate, mDescription);
            // Returns at once; completion or failure is reported later through writeFinishedFunc
            // on the pool thread.
            System.Threading.ThreadPool.QueueUserWorkItem (new System.Threading.WaitCallback (ThreadPoolCallback), wbParam);
        }

        /// <summary>
        /// Holds everything the pool thread needs, because QueueUserWorkItem passes only a single
        /// object.
        /// </summary>
        private class WriteBitFileParameters
        {
            internal BinaryReader br;
            internal DataSwapping dataSwapping;
            internal BitArrayWriteDelegate writeBitArray;
            internal BitFileWriteProgressDelegate progressFunc;
            internal BitFileWriteFinishedDelegate writeFinishedFunc;
            internal CleanupDelegate cleanUpFunc;
            internal string description;

            internal WriteBitFileParameters (BinaryReader br, DataSwapping dataSwapping, BitArrayWriteDelegate bitArrayWrite, BitFileWriteProgressDelegate progressFunc, 
                BitFileWriteFinishedDelegate writeFinishedFunc, CleanupDelegate cleanUpFunc, string description)
            {
                this.br = br;
                this.dataSwapping = dataSwapping;
                this.writeBitArray = bitArrayWrite;
                this.progressFunc = progressFunc;
                this.writeFinishedFunc = writeFinishedFunc;
                this.cleanUpFunc = cleanUpFunc;
                this.description = description;
            }
        }

        /// <summary>ThreadPool callback function, perform actual writting of bit file in a a separate thread.</summary>
        private static void ThreadPoolCallback(Object functionParameters)
        {
            WriteBitFileParameters wbParam = (WriteBitFileParameters)functionParameters;

            try
            {
                WriteBitFile(wbParam.br, wbParam.dataSwapping, wbParam.writeBitArray, wbParam.progressFunc, wbParam.writeFinishedFunc, wbParam.cleanUpFunc, wbParam.description);
            }
            catch (Exception ex)
            {
                // Any exception from reading, swapping or writing is reported as 0 bytes in 0
                // seconds, together with the exception.
                wbParam.writeFinishedFunc(0, 0, ex);
            }
        }

        private static void WriteBitFile (BinaryReader br, DataSwapping dataSwapping, 
            BitArrayWriteDelegate writeBitFileByteArray, BitFileWriteProgressDelegate progressFunc, 
            BitFileWriteFinishedDelegate finishedFunc, CleanupDelegate cleanupFunc, string description)
        {
            // A read that returns fewer bytes than this ends the loop.
            const int maxBytesPerWrite = 8192;
            int       bytesRead;
            int       totalBytesRead      = 0;
            bool      bFileIsEmpty        = false;
            long      ticksAtStart            = HiPerfTimer.TimeStamp;

            if (progressFunc != null)
            {
                progressFunc(description, 0, (int) br.BaseStream.Length);
            }

            do
            {
                Byte[] fileData = br.ReadBytes(maxBytesPerWrite);

                int nextChar;
                // PeekChar decodes a character to look ahead; an ArgumentException from bytes that
                // do not decode is taken to mean more data follows.
                try { nextChar = br.PeekChar(); }
                catch (ArgumentException) { nextChar = 1; }
                // -1 means end of stream, so the chunk just read is flagged as the last one.
                if (nextChar == -1) bFileIsEmpty = true;

                bytesRead = fileData.Length;

                // did we read some bytes
                if (bytesRead > 0)
                {
                    switch (dataSwapping)
                    {
                    case DataSwapping.Endian32bitSwap:
                    case DataSwapping.BitReversing32Bits:
                        // Pads with zero bytes up to the swap width so that DataSwap sees whole
                        // words; for example, 8190 bytes become 8192. The padding is written but
                        // not counted.
                        if ((bytesRead & 0x3) != 0)
                            Array.Resize(ref fileData, (bytesRead + 3) & ~0x3);
                        break;
                    case DataSwapping.Endian16bitSwap:
                    case DataSwapping.BitReversing16Bits:
                        if ((bytesRead & 0x1) != 0)
                            Array.Resize(ref fileData, (bytesRead+ 1));
                        break;
                    }
                    DataSwap(fileData, 0, dataSwapping);
                    writeBitFileByteArray(fileData, bFileIsEmpty);
                }

                // Counts file bytes only. A file that is an exact multiple of 8192 bytes ends with
                // one empty read, which writes nothing.
                totalBytesRead += bytesRead;

                if (progressFunc != null)
                {
                    progressFunc (description, totalBytesRead, (int) br.BaseStream.Length);
                }

            } while (bytesRead == maxBytesPerWrite);

            // Runs only when no exception was thrown, before cleanup and the finished callback.
            br.Close();

            if (cleanupFunc != null)
                cleanupFunc();

            long ticksAtEnd = HiPerfTimer.TimeStamp;
            // Elapsed seconds between the timestamps taken at the start and at the end.
            double downloadTime = HiPerfTimer.ElapsedTime (ticksAtStart, ticksAtEnd);  // get elapsed time in seconds (double)
            finishedFunc (totalBytesRead, downloadTime, null);
        }
    }
}
