/*
 * Exposes a block range of flash as a System.IO.Stream that works in one direction only, chosen at
 * construction. Reads and writes go through FlashStream_Static, which works on the shared
 * FlashMemRegion that holds the region's current read/write address. Position and Seek are
 * region-relative byte offsets. Write-mode streams may only move forward, except when seeking back
 * to 0, which resets the region. Each read or write can also append start, error and finish lines
 * to an audit file under the common application data folder. Closing a write stream locks the
 * flash blocks around the last and next addresses.
 */
using Keysight.ModularInstruments.Core.Utility;
using System;
using System.IO;
using System.Diagnostics.CodeAnalysis;
using Keysight.ModularInstruments.Core.Flash;

// !!NOTE: Before editing this class, please see the note at the top of the FlashReaderWriterBase class.!!

namespace Keysight.ModularInstruments.Core.Flash
{
    public class FlashStream : Stream
    {
        /// <summary>
        /// True only for FileAccess.Write. Read and ReadWrite both produce a read-only stream, so
        /// CanWrite and CanRead are always opposites.
        /// </summary>
        private bool m_bWriteOnly;
        private FlashMemRegion mFMR;
        /// <summary>
        /// Stays null when no base file name is given, and WriteToAuditFile then does nothing.
        /// </summary>
        private readonly string mAuditFileName;

        public FlashStream(
            AbstractFlash flash,
            int startBlock,
            int numBlocks,
            FileAccess readWrite) :
            this(flash, startBlock, numBlocks, 0, readWrite, null)
        {
        }

        public FlashStream(AbstractFlash flash, int startBlock, int numBlocks, int extendedAddress, FileAccess readWrite) :
            this(flash, startBlock, numBlocks, extendedAddress, readWrite, null)
        {
        }

        public FlashStream(
            AbstractFlash flash,
            int startBlock,
            int numBlocks,
            FileAccess readWrite,
            string baseFileName) :
            this(flash, startBlock, numBlocks, 0, readWrite, baseFileName)
        {
        }

        public FlashStream(
            AbstractFlash flash,
            int startBlock,
            int numBlocks,
            int extendedAddress,
            FileAccess readWrite,
            string baseFileName)
        {
            m_bWriteOnly = readWrite == FileAccess.Write;
            mFMR = new FlashMemRegion((uint)startBlock, (uint)numBlocks, extendedAddress, flash);

            if (!string.IsNullOrEmpty(baseFileName))
            {
                //Initialize audit file name.
                mAuditFileName = Path.Combine(Support.CommonApplicationDataFolder, baseFileName);
            }
        }

        public override void Flush()
        {
        }

        public override bool CanWrite {
            get
            {
                return m_bWriteOnly;
            }
        }

        public override bool CanSeek {
            get
            {
                return true;
            }
        }

        public override bool CanRead {
            get
            {
                return !m_bWriteOnly;
            }
        }

        public override long Seek(long offset, SeekOrigin origin)
        {
            if (origin == SeekOrigin.End)
            {
                // Length reports the whole region size rather than the amount of data written, so
                // seeking from the end is rejected instead of computed.
                throw new FlashStreamException("Seeking from end not supported.");
            }
            else if (origin == SeekOrigin.Begin)
            {
                long nLastRegionAddr = mFMR.NextRegionReadWriteAddr;

                if (offset < 0)
                {
                    throw new FlashStreamException("Seeking prior to begin not supported.");
                }

                mFMR.SetRegionAddress((uint)(offset));

                // Write streams allow only two moves: a return to offset 0, which resets the
                // region so it can be written again from the start, or a forward move. For
                // example, with the current position at 0x200, Seek(0x100, Begin) throws, while
                // Seek(0, Begin) resets.
                if (m_bWriteOnly)
                {
                    if (mFMR.NextRegionReadWriteAddr == 0)
                    {
                        mFMR.Reset();
                    }
                    else if(mFMR.NextRegionReadWriteAddr < nLastRegionAddr)
                    {
                        throw new FlashStreamException($"Write FlashStreams can't seek backwards from current position.");
                    }
                }
            }
            else if (origin == SeekOrigin.Current)
            {
                long nLastRegionAddr = mFMR.NextRegionReadWriteAddr;

                // For example, a current position of 0x80 with offset -0x10 gives 0x70. That is
                // allowed on a read stream but throws on a write stream.
                long nPosition = nLastRegionAddr + offset;
                if (nPosition < 0)
                {
                    throw new FlashStreamException("FlashStream: Seeking prior to begin not supported.");
                }
                if (m_bWriteOnly && (nPosition < nLastRegionAddr))
                {
                    throw new FlashStreamException($"Write FlashStreams can't seek backwards from current position.");
                }
                mFMR.SetRegionAddress((uint)(nPosition));
            }

            return mFMR.NextRegionReadWriteAddr;
        }

