#region #using Directives

using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading;
using Keysight.ModularInstruments.Core.Utility;

#endregion

namespace Keysight.ModularInstruments.Core.Fpga
{
    /// <summary>
    /// Reads the header of an FPGA configuration file and streams its configuration data in fixed
    /// chunks, optionally byte-swapped, to a caller-supplied writer.
    /// </summary>
    public static class XilinxBitFile
    {
        #region Public Methods

        /// <summary>
        /// Open a specified file in binary read mode.  Optionally verifies the file as a valid bit file.
        /// </summary>
        /// <param name="bValidateAsBitFile">True if the opened filePath should be validated
        /// to be a valid bit file before returning from this call (the binary reader
        /// will be closed and then re-opened after the validation step.)</param>
        /// <param name="filePath">Full path to the bit file to be opened for binary read.</param>
        /// <returns>The opened binary reader.</returns>
        /// <exception cref="FileNotFoundException">If the requested bit file is
        /// not found at the specified path.</exception>
        /// <exception cref="FileLoadException">Will throw a FileLoadException if the
        /// file could not be loaded due to filesystem errors (you might not have permission to
        /// open the file etc.)</exception>
        /// <exception cref="FileTypeNotRecognizedException">Will throw a FileTypeNotRecognizedException
        /// if the specified bit file is not a valid bit file.</exception>
        static public BinaryReader OpenBitFileAsBinaryReader(string filePath, bool bValidateAsBitFile)
        {
            // These locals only satisfy the out parameters of the full overload; the header values
            // are discarded.
            string junk1;
            string junk2;
            string junk3;
            string junk4;
            string junk5;
            Int32 junk6;

            return OpenBitFileAsBinaryReader(filePath, bValidateAsBitFile, out junk1, out junk2, out junk3, out junk4, out junk5,
                out junk6);
        }

        /// <summary>
        /// Open a specified file in binary read mode.  Optionally verifies the file as a valid bit file.
        /// </summary>
        /// <param name="filePath">Full path to the bit file to be opened for binary read.</param>
        /// <param name="bValidateAsBitFile">True if the opened filePath should be validated
        /// to be a valid bit file before returning from this call (the binary reader
        /// will be closed and then re-opened after the validation step.)</param>
        /// <param name="a_srcFile">a) Returns the value of the ASCII character encoded string prefixed
        /// with the character 'a'.</param>
        /// <param name="a_userId">UserID value from a) (if it exists).</param>
        /// <param name="b_device">b) Returns the value of the ASCII character encoded string prefixed
        /// with the character 'b' (i.e. the device part name i.e. "5vlx50tff1136").</param>
        /// <param name="c_builddate">c) Returns the value of the ASCII character encoded string prefixed
        /// with the character 'c', (i.e. build date).</param>
        /// <param name="d_buildtime">d) Returns the value of the ASCII character encoded string prefixed
        /// with the character 'd', (i.e. build time).</param>
        /// <param name="e_bitStreamSize_bytes">e) Returns the value of the value which is a binary prefixed 
        /// with the character 'e' of length 4 bytes of the configuration bit stream size.</param>
        /// <returns>The opened binary reader</returns>
        static public BinaryReader OpenBitFileAsBinaryReader(string filePath, bool bValidateAsBitFile,
            out string a_srcFile, out string a_userId, out string b_device, out string c_builddate,
            out string d_buildtime, out Int32 e_bitStreamSize_bytes)
        {
            // Outputs are set before any throw, so they stay empty or 0 whenever validation is
            // skipped.
            a_srcFile = a_userId = b_device = c_builddate = d_buildtime = string.Empty;
            e_bitStreamSize_bytes = 0;

            BinaryReader br;
            if (!File.Exists(filePath))
            {
                throw new FileNotFoundException("file: " + filePath + " not found.");

            }
            else
            {
                try
                {
                    // The reader is opened with ASCII encoding so that PeekChar in WriteBitFile
                    // treats each byte as one char.
                    br = new BinaryReader(File.Open(filePath, FileMode.Open, FileAccess.Read, FileShare.Read), Encoding.ASCII);
                    long length = br.BaseStream.Length;
                }
                catch (Exception ex)
                {
                    //the path, options, or file is in use or for some reason cannot be opened...
                    throw new FileLoadException("could not open file: " + filePath + ". " + ex.Message);
                }
            }

            // ReadBitFileInfoFromBinaryReader always closes the reader it is given, so validation
            // needs a fresh reader afterwards.
            if (true == bValidateAsBitFile)
            {
                int result;
                try
                {
                    result = ReadBitFileInfoFromBinaryReader(br, out a_srcFile, out a_userId, out b_device,
                        out c_builddate, out d_buildtime, out e_bitStreamSize_bytes);
                }
                finally
                {
                    br.Close();
                }

                if (result == -1)
                {
                    throw new FileTypeNotRecognizedException(filePath + " is not a valid bit file");
                }

                try
                {
                    // The reopened reader starts at offset 0 but uses the default encoding rather
                    // than ASCII.
                    br = new BinaryReader(File.Open(filePath, FileMode.Open, FileAccess.Read, FileShare.Read));
                }
                catch
                {
                    throw new FileLoadException("could not open file: " + filePath + ".");
                }
            }

            return br;
        }

