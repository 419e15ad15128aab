/*
 * Bridges an in-memory catalog of files to a block of bytes through a native library. Serialize
 * copies each dictionary entry into a new native file-system handle, asks the library for the
 * serialized size, and then serializes into a buffer of exactly that size. Deserialize goes the
 * other way: it rebuilds a native handle from the bytes and reads back the catalog and each file's
 * contents and timestamp. The native library must initialize before either path runs, and every
 * native handle is destroyed in a finally block once its data has been copied out.
 */
using Keysight.ModularInstruments.Core.Utility;

using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;

namespace Keysight.ModularInstruments.Core.FileSystem
{
    public static class UnmanagedBasicFileSystem
    {
        // Class copied from Instrument Common Libs/Serialization/BasicFileSystem.cs
        // changed SerializationLib.dll path because in BasicOSLib it will refer to our Serialization code instead of just serializing and deserializing.
        [DllImport("SerializationLib.dll", ExactSpelling = true, CharSet = CharSet.Ansi, SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr createBasicFileSystem(int capacity);
        [DllImport("SerializationLib.dll", ExactSpelling = true, CharSet = CharSet.Ansi, SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
        public static extern void destroyBasicFileSystem(IntPtr instance);
        [DllImport("SerializationLib.dll", ExactSpelling = true, CharSet = CharSet.Ansi, SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
        public static extern int serializeBasicFileSystem(IntPtr instance, byte[] buffer, int maxSize, [MarshalAs(UnmanagedType.Bool)] bool compress);
        [DllImport("SerializationLib.dll", ExactSpelling = true, CharSet = CharSet.Ansi, SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr deserializeBasicFileSystem(byte[] buffer, int size, [MarshalAs(UnmanagedType.Bool)] bool isCompressed);
        [DllImport("SerializationLib.dll", ExactSpelling = true, CharSet = CharSet.Ansi, SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
        public static extern int getBasicCatalog(IntPtr instance, StringBuilder filenames, int maxSize);
        [DllImport("SerializationLib.dll", ExactSpelling = true, CharSet = CharSet.Ansi, SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
        public static extern int getBasicFile(IntPtr instance, string filename, out long lastModified, [In, Out] byte[] contents, int maxSize);
        /// <summary>
        /// contents is marshalled in and out so the native side can fill the caller's array;
        /// passing an empty array with maxSize 0 only reports the file's size.
        /// </summary>
        [DllImport("SerializationLib.dll", ExactSpelling = true, CharSet = CharSet.Ansi, SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
        public static extern void addBasicFile(IntPtr instance, string filename, long lastModified, byte[] contents, int contentSize);

        public static byte[] Serialize(Dictionary<IDirectoryItem, byte[]> catalog, bool compress)
        {
            
            // Both public entry points check this first, so a missing or failed native library
            // surfaces as an exception rather than a failed P/Invoke.
            if (!UnmanagedSerializationLib.InitializeUnmanagedLibrary())
                throw new InternalApplicationException("Could not load/initialize serialization library");

            IntPtr instance = IntPtr.Zero;
            try
            {
                instance = Copy(catalog);
                
                // Two-pass size query: a null buffer with maxSize 0 returns the length needed, and
                // the second call fills a buffer of exactly that length with the same compress
                // flag.
                int length = serializeBasicFileSystem(instance, null, 0, compress);
                byte[] buffer = new byte[length];
                length = serializeBasicFileSystem(instance, buffer, length, compress);
                // The two passes must agree; a mismatch means the native output changed between
                // calls, so the buffer cannot be trusted.
                if (length != buffer.Length)
                    throw new InternalApplicationException(string.Format("Inconsistent serialization length ({0},{1})",length, buffer.Length));
                return buffer;
            }
            finally
            {
                // The handle comes from Copy(catalog), which destroys it itself and rethrows if
                // adding a file fails, so this only runs for a handle that was fully built or is
                // still IntPtr.Zero.
                destroyBasicFileSystem(instance);
                
            }
        }

        public static Dictionary<IDirectoryItem, byte[]> Deserialize(byte[] state, bool isCompressed)
        {
            if (!UnmanagedSerializationLib.InitializeUnmanagedLibrary())
                throw new InternalApplicationException("Could not load/initialize serialization library");

            IntPtr instance = IntPtr.Zero;
            try
            {
                // A zero handle means the native side rejected the bytes, for example data that is
                // not in the expected format or has the wrong isCompressed flag.
                instance = deserializeBasicFileSystem(state, state.Length, isCompressed);
                if (instance == IntPtr.Zero)
                    throw new InternalApplicationException("Failed to deserialize.");
                return Copy(instance);
            }
            finally
            {
                if (instance != IntPtr.Zero)
                    destroyBasicFileSystem(instance);
            }
        }

        private static Dictionary<IDirectoryItem, byte[]> Copy(IntPtr instance)
        {
            Dictionary<IDirectoryItem, byte[]> catalog = new Dictionary<IDirectoryItem, byte[]>();

            // retrieve the catalog and tokenize file names
            int maxSize = 16384;
            StringBuilder filenames = new StringBuilder(maxSize);
            // The native call returns the full catalog length even when it exceeds maxSize, which
            // is how a too-small first buffer is detected.
            int length = getBasicCatalog(instance, filenames, maxSize);
            if (length > maxSize)
            {
                // The capacity grows to the reported length plus one for the terminator, and the
                // catalog is fetched again. For example, a 20000-character catalog gives a
                // capacity of 20001.
                filenames.Capacity = length + 1;
                getBasicCatalog(instance, filenames, length);
            }
            if (length > 0)
            {
                // Character 8 separates file names in the catalog string. RemoveEmptyEntries drops
                // the empty token after a trailing separator and any empty token between doubled
                // separators.
                char[] delimiters = { (char)8 };// delimiters are backspaces.
                string[] tokens = filenames.ToString().Split(delimiters,  System.StringSplitOptions.RemoveEmptyEntries);
                byte[] noContents = new byte[0];
                foreach (string filename in tokens)
                {
                    long lastModified;
                    // The first call passes an empty array to learn the file size. Files that
                    // report a length of 0 are skipped, so empty files do not appear in the
                    // returned catalog.
                    length = getBasicFile(instance, filename, out lastModified, noContents, 0);
                    if (length > 0)
                    {
                        byte[] contents = new byte[length];
                        getBasicFile(instance, filename, out lastModified, contents, length);
                        IDirectoryItem item = new DirectoryItem(filename, length, UnmanagedSerializationLib.FromTimeT(lastModified));
                        // The indexer overwrites rather than throws, so a later item that compares
                        // equal to an earlier key replaces its contents.
                        catalog[item] = contents;
                    }
                }
            }
            return catalog;
        }

        private static IntPtr Copy(Dictionary<IDirectoryItem, byte[]> catalog)
        {
            // The native instance is created with a fixed capacity argument of 0x40000000,
            // whatever the size of the catalog.
            IntPtr instance = createBasicFileSystem(0x40000000);
            try
            {
                foreach (KeyValuePair<IDirectoryItem, byte[]> kvp in catalog)
                {
                    IDirectoryItem item = kvp.Key;
                    byte[] contents = kvp.Value;
                    // The timestamp is converted to the native time format and the full contents
                    // array is passed. A null value here throws at contents.Length, which reaches
                    // the catch below.
                    addBasicFile(instance, item.Name, UnmanagedSerializationLib.ToTimeT(item.LastModified), contents, contents.Length);
                }
            }
            catch
            {
                destroyBasicFileSystem(instance);
                throw;
            }
            return instance;
        }
    }
}