        public override void SetLength(long value)
        {
            throw new FlashStreamException("FlashStream: SetLength not supported.");
        }

        /// <summary>
        /// Always the full region size, for example numBlocks times the block size, independent of
        /// Position.
        /// </summary>
        public override long Length {
            get
            {
                return mFMR.RegionSize_Bytes;
            }
        }

        public override long Position {
            get
            {
                return mFMR.NextRegionReadWriteAddr;
            }
            // Unlike Seek, this setter does not apply the write-mode forward-only rule; it only
            // rejects negative values.
            set
            {
                if (value < 0)
                {
                    throw new FlashStreamException("FlashStream: Setting Position prior to begin not supported.");
                }
                mFMR.SetRegionAddress((uint)(value));
            }
        }

        public override void WriteByte(byte value)
        {
            throw new FlashStreamException("FlashStream: Single byte Fwrites are not supported.");
        }

        /// <summary>
        /// Flash transfers go through FlashStream_Static in buffer-sized chunks, so single-byte
        /// access is refused in both directions.
        /// </summary>
        public override int ReadByte()
        {
            throw new FlashStreamException("FlashStream: Single byte reads are not supported.");
        }

        public override int Read(byte[] buffer, int bufferOffset, int bytesToRead)
        {
            // The start and finish lines always bracket the operation, and an error line appears
            // between them when the read throws.
            WriteToAuditFile(String.Format("{0} ----- Starting flash read ----- Size: {1} bytes\r\n", DateTime.Now, bytesToRead));

            try
            {
                if (m_bWriteOnly)
                {
                    throw (new FlashStreamException("FlashStream: Stream is write only."));
                }

                // Reads start at the region's current address and advance Position by bytesToRead.
                // Offsets and counts are cast to uint, so negative values wrap around instead of
                // being rejected here.
                FlashStream_Static.Read(mFMR, buffer, (uint)(bufferOffset), (uint)(bytesToRead));
            }
            catch (Exception ex)
            {
                WriteToAuditFile(String.Format("{0} ----- Error occurred while reading flash: {1}\r\n",
                    DateTime.Now, ex.Message));
                throw;
            }
            finally
            {
                WriteToAuditFile(String.Format("{0} ----- Finished flash read ----- Size: {1} bytes\r\n", DateTime.Now, bytesToRead));
            }

            // The full requested count is always reported; a short or failed read throws instead
            // of returning fewer bytes.
            return (bytesToRead);
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            WriteToAuditFile(String.Format("{0} ----- Starting flash write ----- Size: {1} bytes\r\n", DateTime.Now, count));
            try
            {
                if (m_bWriteOnly)
                {
                    // Writes begin at the current Position, are split at 64-byte and buffer-size
                    // boundaries, and erase each block before its first write.
                    FlashStream_Static.WriteEnforcing64bitAlignment(mFMR, buffer, offset, count);
                }
                else
                {
                    throw (new FlashStreamException("Stream is read only."));
                }
            }
            catch (Exception ex)
            {
                WriteToAuditFile(String.Format("{0} ----- Error occurred while writing flash: {1}\r\n",
                    DateTime.Now, ex.Message));
                throw;
            }
            finally
            {
                WriteToAuditFile(String.Format("{0} ----- Finished flash write ----- Size: {1} bytes\r\n", DateTime.Now, count));
            }
        }

