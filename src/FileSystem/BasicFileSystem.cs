using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Runtime.Serialization.Formatters.Binary;
using System.Text.RegularExpressions;
using Keysight.ModularInstruments.Core.Utility;

namespace Keysight.ModularInstruments.Core.FileSystem
{
    /// <summary>
    ///	Implements a simple and compact file system module suitable for use on embedded
    ///	devices. Provides support for file storage on NVMEM, Flash or RAM using standard stream
    ///	operations.
    /// </summary>
    public class BasicFileSystem : IFileSystem
    {
        /// <summary>
        /// Set once a load has run, even one that failed and left an empty catalog, so later access
        /// never reloads the backing store on its own.
        /// </summary>
        private bool mIsInitialized;
        private readonly bool mIsAgilentFileSystem;
        private readonly Stream mReadStream;
        private readonly Stream mWriteStream;
        private readonly IErrorLog mErrorLog;
        /// <summary>
        /// Keys are the directory entries and values are the file contents; keys come from the
        /// constructors used here or from deserialization, so lookups go by name through FindFile.
        /// </summary>
        private Dictionary<IDirectoryItem, byte[]> mCatalog;

        private const string DEFAULT_NAME = "Default";
        private const int BACKINGSTORE_VERSION_FOR_TRUSS_CLASSIC = 1;
        private const int BACKINGSTORE_VERSION_FOR_TRUSS_CPP = 2;
        /// <summary>
        /// Two Int32 fields, version then total length, each written with BitConverter in the
        /// machine's byte order.
        /// </summary>
        private const int SIZEOF_BACKINGSTORE_HEADER = 8;

        /// <summary>
        /// Constructor setting read and write streams.
        /// </summary>
        public BasicFileSystem(Stream readStream, Stream writeStream, int maxSize)
            : this(DEFAULT_NAME, readStream, writeStream, maxSize, null, false) { }

        /// <summary>
        /// Constructor setting read and write streams.
        /// </summary>
        public BasicFileSystem(Stream readStream, Stream writeStream, int maxSize, IErrorLog errorLog)
            : this(DEFAULT_NAME, readStream, writeStream, maxSize, errorLog, false) { }

        /// <summary>
        /// Constructor setting read and write streams.
        /// </summary>
        public BasicFileSystem(string name, Stream readStream, Stream writeStream, int maxSize, IErrorLog errorLog)
            : this(name, readStream, writeStream, maxSize, errorLog, false) { }

        /// <summary>
        /// Constructor optionally recognizing Agilent serialization.
        /// </summary>
        public BasicFileSystem(Stream readStream, Stream writeStream, int maxSize, IErrorLog errorLog, bool isAgilentFileSystem)
            : this(DEFAULT_NAME, readStream, writeStream, maxSize, errorLog, isAgilentFileSystem) { }
        /// <summary>
        /// Constructor setting read and write streams.
        /// </summary>
        public BasicFileSystem(string name, Stream readStream, Stream writeStream, int maxSize, IErrorLog errorLog, bool isAgilentFileSystem)
        {
            Name = name;
            mReadStream = readStream;
            mWriteStream = writeStream;
            TotalCapacity = maxSize;
            mErrorLog = errorLog;
            mIsAgilentFileSystem = isAgilentFileSystem;
            UseTrussCppSerialization = false;
        }

        #region Public Interface

        /// <summary>
        /// A name used to identify this file system (e.g. FIR for FIR filters).
        /// </summary>
        public string Name { get; protected set; }