        /// <summary>
        /// Carries every argument of WriteBitFile through the single object slot of a thread-pool
        /// work item.
        /// </summary>
        public class WriteBitFileParameters
        {
            public BinaryReader br;
            public DataSwapping dataSwapping;
            public BitArrayWriteDelegate writeBitArray;
            public BitFileWriteProgressDelegate progressFunc;
            public BitFileWriteFinishedDelegate writeFinishedFunc;
            public CleanupDelegate cleanUpFunc;
            public string description;

            public WriteBitFileParameters(BinaryReader br, DataSwapping dataSwapping, BitArrayWriteDelegate bitArrayWrite,
                BitFileWriteProgressDelegate progressFunc, BitFileWriteFinishedDelegate writeFinishedFunc,
                CleanupDelegate cleanUpFunc, string description)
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

        /// <summary>
        /// Runs on a pool thread and owns the reader: it closes it, calls cleanup, then reports
        /// through finishedFunc, which must not be null.
        /// </summary>
        private static void WriteBitFile(BinaryReader br, DataSwapping dataSwapping, BitArrayWriteDelegate writeBitFileByteArray,
            BitFileWriteProgressDelegate progressFunc, BitFileWriteFinishedDelegate finishedFunc, CleanupDelegate cleanupFunc,
            string description)
        {

            BitFileWriteProgressDelegate progFunc = progressFunc;
            BitFileWriteFinishedDelegate finFunc = finishedFunc;


            // A full chunk means more data may follow; a short read ends the loop after that chunk
            // is written.
            const int BYTE_READ_SIZE = 8192;
            byte[] buf = new byte[BYTE_READ_SIZE];
            int bytesRead, bytesTotal = 0;
            int peekchar;

            long counter = 0;

            bool bFirstBuff = true;
            bool bEOFcalled = false;

            // set final callback variable
            long startTimeT0 = HiPerfTimer.TimeStamp;

            if (progFunc != null) progFunc.Invoke(description, 0, (int)br.BaseStream.Length);

            // loop over all the bytes in the bit file and write them via whatever method was 
            // passed in...
            do
            {
                // read data in 8192 byte chunks from the bit file...                
                long startTimeT = HiPerfTimer.TimeStamp;
                // Read in 8k chunk to pass into callback function...
                buf = br.ReadBytes(BYTE_READ_SIZE);
                try
                {
                    // A -1 peek marks this chunk as the last one, so the writer is told
                    // end-of-file together with the final data rather than after it.
                    peekchar = br.PeekChar();
                }
                catch (ArgumentException ex1)
                {
                    string unused = ex1.Message;
                    // PeekChar throws ArgumentException when the next bytes do not decode as a
                    // char; treating that as 1 means "more data follows".
                    peekchar = 1;
                }
                if (-1 == peekchar) bEOFcalled = true;
                long endTimeT = HiPerfTimer.TimeStamp;
                counter += endTimeT - startTimeT;

                bytesRead = buf.Length;
                
                if (bytesRead > 0)
                {
                    // do data swapping on the actual (i.e. remaining) length 
                    // of the bytes read.
                    if (DataSwapping.None != dataSwapping)
                    {
                        // Only the first chunk holds the header, so the sync search and
                        // realignment happen just once.
                        if (bFirstBuff)
                        {
                            // look for 4 consecutive FF's to determine where bit stream begins...  This is normally at 63h

                            int bitstreamStart;
                            // The run of 0xFF bytes marks where the header ends and the bitstream
                            // begins.
                            if (false == GetIndexOf4ConsequtiveFFs(buf, out bitstreamStart))
                            {
                                throw new ApplicationException(
                                    "Not a valid .bit file, 0xfffffffs not found.");
                            }

                            // find the non-FF whose next byte is an FF (delimiting/allowing for bitstream size offset into
                            // the next buffer :)

                            int end_ffs;
                            // end_ffs stops at the first non-0xFF byte after the start of the run,
                            // or at bytesRead.
                            for (end_ffs = bitstreamStart + 1; end_ffs < bytesRead; end_ffs++)
                            {
                                if (0xFF != buf[end_ffs])
                                {
                                    break;
                                }
                            }

                            // Worked example: with end_ffs = 0x62, size = 4 - (98 % 4) = 2, so two
                            // 0xFF bytes are inserted and swapping starts at 0x64.
                            int byte_index = end_ffs; // we have the index of the start

                            // now find out where the byte stream is swap aligned...
                            int size = 4 - (byte_index % 4);

                            // size is always between 1 and 4, so this branch always runs; when
                            // byte_index is already a multiple of 4, four bytes of padding are
                            // inserted.
                            if (0 != size) // we have to save some bytes
                            {
                                // set chunk to 0xFF 
                                for (int i = 0; i < size; i++)
                                {
                                    buf[end_ffs] = 0xFF;
                                    end_ffs++;
                                }

                                // get the rest 
                                if (false == br.BaseStream.CanSeek)
                                {
                                    throw new Exception("Can't seek binary reader.");
                                }

                                // The stream is rewound to the original data start so the bytes
                                // shifted out by the padding are read again behind it.
                                br.BaseStream.Seek(byte_index, SeekOrigin.Begin);
                                byte_index += size;
                                // copy to bytes preceeding the bitstream (to align the data...)
                                Buffer.BlockCopy(br.ReadBytes(BYTE_READ_SIZE - byte_index), 0, buf, byte_index,
                                    BYTE_READ_SIZE - byte_index);
                            }

                            // do the data swapping on the first buffer...
                            AbstractFpgaBitFile.DataSwap(buf, byte_index, dataSwapping);

                            // Later chunks start right after the first one, which is a multiple of
                            // 4 bytes long, so they stay aligned from offset 0.
                            bFirstBuff = false; // all good
                        }
                        else
                        {
                            // do the data swapping on the following buffers...
                            AbstractFpgaBitFile.DataSwap(buf, 0, dataSwapping);
                        }
                    } // end DataSwapping.None != dataSwapping

                    // write out the bytes...
                    writeBitFileByteArray(buf, bEOFcalled);
                } // end if (0 < bytesRead)
                // bytesTotal counts file bytes read, not padding bytes, so it can fall short of
                // the number of bytes passed to the writer.
                bytesTotal += bytesRead; // increase the number we've read

                // Length is narrowed to int, so progress figures are only valid for files under 2
                // GB.
                if (progFunc != null) progFunc.Invoke(description, bytesTotal, (int)br.BaseStream.Length);
            } while (BYTE_READ_SIZE == bytesRead);

            br.Close();
            if (null != cleanupFunc) cleanupFunc();
            double counterd = HiPerfTimer.ElapsedTime(0, counter);

            long endTimeT0 = HiPerfTimer.TimeStamp;
            finFunc.Invoke(bytesTotal, HiPerfTimer.ElapsedTime(startTimeT0, endTimeT0), null);
        }

