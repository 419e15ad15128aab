namespace Keysight.ModularInstruments.Core.Flash
{
    using System.IO;
    using System.Text;
    using System.Collections.Generic;
    using Keysight.ModularInstruments.Core.Utility;
    using Keysight.ModularInstruments.Core.Utility.Log;

    using ApplicationException = System.ApplicationException;

    #region Helper Classes

    /// <summary>
    /// Enumerator specifying an access property range of nonvolatile file.
    /// </summary>
    public class NonvolatileFileInfo
    {
        /// <summary>
        /// Initializes a new instance of the NonvolatileFileInfo class.
        /// </summary>
        /// <param name="fileId">Nonvolatile file identifier.</param>
        /// <param name="fileType">Nonvolatile file type.</param>
        /// <param name="flashRegion">Nonvolatile file flash region.</param>
        /// <param name="regionOffsetInBytes">Nonvolatile file region offset in byte.</param>
        /// <param name="sizeInBytes">Nonvolatile file size in byte.</param>
        /// <param name="fileName">Nonvolatile file name.</param>
        /// <param name="isPublic">Nonvolatile file access property.</param>
        public NonvolatileFileInfo(
            int fileId, 
            NonvolatileFileType fileType, 
            ushort flashRegion, 
            uint regionOffsetInBytes, 
            uint sizeInBytes, 
            string fileName = "", 
            bool isPublic = true)
            : this(fileId, fileType, flashRegion, regionOffsetInBytes, sizeInBytes, 0, fileName, isPublic)
        {
        }

        /// <summary>
        /// Initializes a new instance of the NonvolatileFileInfo class.
        /// </summary>
        /// <param name="fileId">Nonvolatile file identifier.</param>
        /// <param name="fileType">Nonvolatile file type.</param>
        /// <param name="flashRegion">Nonvolatile file flash region.</param>
        /// <param name="regionOffsetInBytes">Nonvolatile file region offset in byte.</param>
        /// <param name="sizeInBytes">Nonvolatile file size in byte.</param>
        /// <param name="extendedAddress">Nonvolatile file extended address.</param>
        /// <param name="fileName">Nonvolatile file name.</param>
        /// <param name="isPublic">Nonvolatile file access property.</param>
        public NonvolatileFileInfo(
            int fileId, 
            NonvolatileFileType fileType, 
            ushort flashRegion, 
            uint regionOffsetInBytes, 
            uint sizeInBytes, 
            uint extendedAddress, 
            string fileName = "", 
            bool isPublic = true)
        {
            this.IsPublic = isPublic;
            this.FileId = fileId;
            // A null or empty name falls back to the ID as text, so Find can match files by their
            // number string.
            this.FileName = string.IsNullOrEmpty(fileName) ? fileId.ToString() : fileName;
            this.FileType = fileType;

            this.BlockNum = flashRegion;
            this.RegionOffsetInBytes = regionOffsetInBytes;
            this.SizeInBytes = sizeInBytes;
            // A null DataToWrite means not yet staged; ReadUnchangedData uses that to choose which
            // files to reload from flash before a block is rewritten.
            this.DataToWrite = null;
            this.ExtendedAddress = extendedAddress;
        }

        /// <summary>Gets or sets a value indicating whether the access of file is set to public (normal user) or private (serviceuser).</summary>
        public bool IsPublic { get; set; }

        /// <summary>Gets the nonvolatile file identifier.</summary>
        public int FileId { get; private set; }

        /// <summary>Gets the nonvolatile file name.</summary>
        public string FileName { get; private set; }

        /// <summary>Gets the nonvolatile file type.</summary>
        public NonvolatileFileType FileType { get; private set; }

        /// <summary>Gets the nonvolatile file flash region.</summary>
        public ushort BlockNum { get; private set; }

        /// <summary>Gets the nonvolatile file region offset in byte.</summary>
        public uint RegionOffsetInBytes { get; private set; }

        /// <summary>Gets the nonvolatile file region size in byte.</summary>
        public uint SizeInBytes { get; private set; }

        /// <summary>Gets the nonvolatile file extended address.</summary>
        public uint ExtendedAddress { get; private set; }

        /// <summary>
        /// Setter method for clear out the data to write to the nonvolatile file.
        /// </summary>
        internal void ClearDataToWrite()
        {
            this.DataToWrite = null;
        }

        /// <summary>
        /// Setter method for input the data to write to the nonvolatile file.
        /// </summary>
        /// <param name="b">Data to write as a byte array.</param>
        internal void SetDataToWrite(byte[] b)
        {
            this.DataToWrite = b;
        }

        /// <summary>Gets or sets data to write to the nonvolatile file.</summary>
        internal byte[] DataToWrite { get; set; }
    }
    #endregion

    /// <summary>
    /// The flash file system. Represent a file system for user file stored in nonvolatile flash.
    /// </summary>
    public class FlashFileSystem : INonvolatileFileSystem
    {
        #region Instance Variables

        /// <summary>Holds the file system list of nonvolatile file info.</summary>
        private readonly List<NonvolatileFileInfo> mFileList;

        /// <summary>Holds the flash instance on which this file system is operating on.</summary>
        private readonly AbstractFlash mFlash;

        /// <summary>Logger of logging the message to the Innovation IO.</summary>
        private readonly ILogger mLogger = LogManager.RootLogger;

        /// <summary>Lock object for thread-safe access to the flash file system.</summary>
        private readonly object mResource = new object();
        #endregion

        #region Constructor

        /// <summary>
        /// Initializes a new instance of the FlashFileSystem class for the module.
        /// </summary>
        /// <param name="flash">Module instance on which the file system operates on.</param>
        /// <param name="fileList">List of NonvolatileFileInfo containing the file registry of the module.</param>
        public FlashFileSystem(AbstractFlash flash,
                               List<NonvolatileFileInfo> fileList)
        {
            this.mFlash = flash;
            this.mFileList = fileList;

            // Check for duplicate file ID and overlapping regions
            foreach (NonvolatileFileInfo fileInfo in fileList)
            {
                foreach (NonvolatileFileInfo checkFileInfo in fileList)
                {
                    if (fileInfo == checkFileInfo)
                    {
                        continue;
                    }

                    if (fileInfo.FileId == checkFileInfo.FileId)
                    {
                        throw new InternalApplicationException(
                            string.Format("Duplicate FileID ({0}) in FlashFileSystem", fileInfo.FileId));
                    }

                    // Ranges are half-open, [offset, offset+size). Two files that only touch, such
                    // as 0..16 and 16..32, do not overlap.
                    if (fileInfo.BlockNum == checkFileInfo.BlockNum &&
                        fileInfo.RegionOffsetInBytes < checkFileInfo.RegionOffsetInBytes + checkFileInfo.SizeInBytes &&
                        fileInfo.RegionOffsetInBytes + fileInfo.SizeInBytes > checkFileInfo.RegionOffsetInBytes)
                    {
                        throw new InternalApplicationException(
                            string.Format(
                                "FlashFileSystem contains overlapping NonvolatileFileInfo for region {0} ({1}:{2}..{3}) and ({4}:{5}..{6})",
                                fileInfo.BlockNum,
                                fileInfo.FileId,
                                fileInfo.RegionOffsetInBytes,
                                fileInfo.RegionOffsetInBytes + fileInfo.SizeInBytes,
                                checkFileInfo.FileId,
                                checkFileInfo.RegionOffsetInBytes,
                                checkFileInfo.RegionOffsetInBytes + checkFileInfo.SizeInBytes));
                    }
                }
            }
        }
        #endregion
        
        /// <summary>
        /// Decides whether the file with the provided file ID is included in the file system file list.
        /// </summary>
        /// <param name="fileID"> File ID number to lookup in the nonvolatile flash. </param>
        /// <returns> True if the file is included in the file system.</returns>
        public bool IsIncluded(int fileID)
        {
            lock (this.mResource)
            {
                foreach (NonvolatileFileInfo fileInfo in this.mFileList)
                {
                    if (fileInfo.FileId == fileID)
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Gets the file type of the file with the specified file ID.
        /// </summary>
        /// <param name="fileID">Nonvolatile file ID.</param>
        /// <returns>Nonvolatile file type enumerated value.</returns>
        public NonvolatileFileType FileType(int fileID)
        {
            lock (this.mResource)
            {
                foreach (NonvolatileFileInfo fileInfo in this.mFileList)
                {
                    if (fileInfo.FileId == fileID)
                    {
                        return fileInfo.FileType;
                    }
                }

                throw new InvalidParameterException("Specified file does not exist");
            }
        }

        /// <summary>
        /// Gets the file size of the file with the specified file ID.
        /// </summary>
        /// <param name="fileID">Nonvolatile file ID.</param>
        /// <returns>Nonvolatile file size in bytes.</returns>
        public int FileSize(int fileID)
        {
            lock (this.mResource)
            {
                return (int)GetFileInfo(this.mFileList, fileID).SizeInBytes;
            }
        }

        /// <summary>
        /// Read the file with the specified fileID as a string.
        /// </summary>
        /// <param name="fileID"> ID of the file to read</param>
        /// <returns> The contents of the file with the specified fileID</returns>
        public string ReadFileAsString(int fileID)
        {
            lock (this.mResource)
            {
                NonvolatileFileInfo fileInfo = GetFileInfo(this.mFileList, fileID);

                if (fileInfo.FileType != NonvolatileFileType.String)
                {
                    throw new InternalApplicationException(
                        "attempt to read as string from a flash file that is not a string.");
                }

                // The region is the file's BlockNum with a length of one block, so file offsets
                // are relative to the start of that block.
                return ReadFileAsString(
                    new FlashStream(this.mFlash, (int)fileInfo.BlockNum, 1, (int)fileInfo.ExtendedAddress, FileAccess.Read),
                    fileInfo.RegionOffsetInBytes,
                    fileInfo.SizeInBytes);
            }
        }

        /// <summary>
        /// Read the file with the specified fileID as a byte array.
        /// </summary>
        /// <param name="fileID"> ID of the file to read.</param>
        /// <returns> Byte array of the file contents.</returns>
        public byte[] ReadFileAsBinary(int fileID)
        {
            lock (this.mResource)
            {
                NonvolatileFileInfo fileInfo = GetFileInfo(this.mFileList, fileID);

                if (fileInfo.FileType != NonvolatileFileType.Binary)
                {
                    throw new InternalApplicationException(
                        "attempt to read as Binary from a flash file that is not Binary.");
                }

                return ReadFileAsBinary(
                    new FlashStream(this.mFlash, (int)fileInfo.BlockNum, 1, (int)fileInfo.ExtendedAddress, FileAccess.Read),
                    fileInfo.RegionOffsetInBytes,
                    fileInfo.SizeInBytes);
            }
        }

        /// <summary>
        /// Write the provided data to the file with the specified fileID in Flash memory.
        /// Note: writing string data to a flash file will replace the contents of the file
        /// on which the write is performed and an end mark (0xFF) will be inserted
        /// to demarcate the end of the string
        /// </summary>
        /// <param name="fileID"> ID of the file to write to.</param>
        /// <param name="dataToWrite"> Data to write to the file</param>
        public void WriteFile(int fileID, string dataToWrite)
        {
            lock (this.mResource)
            {
                ASCIIEncoding a = new ASCIIEncoding();
                NonvolatileFileInfo fileInfo = GetFileInfo(this.mFileList, fileID);

                if (fileInfo.FileType != NonvolatileFileType.String)
                {
                    throw new InternalApplicationException(
                        "attempt to write a String to a flash file that is not String.");
                }

                // The check compares character count against the file size, and an ASCII encoding
                // yields one byte per character, so the two agree.
                if (dataToWrite.Length > fileInfo.SizeInBytes)
                {
                    throw new InvalidParameterException("Data to write to flash exceeds max size of " + fileInfo.SizeInBytes + " bytes.");
                }

                // Initialize the BlocksDataTowriteToNull
                InitBlocksDataToWriteToNull(this.mFileList, fileInfo.BlockNum);
                byte[] dataToWriteArray = a.GetBytes(dataToWrite);
                
                // A string that fills the file exactly gets no 0xFF end mark; the reader then
                // stops at the file size.
                if (dataToWriteArray.Length < fileInfo.SizeInBytes)
                {
                    // Check insufficient data and add filling byte(0xff).
                    System.Array.Resize(ref dataToWriteArray, dataToWriteArray.Length + 1);
                    dataToWriteArray[dataToWriteArray.Length - 1] = 0xFF;
                    dataToWriteArray = PadToEven(dataToWriteArray);
                }

                fileInfo.SetDataToWrite(dataToWriteArray);
                // Loading the unchanged neighbours must come before WriteBlock, otherwise their
                // contents would be lost when the shared block is rewritten.
                this.ReadUnchangedData(fileInfo.BlockNum);
                this.WriteBlock(fileInfo.BlockNum);
            }
        }

        /// <summary>
        /// Write the provided data to the file with the specified fileID in Flash memory.
        /// </summary>
        /// <param name="fileID"> ID of the file to write to.</param>
        /// <param name="dataToWrite"> Byte array of data to write to the file</param>
        public void WriteFile(int fileID, byte[] dataToWrite)
        {
            lock (this.mResource)
            {
                NonvolatileFileInfo fileInfo = GetFileInfo(this.mFileList, fileID);

                if (fileInfo.FileType != NonvolatileFileType.Binary)
                {
                    throw new InternalApplicationException(
                        "attempt to write as Binary to a flash file that is not Binary.");
                }

                if (dataToWrite.Length > fileInfo.SizeInBytes)
                {
                    throw new InvalidParameterException("Data to write to flash exceeds max size of " + fileInfo.SizeInBytes + " bytes.");
                }

                // The binary layout is a 4-byte little-endian length prefix followed by the
                // payload. The reader takes a prefix of 0 to mean an empty file.
                byte[] b = new byte[4 + dataToWrite.Length];
                System.BitConverter.GetBytes((uint)dataToWrite.Length).CopyTo(b, 0);
                dataToWrite.CopyTo(b, 4);
                b = PadToEven(b);

                // The first size check ignores the 4-byte prefix and the pad byte, so this second
                // check catches payloads of up to 5 bytes under the size that still do not fit.
                if (b.Length > fileInfo.SizeInBytes)
                {
                    throw new InvalidParameterException("Flash file to big. " + dataToWrite.Length);
                }

                fileInfo.SetDataToWrite(b);
                this.ReadUnchangedData(fileInfo.BlockNum);
                this.WriteBlock(fileInfo.BlockNum);
            }
        }

        /// <summary>
        /// Returns a string consisting of file information for public files.
        /// </summary>
        /// <param name="fileType">Nonvolatile file type.</param>
        /// <param name="eol">End-of-line characters recognized by the system.</param>
        /// <returns>Public file information data string.</returns>
        public string Catalog(NonvolatileFileType fileType, string eol = "\n")
        {
            lock (this.mResource)
            {
                StringBuilder b = new StringBuilder();
                bool fileFound = false;

                foreach (NonvolatileFileInfo fileInfo in this.mFileList)
                {
                    if (fileInfo.FileType == fileType && fileInfo.IsPublic == true)
                    {
                        // The separator goes before every entry except the first, so the result
                        // has no trailing end-of-line.
                        if (fileFound)
                        {
                            b.Append(eol);
                        }

                        b.Append(fileInfo.FileId)
                         .Append(",");
                        b.Append(fileInfo.FileName)
                         .Append(",");
                        b.Append(fileInfo.FileType.ToString())
                         .Append(",");
                        b.Append(fileInfo.BlockNum)
                         .Append(",");
                        b.Append(fileInfo.RegionOffsetInBytes)
                         .Append(",");
                        b.Append(fileInfo.ExtendedAddress)
                         .Append(",");

                        // Each cataloged file opens a region only to turn its offset into an
                        // absolute flash address for the listing.
                        FlashMemRegion fmr = this.mFlash.OpenRegion(fileInfo.BlockNum, 1);
                        b.AppendFormat("0x{0:x}", fmr.GetFlashAbsoluteAddress(fileInfo.RegionOffsetInBytes)).Append(",");
                        b.Append(fileInfo.SizeInBytes);

                        fileFound = true;
                    }
                }

                return b.ToString();
            }
        }

        /// <summary>
        /// Find the file with a specified name in the file system.
        /// </summary>
        /// <param name="name">Nonvolatile file name.</param>
        /// <returns>Nonvolatile file id.  Return -1 if the file is not found.</returns>
        public int Find(string name)
        {
            lock (this.mResource)
            {
                foreach (NonvolatileFileInfo fileInfo in this.mFileList)
                {
                    if (fileInfo.FileName.Equals(name, System.StringComparison.InvariantCultureIgnoreCase))
                    {
                        return fileInfo.FileId;
                    }
                }

                return -1;
            }
        }

        #region Private Methods and Fields

        /// <summary>
        /// Private method for read the file as string.
        /// </summary>
        /// <param name="flashReader"> FlashReader instance.</param>
        /// <param name="startingAddr"> Starting Flash address of file data</param>
        /// <param name="numberOfBytes"> The file size.</param>
        /// <returns>String representing the file data.</returns>
        private static string ReadFileAsString(Stream flashReader, 
                                               uint startingAddr, 
                                               uint numberOfBytes)
        {
            // The read starts at an 8-byte aligned address. For example, an offset of 13 reads
            // from 8 with 5 leading bytes, which are then skipped.
            uint preBytes = startingAddr & 7;                               // First read a block of bytes large enough to ensure we've read all the ASCII data, then compute
            byte[] data = new byte[numberOfBytes + preBytes];               // the true length of the string by scanning for the termination mark
            flashReader.Seek(startingAddr - preBytes, SeekOrigin.Begin);
            flashReader.Read(data, 0, data.Length);

            // Since resizing a string is REALLY inefficient, we're going to make an early pass through the 
            // null terminated string and convert it to use an ASCII termination since Flash doesn't like
            // to be written to with 0x00 (and causes a waiting for complete before writing the next byte
            // reduces performance drastically.
            for (int i = data.Length - 1; i >= 0; i--)
            {
                if (data[i] == 0)
                {
                    data[i] = 0xFF;
                }
            }

            // Find length of ASCII portion (\0xff terminated)
            int length = FindIndexOfFirstEndMark(data, (int)preBytes);

            // Remove the extra bytes and create the string
            return length == 0 ? string.Empty : new ASCIIEncoding().GetString(data, (int)preBytes, length);
        }

        /// <summary>
        /// Private method for read the file as byte array.
        /// </summary>
        /// <param name="flashReader"> FlashReader instance.</param>
        /// <param name="startingAddr"> Starting Flash address of file data</param>
        /// <param name="numberOfBytes"> The file size.</param>
        /// <returns>Byte array representing the file data.</returns>
        private static byte[] ReadFileAsBinary(Stream flashReader,
                                               uint startingAddr,
                                               uint numberOfBytes)
        {
            byte[] lengthBuffer = new byte[8];
            flashReader.Seek(startingAddr, SeekOrigin.Begin);
            flashReader.Read(lengthBuffer, 0, 8);

            uint dataLength = System.BitConverter.ToUInt32(lengthBuffer, 0);

            // A zero length, or a length larger than the file's space minus the 4-byte prefix, is
            // treated as unwritten or corrupt and gives an empty array instead of an exception.
            if (dataLength == 0 || dataLength > numberOfBytes - 4)
            {
                return new byte[0];
            }
            
            // copy the first data bytes (up to 4, read with the length) to the return buffer 
            byte[] b = new byte[dataLength];
            System.Array.Copy(lengthBuffer, 4, b, 0, System.Math.Min(4, (int)dataLength));
                
            if (dataLength > 4)
            {
                byte[] tmpBuffer = new byte[dataLength - 4];
                flashReader.Read(tmpBuffer, 0, tmpBuffer.Length);
                System.Array.Copy(tmpBuffer, 0, b, 4, tmpBuffer.Length);
            }

            return b;
        }
        
        /// <summary>
        /// Private method for get the nonvolatile file information of the provided file identifier.
        /// </summary>
        /// <param name="fileList">File System List of nonvolatile file information.</param>
        /// <param name="fileID">Nonvolatile file identifier.</param>
        /// <returns>Nonvolatile file information.</returns>
        private static NonvolatileFileInfo GetFileInfo(List<NonvolatileFileInfo> fileList, 
                                                       int fileID)
        {
            int i = -1;

            // The loop does not break, so the last match would win, but the constructor guarantees
            // IDs are unique.
            for (int index = 0; index < fileList.Count; index++)
            {
                if (fileList[index].FileId == fileID)
                {
                    i = index;
                }
            }

            if (i == -1)
            {
                // An unknown ID raises ApplicationException here, while FileType raises
                // InvalidParameterException for the same case.
                throw new ApplicationException("NonvolatileFileId: " + fileID + " Not Found.");
            }

            return fileList[i];
        }

        // This method goes through the file list and initializes all blocks in the file list with the specified
        // block number -- the block number includes the file ID of the first file in the block
        /// <summary>
        /// Private method for initialize data to write to nonvolatile file.
        /// <para>This method goes through the file list and initializes all blocks in the file list with the specified block number.</para>
        /// </summary>
        /// <param name="fileList">File system list of nonvolatile file information.</param>
        /// <param name="BlockNum">Nonvolatile file block number including the file ID of the first file in the block.</param>
        private static void InitBlocksDataToWriteToNull(IEnumerable<NonvolatileFileInfo> fileList, 
                                                        ushort BlockNum)
        {
            foreach (NonvolatileFileInfo fileInfo in fileList)
            {
                if (fileInfo.BlockNum == BlockNum)
                {
                    fileInfo.ClearDataToWrite();
                }
            }
        }

        /// <summary>
        /// Private method for find the end mark(0xff).
        /// </summary>
        /// <param name="data">Byte array containing end mark.</param>
        /// <param name="offset">Offset value of end mark's starting index.</param>
        /// <returns>First string length not including the end mark(0xff).</returns>
        private static int FindIndexOfFirstEndMark(byte[] data, int offset)
        {
            int i = offset;
            for (; i < data.Length; i++)
            {
                // If no 0xFF is found, the length runs to the end of the buffer, that is, the
                // whole file size.
                if (data[i] == 0xFF)
                {
                    break;
                }
            }

            return i - offset;
        }

        /// <summary>
        /// Private method for read unchanged data.
        /// </summary>
        /// <param name="block">Nonvolatile file flash block number.</param>
        private void ReadUnchangedData(ushort block)
        {
            // Before a shared block is rewritten, every file in it that is not staged is read back
            // and re-encoded into its stored form.
            ASCIIEncoding a = new ASCIIEncoding();

            foreach (NonvolatileFileInfo n in this.mFileList)
            {
                if (n.BlockNum == block && n.DataToWrite == null)
                {
                    switch (n.FileType)
                    {
                        case NonvolatileFileType.String:
                            {
                                string st = this.ReadFileAsString(n.FileId);
                                byte[] b = a.GetBytes(st);
                                // On reload, a string gets no 0xFF end mark and is only padded. A
                                // string that does not end on an even length still gets one 0xFF
                                // from the padding.
                                b = PadToEven(b);
                                n.SetDataToWrite(b);
                                break;
                            }

                        case NonvolatileFileType.Binary:
                            {
                                byte[] d = this.ReadFileAsBinary(n.FileId);
                                byte[] b = new byte[4 + d.Length];
                                System.Array.Copy(System.BitConverter.GetBytes((uint)d.Length), 0, b, 0, 4);
                                System.Array.Copy(d, 0, b, 4, d.Length);
                                b = PadToEven(b);
                                n.SetDataToWrite(b);
                                break;
                            }

                        default:
                            throw new InternalApplicationException(string.Format("Unhandled NonvolatileFileType '{0}'", n.FileType));
                    }
                }
            }
        }

        /// <summary>
        /// Private method for write the block of the flash.
        /// </summary>
        /// <param name="block">Nonvolatile file flash block number.</param>
        private void WriteBlock(ushort block)
        {
            // The extended address is taken from the first file in the list, not from the files in
            // this block, and it is 0 when the list is empty.
            FlashStream flashWriter = new FlashStream(
                this.mFlash, 
                block, 
                1, 
                this.mFileList.Count == 0 ? 0 : (int)this.mFileList[0].ExtendedAddress, 
                FileAccess.Write);

            // Write the data out in block-size chunks
            foreach (NonvolatileFileInfo n in this.mFileList)
            {
                // Null or empty staged data is skipped, so those bytes are left as they are after
                // the block is written.
                if (n.BlockNum == block && n.DataToWrite != null && n.DataToWrite.Length != 0)
                {
                    // The check is against Info, but the event is logged at Debug. Only the first
                    // 32 bytes are formatted, followed by "..." if there are more.
                    if (this.mLogger.LoggingLevel >= LogLevel.Info)
                    {
                        int m = System.Math.Min(n.DataToWrite.Length, 32);
                        StringBuilder sb = new StringBuilder();

                        for (int i = 0; i < m; i++)
                        {
                            sb.AppendFormat("0x{0:x},", n.DataToWrite[i]);
                        }

                        if (sb.Length > 0)
                        {
                            --sb.Length;
                        }

                        if (m < n.DataToWrite.Length)
                        {
                            sb.Append("...");
                        }

                        this.mLogger.LogAppend(
                            new LoggingEvent(
                                LogLevel.Debug, 
                                "FlashFileSystem.WriteBlock data = {0}", 
                                sb));
                    }

                    flashWriter.Write(n.RegionOffsetInBytes, n.DataToWrite);
                }
            }
        }

        /// <summary>
        /// Private method for zero pad to make the array length even.
        /// </summary>
        /// <param name="b">Target byte array.</param>
        /// <returns>Even byte array.</returns>
        private static byte[] PadToEven(byte[] b)
        {
            if ((b.Length & 1) == 1)
            {
                byte[] ret = new byte[b.Length + 1];
                System.Buffer.BlockCopy(b, 0, ret, 0, b.Length);
                // The pad byte is 0xFF rather than zero, matching the erased state and acting as a
                // string end mark.
                ret[b.Length] = 0xff;
                return ret;
            }

            return b;
        }
        #endregion
    }
}