        /// <summary>
        /// Initializes the file system using the backing store (i.e. read from the
        /// read stream).
        /// </summary>
        public void LoadFromBackingStore()
        {
            // The handler is attached only for the duration of the load and detached in the
            // finally block, so it never stays on the application domain after this call.
            AppDomain.CurrentDomain.AssemblyResolve += Support.ResolveAssembly;
            try
            {
                if (mReadStream == null)
                {
                    // Nothing to read from
                    mCatalog = new Dictionary<IDirectoryItem, byte[]>();
                }
                else
                {
                    try
                    {
                        mReadStream.Seek(0, SeekOrigin.Begin);
                        // Leaves the stream positioned just past the header, so the following Read
                        // picks up the catalog body.
                        BackingStoreHeader header = ReadBackingStoreHeader(mReadStream);
                        // The header length already excludes the header itself, so a stored total
                        // of 108 against a capacity of 1000 gives 100 read here and 900 available.
                        AvailableCapacity = TotalCapacity - header.mLength;

                        // A blank or erased store (version 0 or -1) reports length 0 and loads as
                        // an empty catalog.
                        if (header.mLength <= 0)
                        {
                            // Nothing in there
                            mCatalog = new Dictionary<IDirectoryItem, byte[]>();
                        }
                        else
                        {
                            byte[] content = new byte[header.mLength];
                            mReadStream.Read(content, 0, content.Length);
                            mCatalog = DeserializeMe(header, content);
                        }
                    }
                    catch (Exception e)
                    {
                        // The error log is used only when no ErrorOccurred handler marked the
                        // error as handled; either way the exception is swallowed and an empty
                        // catalog with full capacity is used.
                        if (!OnError(ModularErrorEnums.NonvolatileReadError, e, null) && mErrorLog != null)
                        {
                            mErrorLog.AddInternalError(e.Message);
                        }
                        mCatalog = new Dictionary<IDirectoryItem, byte[]>();
                        AvailableCapacity = TotalCapacity;
                    }
                }
                // Set after both the success and the failure paths so LazyInitialize does not
                // retry a failed read.
                mIsInitialized = true;
                IsDirty = false;
            }
            finally
            {
                AppDomain.CurrentDomain.AssemblyResolve -= Support.ResolveAssembly;
            }
        }

        /// <summary>
        /// Requests flushing the file system to its backing store and will only write to
        /// the backing store of the file system is marked as dirty.
        /// </summary>
        public void StoreToBackingStore()
        {
            // A null write stream means read-only use, so the dirty flag stays set and no error is
            // raised.
            if (IsDirty && mWriteStream != null) //--not being able to write is ok (i.e. same file system as read)
            {
                try
                {
                    byte[] contentToSave = SerializeMe(mCatalog);

                    // The size checked includes the 8-byte header, because SerializeMe returns the
                    // header space as part of the buffer.
                    if (contentToSave.Length > TotalCapacity)
                    {
                        throw new Exception(string.Format("File system too large to write to backing store (requires {0}, available {1})", contentToSave.Length, TotalCapacity));
                    }
                    else if (contentToSave.Length > SIZEOF_BACKINGSTORE_HEADER)
                    {
                        // Fills the reserved first 8 bytes in place before the single write.
                        WriteBackingStoreHeader(contentToSave);
                        mWriteStream.Seek(0, SeekOrigin.Begin);
                        mWriteStream.Write(contentToSave, 0, contentToSave.Length);
                        mWriteStream.Flush();
                    }

                    AvailableCapacity = TotalCapacity - contentToSave.Length;
                    IsDirty = false;
                }
                catch (Exception e)
                {
                    // Unhandled write errors are rethrown with the catalog left unchanged and
                    // IsDirty still true, so a later call can try again.
                    if (!OnError(ModularErrorEnums.NonvolatileWriteError, e, null))
                    {
                        //(REL2.1.0) DE7090: Throw exception to the caller if error handler is not handled.
                        throw;
                    }
                }
            }
        }

        /// <summary>
        /// Indicates if the file system has changed since the last write to the backing
        /// store and calling StoreToBackingStore would result in an update to the backing
        /// store (i.e. file system is dirty).
        /// </summary>
        public bool IsDirty { get; private set; }

        /// <summary>
        /// The list of files currently in the file system. The returned list is a copy of
        /// the actual catalog and changes to the returned list will have no effect on the
        /// file system itself.
        /// </summary>
        public List<IDirectoryItem> Catalog
        {
            get
            {
                LazyInitialize();
                // A new list is built so the caller cannot change the catalog's key set.
                return new List<IDirectoryItem>(mCatalog.Keys);
            }
        }

        /// <summary>
        /// Orders entries by LastModified only; it throws rather than placing nulls.
        /// </summary>
        private class DirectoryItemDateComparer : IComparer<IDirectoryItem>
        {
            public int Compare(IDirectoryItem x, IDirectoryItem y)
            {
                if (x == null || y == null)
                {
                    throw new InternalApplicationException("DirectoryItemDateComparer cannot compare null objects");
                }
                return x.LastModified.CompareTo(y.LastModified);
            }
        }