        static public void WriteBitFileInThread(BinaryReader br, DataSwapping dataSwapping,
            BitArrayWriteDelegate writeBitFileByteArray,
            CleanupDelegate cleanupMethod,
            BitFileWriteProgressDelegate progressFunc, BitFileWriteFinishedDelegate writeFinishedFunc, string descriptionOfTask)
        {
            // create my own/pass our own class to keep data around and pass into method when called
            XilinxBitFile.WriteBitFileParameters objParams = new XilinxBitFile.WriteBitFileParameters(br,
                dataSwapping, writeBitFileByteArray, progressFunc, writeFinishedFunc, cleanupMethod,
                descriptionOfTask);

            // The call returns at once; the outcome arrives only through writeFinishedFunc, with
            // an exception argument on failure.
            System.Threading.ThreadPool.QueueUserWorkItem(new WaitCallback(ThreadPoolCallback_WriteBitFile),
                objParams);
        }

        /// <summary>
        /// Returns the various bit file header info without attempting to -
        /// validate the file as a valid bit file. If unsuccessful, all
        /// out parameters will be empty or 0 and -1 is returned.
        /// </summary>
        /// <param name="a_fileName">Returns the value of the ASCII character encoded string prefixed
        /// with the character 'a' (i.e. Primary source file name, can be rather long...).</param>
        /// <param name="a_userId">UserID value from a) (if it exists).</param>
        /// <param name="b_device">Returns the value of the ASCII character encoded string prefixed
        /// with the character 'b' (i.e. the device part name i.e. "5vlx50tff1136").</param>
        /// <param name="c_date">Returns the value of the ASCII character encoded string prefixed
        /// with the character 'c', (i.e. build date).</param>
        /// <param name="d_time">Returns the value of the ASCII character encoded string prefixed
        /// with the character 'd', (i.e. build time).</param>
        /// <param name="bitStreamSize_bytes">Returns the value of the value which is a binary prefixed 
        /// with the character 'e' of length 4 bytes of the configuration bit stream size.</param>
        static public int ReadBitFileInfoFromBinaryReader(BinaryReader br, out string a_fileName, out string a_userId,
            out string b_device, out string c_date, out string d_time, out Int32 bitStreamSize_bytes)
        {
            // Returns 0 on success or -1 when any header section cannot be parsed.
            Int32 retVal = 0;
            byte[] data = new byte[8192]; //this surely has enough capacity
            try
            {
                // Only the first 8192 bytes are parsed, so every header section must lie within
                // them.
                ParseBitFileInfo(br.ReadBytes(8192), out a_fileName, out a_userId, out b_device, out c_date, out d_time, out bitStreamSize_bytes);
                return retVal;
            }
            catch
            {
                a_fileName = string.Empty;
                a_userId = string.Empty;
                b_device = string.Empty;
                c_date = string.Empty;
                d_time = string.Empty;
                bitStreamSize_bytes = 0;
                return retVal = -1;
            }
            finally
            {
                // The reader is closed in every case, including success, so it cannot be reused by
                // the caller.
                br.Close();
            }
        }