        public override void Close()
        {
            // Only write streams lock on close, covering the block of the last flash address
            // touched and the block of the next one.
            if (m_bWriteOnly)
            {
                mFMR.Flash.LockBlockAndWait((int)mFMR.LastFlashReadWriteAddr);
                mFMR.Flash.LockBlockAndWait((int)mFMR.NextFlashReadWriteAddr);
            }
            base.Close();
        }

        #region Convenience Functions - Same interface as FlashWriter

        /// <summary>
        /// Read
        /// </summary>
        /// <param name="startAddrRegionBased"></param>
        /// <param name="data"></param>
        /// <param name="numBytes"></param>
        public void Read(uint startAddrRegionBased, byte[] data, int numBytes)
        {
            // Begin-based seek before reading; on a write-only stream the following Read throws.
            Seek(startAddrRegionBased, SeekOrigin.Begin);
            Read(data, 0, numBytes);
        }

        /// <summary>
        /// Read
        /// </summary>
        /// <param name="startAddrRegionBased"></param>
        /// <param name="data"></param>
        /// <param name="startIndex"></param>
        /// <param name="numBytes"></param>
        public void Read(uint startAddrRegionBased, byte[] data, int startIndex, int numBytes)
        {
            Seek(startAddrRegionBased, SeekOrigin.Begin);
            Read(data, startIndex, numBytes);
        }

        /// <summary>
        /// Write
        /// </summary>
        /// <param name="data"></param>
        public void Write(byte[] data)
        {
            Write(data, 0, data.Length);
        }

        /// <summary>
        /// Write
        /// </summary>
        /// <param name="startAddrRegionBased"></param>
        /// <param name="data"></param>
        public void Write(uint startAddrRegionBased, byte[] data)
        {
            // On write streams this seek throws if startAddrRegionBased is behind the current
            // position and not 0.
            Seek(startAddrRegionBased, SeekOrigin.Begin);
            Write(data, 0, data.Length);
        }

        /// <summary>
        /// Write
        /// </summary>
        /// <param name="startAddrRegionBased"></param>
        /// <param name="data"></param>
        /// <param name="numBytes"></param>
        public void Write(uint startAddrRegionBased, byte[] data, int numBytes)
        {
            Seek(startAddrRegionBased, SeekOrigin.Begin);
            Write(data, 0, numBytes);
        }


        /// <summary>
        /// Write
        /// </summary>
        /// <param name="startAddrRegionBased"></param>
        /// <param name="data"></param>
        /// <param name="startIndex"></param>
        /// <param name="numBytes"></param>
        public void Write(uint startAddrRegionBased, byte[] data, int startIndex, int numBytes)
        {
            Seek(startAddrRegionBased, SeekOrigin.Begin);
            Write(data, startIndex, numBytes);
        }

        #endregion //Convenience Functions - Same interface as FlashWriter

        #region Private functions

        private void WriteToAuditFile(string message)
        {
            // Audit logging is best effort: any I/O failure is swallowed so that flash reads and
            // writes are never interrupted by logging.
            if (!string.IsNullOrEmpty(mAuditFileName))
            {
                try
                {
                    //Open audit file and write the message.
                    FileStream file = new FileStream(mAuditFileName, FileMode.OpenOrCreate);

                    // Each char is copied as two bytes in its in-memory layout, so the file holds
                    // UTF-16 text without a byte-order mark.
                    byte[] buffer = new byte[message.Length * 2];
                    Buffer.BlockCopy(message.ToCharArray(), 0, buffer, 0, buffer.Length);

                    // Seeking to the end makes each message append to the existing file instead of
                    // overwriting it from the start.
                    file.Seek(0, SeekOrigin.End);
                    file.Write(buffer, 0, buffer.Length);
                    file.Flush();
                    file.Close();
                }
                catch
                {
                    //Ignore.
                }
            }
        }

        #endregion //Private functions
    }
}