        /// <summary>
        /// Returns a list of files in the catalog matching the given criteria.
        /// </summary>
        /// <param name="filenameRegex">Regular expression used to find files in Catalog. Appending ".*" will result in a catalog of all files matching the starting characters.</param>
        /// <returns>list of matching file names</returns>
        public List<IDirectoryItem> FindFiles(string filenameRegex)
        {
            LazyInitialize();

            List<IDirectoryItem> fileDateAndName = new List<IDirectoryItem>();

            foreach (IDirectoryItem directoryItem in this.mCatalog.Keys)
            {
                // Regex.IsMatch looks for a match anywhere in the name unless the pattern is
                // anchored, and matching ignores case using invariant culture.
                if(Regex.IsMatch( directoryItem.Name, filenameRegex, RegexOptions.CultureInvariant | RegexOptions.IgnoreCase))
                {
                    fileDateAndName.Add(directoryItem);
                }
            }

            if (fileDateAndName.Count > 1)
            {
                // (Rel2.1.0) EEDAN-934 and EEDAN-936: sort the list by date/time, with most recent file first.
                fileDateAndName.Sort(new DirectoryItemDateComparer());   // quicksort expects anti-symmetric comparison relation
                fileDateAndName.Reverse();
            }

            return fileDateAndName;
        }

        /// <summary>
        /// The available capacity in bytes.
        /// </summary>
        public int AvailableCapacity { get; private set; }

        /// <summary>
        /// The total capacity in bytes.
        /// </summary>
        public int TotalCapacity { get; private set; }

        /// <summary>
        /// Tests if a file already exists.
        /// </summary>
        public bool Exists(string name)
        {
            return FindFile(name) != null;
        }

        /// <summary>
        /// Removes a file from the file system.
        /// </summary>
        public void Remove(string name)
        {
            // Names match case-insensitively, so removing "ABC" also removes a file stored as
            // "abc".
            IDirectoryItem item = FindFile(name);
            if (item == null)
            {
                throw new FileNotFoundException(name);
            }
            mCatalog.Remove(item); //--update catalog

            IsDirty = true;
        }

        /// <summary>
        /// Writes a new file to the file system. Overwrites any existing file of same name.
        /// </summary>
        public void Write(string name, byte[] contents)
        {
            // See if the content is already there, delete if it is
            IDirectoryItem item = FindFile(name);
            // Removing first keeps a single entry per name when only the letter case differs; the
            // new entry takes the caller's spelling and the current time.
            if (item != null)
            {
                mCatalog.Remove(item); //--update catalog
            }
            // Throws NullReferenceException if contents is null, before the catalog is changed.
            item = new DirectoryItem(name, contents.Length); //--create directory item entry
            // The array is stored by reference, not copied, so later changes the caller makes to
            // it show up in the catalog.
            mCatalog[item] = contents;
            IsDirty = true;
        }

        /// <summary>
        /// Reads the content of a file from the file system.
        /// </summary>
        public byte[] Read(string name)
        {
            IDirectoryItem item = FindFile(name);
            if (item == null)
            {
                 throw new FileNotFoundException(string.Format("File not found: {0}", name));
            }

            // Returns the stored array itself, so changes to it alter the file without marking the
            // file system dirty.
            byte[] content = mCatalog[item];
            return content;
        }

        /// <summary>
        /// Error events raised by the file system.
        /// </summary>
        public event CoreErrorEventHandler ErrorOccurred;

        #endregion

        #region Non-Public Interface
        private void LazyInitialize()
        {
            if (!mIsInitialized)
            {
                LoadFromBackingStore();
            }
        }

        /// <summary>
        /// Finds a file in the catalog given its name. Returns null if not found/exists
        /// </summary>
        private IDirectoryItem FindFile(string name)
        {
            LazyInitialize();

            // A linear scan that compares with invariant culture and ignores case; the first match
            // is returned.
            foreach (IDirectoryItem fileInfo in mCatalog.Keys)
            {
                //--walk directory
                if (fileInfo.Name.Equals(name, StringComparison.InvariantCultureIgnoreCase))
                {
                    return fileInfo;
                }
            }

            //Not Found!
            return null;
        }

        // backing store header is encoded with:
        //      Sint32 version
        //      Sint32 length (total length of entire backing store, including length of header)
        private void WriteBackingStoreHeader(byte[] content)
        {
            BackingStoreHeader header = new BackingStoreHeader();
            header.mVersion = UseTrussCppSerialization ? BACKINGSTORE_VERSION_FOR_TRUSS_CPP : BACKINGSTORE_VERSION_FOR_TRUSS_CLASSIC;
            // The length stored is the whole buffer including the 8 header bytes, while
            // ReadBackingStoreHeader subtracts them again.
            header.mLength = content.Length;                    //--total length, including header

            WriteBackingStoreHeader(header, content);
        }