        /// <summary>
        /// The reader opened here is closed by ReadBitFileInfoFromBinaryReader.
        /// </summary>
        static public int ReadBitFileInfoFromFile(string filePath, out string a_srcFile, out string a_userId,
            out string b_device, out string c_builddate, out string d_buildtime, out Int32 e_bitStreamSize_bytes)
        {
            return ReadBitFileInfoFromBinaryReader(OpenBitFileAsBinaryReader(filePath, false), out a_srcFile, out a_userId,
                out b_device, out c_builddate, out d_buildtime, out e_bitStreamSize_bytes);
        }

        /// <summary>
        /// The sections are searched in order a, b, c, d, and each search starts after the end of
        /// the previous string.
        /// </summary>
        public static void ParseBitFileInfo(byte[] data, out string a_fileName, out string a_userId, out string b_device, out string c_date, out string d_time, out Int32 e_bitStreamSize_Bytes)
        {
            e_bitStreamSize_Bytes = 0;
            int endOfString;
            string str = GetString('a', data, 0, out endOfString);
            a_fileName = str;

            // this file has more stuff that we need to remove...
            int io = a_fileName.IndexOf(';');
            if (io != -1)
            {
                a_fileName = a_fileName.Remove(io);
            }

            // this file has more stuff that we need to remove...
            io = str.IndexOf("UserID=", StringComparison.InvariantCultureIgnoreCase);
            if (io >= 0)
            {
                a_userId = str.Substring(io + ("UserID=").Length);

                // this file has more stuff that we need to remove...
                io = a_userId.IndexOf(';');
                if (io != -1)
                {
                    a_userId = a_userId.Remove(io);
                }
            }
            else
            {
                a_userId = string.Empty;
            }

            b_device = GetString('b', data, endOfString, out endOfString);

            c_date = GetString('c', data, endOfString, out endOfString);

            d_time = GetString('d', data, endOfString, out endOfString);

            // get the bit stream size.
            if (data[++endOfString] == 'e')
            {
                // The size is stored as 4 big-endian bytes; for example 00 0A 2B 3C gives
                // 0x000A2B3C = 666428.
                e_bitStreamSize_Bytes = e_bitStreamSize_Bytes | data[++endOfString];
                e_bitStreamSize_Bytes = (e_bitStreamSize_Bytes << 8);
                e_bitStreamSize_Bytes = e_bitStreamSize_Bytes | data[++endOfString];
                e_bitStreamSize_Bytes = (e_bitStreamSize_Bytes << 8);
                e_bitStreamSize_Bytes = e_bitStreamSize_Bytes | data[++endOfString];
                e_bitStreamSize_Bytes = (e_bitStreamSize_Bytes << 8);
                e_bitStreamSize_Bytes = e_bitStreamSize_Bytes | data[++endOfString];
            }
            else
            {
                throw (new XilinxHeaderSectionNotFoundException("Section 'e' not found."));
            }
        }
        #endregion // public methods...