        /// <summary>
        /// Overwrites the first 8 bytes of content in place, which must be at least 8 bytes long.
        /// </summary>
        private void WriteBackingStoreHeader(BackingStoreHeader header, byte[] content)
        {
            byte[] versionBytes = BitConverter.GetBytes(header.mVersion);
            Int32 offset = 0;
            Array.Copy(versionBytes, 0, content, offset, versionBytes.Length);

            offset += versionBytes.Length;
            byte[] lengthBytes = BitConverter.GetBytes(header.mLength);
            Array.Copy(lengthBytes, 0, content, offset, lengthBytes.Length);
        }

        private BackingStoreHeader ReadBackingStoreHeader(Stream readStream)
        {
            BackingStoreHeader header = new BackingStoreHeader();
            Byte[] storeHeader = new Byte[sizeof(Int32)];

            // An empty stream returns 0 bytes and is treated as an empty store rather than as an
            // error.
            long bytesRead = readStream.Read(storeHeader, 0, 4);
            if (bytesRead == 0)
            {
                header.mVersion = 0;
                header.mLength = 0;
                return header;
            }

            header.mVersion = BitConverter.ToInt32(storeHeader, 0);
            switch (header.mVersion)
            {
                case BACKINGSTORE_VERSION_FOR_TRUSS_CLASSIC:
                case BACKINGSTORE_VERSION_FOR_TRUSS_CPP:
                    readStream.Read(storeHeader, 0, 4);
                    // Turns the stored total length into the body length, so a stored 108 gives
                    // 100.
                    header.mLength = BitConverter.ToInt32(storeHeader, 0) - SIZEOF_BACKINGSTORE_HEADER;
                    break;

                case 0:
                // Both 0 and -1 count as uninitialized memory (all bytes zero or all bytes 0xFF),
                // so the store loads as empty.
                case -1:
                    header.mVersion = 0;
                    header.mLength = 0;
                    return header;

                default:
                    throw new Exception(string.Format("Unrecognized backing store version ({0}), uninitialized content?", header.mVersion));
            }

            // A negative result, meaning a stored total under 8, or a body larger than the
            // capacity is rejected as corrupt and reaches the load error path.
            if (header.mLength > TotalCapacity || header.mLength < 0)
            {
                throw new Exception(string.Format("Invalid backing store field: length ({0}), uninitialized content?", header.mLength));
            }

            return header;
        }

        private struct BackingStoreHeader
        {
            public int mVersion;
            public int mLength;
        }

        /// <summary>
        /// Central error handling routine.
        /// </summary>
        /// <param name="code">Error code from IEventConstants.</param>
        /// <param name="ex">The exception raised in case of a source error (can be null).</param>
        /// <param name="details">Custom data specific to the particular error (can be null).</param>
        /// <returns>A value indicating if the error was already handled by the event.</returns>
        private bool OnError(ModularErrorEnums code, Exception ex, object details)
        {
            IErrorEventArgs eventArgs = new CoreErrorEventArgs(code, ex, details);
            // Exceptions from handlers are swallowed, so the result depends only on the IsHandled
            // flag a handler set before it threw.
            if (ErrorOccurred != null)
            {
                try
                {
                    ErrorOccurred(this, eventArgs);
                }
                catch
                {
                    // Can't step on each other's toes
                }
            }
            return eventArgs.IsHandled;
        }

        /// <summary>
        /// Selects the format of the next save only; loading picks the format from the header
        /// version.
        /// </summary>
        public bool UseTrussCppSerialization { get; set; }

        private Dictionary<IDirectoryItem, byte[]> DeserializeMe(BackingStoreHeader header, byte[] content)
        {
            //-------------------------------------------------------------------------------------
            // attempt c++ serialization (USB otf signal len can be long enough to mimic c# header)
            //-------------------------------------------------------------------------------------
            if (header.mVersion != BACKINGSTORE_VERSION_FOR_TRUSS_CLASSIC)
            {
                BackingStoreHeader newHeader = new BackingStoreHeader();
                newHeader.mVersion = header.mVersion;
                // Rebuilds the full buffer with its header, because the C++ deserializer
                // expects the header that the caller stripped off.
                newHeader.mLength = header.mLength + SIZEOF_BACKINGSTORE_HEADER;
                byte[] forCppContent = new byte[newHeader.mLength];
                WriteBackingStoreHeader(newHeader, forCppContent);
                Array.Copy(content, 0, forCppContent, SIZEOF_BACKINGSTORE_HEADER, content.Length);   // copy filesystem back in after the header

                Dictionary<IDirectoryItem, byte[]> cppCatalog = UnmanagedBasicFileSystem.Deserialize(forCppContent, true);
                if ((cppCatalog != null) && (cppCatalog.Count > 0))
                {
                    return cppCatalog;
                }
            }

            //-------------------------------------------------------------------------------------
            // c# serialization (DacQuad truss: be able to read backing stores from old firmware)
            //-------------------------------------------------------------------------------------
            if (header.mVersion != BACKINGSTORE_VERSION_FOR_TRUSS_CPP)
            {
                BinaryFormatter format = new BinaryFormatter();
                // The binder maps old namespaces and throws SerializationException for any type
                // outside the permitted set.
                format.Binder = new DirectoryItemBinder();  // Remap from older Agilent namespaces
                MemoryStream bufferStream = new MemoryStream(content);
                bufferStream.Seek(0, SeekOrigin.Begin);
                GZipStream zipStream = new GZipStream(bufferStream, CompressionMode.Decompress);
                return (Dictionary<IDirectoryItem, byte[]>)format.Deserialize(zipStream);
            }
            else
            {
                return new Dictionary<IDirectoryItem, byte[]>();
            }
        }

        private byte[] SerializeMe(Dictionary<IDirectoryItem, byte[]> catalog)
        {
            if (UseTrussCppSerialization)
            {
                return UnmanagedBasicFileSystem.Serialize(catalog, true);
            }

            MemoryStream bufferStream = new MemoryStream();
            BinaryFormatter format = new BinaryFormatter();

            // The below is a bit confusing:
            //      The BinaryFormatter has Agilent namespaces baked in
            //      The file system needs Keysight namespaces
            //
            // To address this, if we are the Agilent file system we serialize here before compression.
            // This serialized (still Agilent) data will then be remapped to Keysight at deserialize time.
            if (mIsAgilentFileSystem)
            {
                // First convert to LLIO compatible serializable dictionary
                Dictionary<Agilent.ModularInstruments.Core.FileSystem.IDirectoryItem, byte[]> agilentCatalog = new Dictionary<Agilent.ModularInstruments.Core.FileSystem.IDirectoryItem, byte[]>();
                foreach(KeyValuePair<IDirectoryItem, byte[]> item in mCatalog)
                {
                    IDirectoryItem diItem = item.Key;   // Shortcut
                    Agilent.ModularInstruments.Core.FileSystem.IDirectoryItem agilentItem = new Agilent.ModularInstruments.Core.FileSystem.DirectoryItem(diItem.Name, diItem.Size, diItem.LastModified);
                    agilentCatalog[agilentItem] = item.Value;
                }

                // Serialize the Agilent catalog
                format.Serialize(bufferStream, agilentCatalog);
            }
            else
            {
                format.Serialize(bufferStream, catalog);
            }
            // MemoryStream.ToArray still works after Close, so the serialized bytes can be read
            // here.
            bufferStream.Flush();
            bufferStream.Close();
            byte[] agilentBuffer = bufferStream.ToArray(); // Convenient byte array, IDirectoryItem and DirectoryItem are remapped at deserialize time to Keysight namespaces

            // Prepend size filler
            bufferStream = new MemoryStream();
            // Zero bytes fill the space that WriteBackingStoreHeader overwrites once the final
            // length is known.
            byte[] filler = new byte[SIZEOF_BACKINGSTORE_HEADER];    // Reserve space for completed header
            bufferStream.Write(filler, 0, filler.Length);

            // Compress
            GZipStream zipStream = new GZipStream(bufferStream, CompressionMode.Compress);
            zipStream.Write(agilentBuffer, 0, agilentBuffer.Length);
            zipStream.Flush();
            bufferStream.Flush();
            // Closing the GZip stream writes the final compressed block and also closes
            // bufferStream; ToArray still returns the full contents.
            zipStream.Close();

            // Return the data
            return bufferStream.ToArray();
        }
        #endregion
    }
}