        #region Private Methods

        /// <summary>
        /// Finds the first index of four consecutive 0xFF bytes, or returns false with index -1.
        /// </summary>
        private static bool GetIndexOf4ConsequtiveFFs(byte[] dataArray, out int index)
        {
            bool returnValue = false;
            Int32[] value = new Int32[1];

            //note: dataArray.Length could be less than 8192. It is read from the outside!
            int startIndex = 0, size = dataArray.Length;

            do
            {
                while (startIndex < size)
                {
                    if (dataArray[startIndex] == 0xFF)
                    {
                        break;
                    }
                    startIndex++;
                }
                if (startIndex >= size)
                {
                    break; //no 0xFF found up to the end of the array.
                }
                if (dataArray[startIndex] == 0xFF)
                {
                    if (startIndex + 3 < dataArray.Length)
                    {
                        // The four bytes are read as one Int32; they are all 0xFF exactly when
                        // that value equals -1, whatever the byte order.
                        Buffer.BlockCopy(dataArray, startIndex, value, 0, 4);
                        if (value[0] == -1)
                        {
                            returnValue = true;
                            break;
                        }
                    }
                    else
                    {
                        break; //no more space for the 'else-branch'. Out from the loope.
                    }
                }
                // Moving one byte forward after a failed match lets a run such as FF FF FF 00 FF
                // be rechecked from every position.
                if (startIndex < dataArray.Length - 1)
                {
                    startIndex++;
                }

            } while (!returnValue);

            if (!returnValue)
            {
                index = -1;
            }
            else
            {
                index = startIndex;
            }

            return returnValue;
        }

        /// <summary>
        /// The length follows the tag as 2 big-endian bytes, so startLocation is i + 3.
        /// </summary>
        static bool SearchForChar(byte[] data, int startIndex, char c, out int startLocation, out int size)
        {
            bool ret = false;
            int i = Array.IndexOf(data, (byte)c, startIndex);
            // A tag found at index 0 is treated as not found; the header's leading bytes come
            // before the 'a' tag.
            if (i > 0) // found char
            {
                ret = true;
                size = data[i + 1];
                size = size * 256; // bit shift << would probably be better...
                size = size + data[i + 2];
                startLocation = i + 3;
            }
            else
            {
                startLocation = 0;
                size = 0;
            }

            return ret;
        }

        /// <summary>
        /// Throws XilinxHeaderSectionNotFoundException when the tag is missing; the return value is
        /// never null.
        /// </summary>
        private static string GetString(char sectionChar, byte[] data, int startIndex, out int endOfString)
        {
            int location = 0;
            int size = 0;
            string ret = string.Empty;
            ASCIIEncoding ascii = new ASCIIEncoding();
            if (SearchForChar(data, startIndex, sectionChar, out location, out size))
            {
                // size includes a trailing terminator byte, which is left out of the returned
                // text.
                ret = ascii.GetString(data, location, size - 1);

                endOfString = location + size - 1;
            }
            else
            {
                {
                    endOfString = 0;
                    ret = "Section '" + sectionChar.ToString() + "' not found";
                    throw (new XilinxHeaderSectionNotFoundException(ret));
                }
            }

            return ret;
        }

        #endregion // private methods...
        /// <summary>
        /// Exceptions from WriteBitFile are reported through writeFinishedFunc with 0 bytes and 0
        /// time instead of being lost on the pool thread.
        /// </summary>
        private static void ThreadPoolCallback_WriteBitFile(object functionParameters)
        {
            XilinxBitFile.WriteBitFileParameters objParam = (XilinxBitFile.WriteBitFileParameters)functionParameters;
            try
            {
                WriteBitFile(objParam.br, objParam.dataSwapping, objParam.writeBitArray, objParam.progressFunc, objParam.writeFinishedFunc, objParam.cleanUpFunc, objParam.description);
            }

            catch (Exception exc)
            {
                objParam.writeFinishedFunc(0, 0, exc);
            }
        }
    }
}
