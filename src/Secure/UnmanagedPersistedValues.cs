/*
 * Bridges managed PersistedValues objects and an unmanaged serialization library through P/Invoke,
 * converting them to byte arrays and back. Serialize builds an unmanaged object from the managed
 * one and asks the library how long the serialized form is. It then fills an array of exactly that
 * length. Deserialize lets the library parse the bytes into an unmanaged object, then copies its
 * header, signature and two key/value sets (authorized and public) into a new PersistedValues.
 * Both public methods first check that the library is loaded, and every unmanaged object they
 * create is destroyed before they return or throw.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;
using Keysight.ModularInstruments.Core.Utility;

namespace Keysight.ModularInstruments.Core.Secure
{
    /// <summary>
    /// This class declares the unmanaged function signatures for all the calls into SerializationLib.dll.,
    /// plus the code for serializing and deserializing to fully managed byte arrays and C# objects.
    /// </summary>
    public static class UnmanagedPersistedValues
    {
        #region Unmanaged API calls

        /// <summary>
        /// Creates an empty unmanaged values object and returns its handle, which the caller owns
        /// and must release with destroyPersistedValues, as Serialize does in its finally block.
        /// </summary>
        [DllImport("SerializationLib.dll",
            EntryPoint = "createPersistedValues",
            CharSet = CharSet.Ansi,
            SetLastError = true,
            CallingConvention = CallingConvention.Cdecl,
            ExactSpelling = true)]
        public static extern IntPtr createPersistedValues();

        /// <summary>
        /// Releases an object obtained from createPersistedValues or deserializePersistedValues;
        /// Serialize, Deserialize and Copy(PersistedValues) each call it so no unmanaged object
        /// outlives the call that made it.
        /// </summary>
        [DllImport("SerializationLib.dll",
            EntryPoint = "destroyPersistedValues",
            CharSet = CharSet.Ansi,
            SetLastError = true,
            CallingConvention = CallingConvention.Cdecl,
            ExactSpelling = true)]
        public static extern void destroyPersistedValues(
            IntPtr instance);

        /// <summary>
        /// Returns the serialized length. Serialize calls it first with a null buffer and zero
        /// maxSize to learn that length, then again with an array of that length, passing the same
        /// compress flag both times so the two results agree.
        /// </summary>
        [DllImport("SerializationLib.dll",
            EntryPoint = "serializePersistedValues",
            CharSet = CharSet.Ansi,
            SetLastError = true,
            CallingConvention = CallingConvention.Cdecl,
            ExactSpelling = true)]
        public static extern int serializePersistedValues(
            IntPtr instance,
            byte[] buffer,
            int maxSize,
            bool compress);

        /// <summary>
        /// Parses size bytes of buffer into a new unmanaged object and returns its handle.
        /// Deserialize treats a zero handle as a failed parse; for any other handle it owns the
        /// object and destroys it after copying.
        /// </summary>
        [DllImport("SerializationLib.dll",
            EntryPoint = "deserializePersistedValues",
            CharSet = CharSet.Ansi,
            SetLastError = true,
            CallingConvention = CallingConvention.Cdecl,
            ExactSpelling = true)]
        public static extern IntPtr deserializePersistedValues(
            byte[] buffer,
            int size,
            bool isCompressed);

        /// <summary>
        /// Reads the header: the write count comes back through the out parameter, and the version
        /// text is written into the StringBuilder, whose capacity is passed as maxSize.
        /// </summary>
        [DllImport("SerializationLib.dll",
            EntryPoint = "getPersistedValuesHeader",
            CharSet = CharSet.Ansi,
            SetLastError = true,
            CallingConvention = CallingConvention.Cdecl,
            ExactSpelling = true)]
        public static extern void getPersistedValuesHeader(
            IntPtr instance,
            out long writeCount,
            StringBuilder version,
            int maxSize);

        /// <summary>
        /// Stores the write count and version text, the version marshalled as a null-terminated
        /// ANSI string; the returned pointer is not used in this file.
        /// </summary>
        [DllImport("SerializationLib.dll",
            EntryPoint = "setPersistedValuesHeader",
            CharSet = CharSet.Ansi,
            SetLastError = true,
            CallingConvention = CallingConvention.Cdecl,
            ExactSpelling = true)]
        public static extern IntPtr setPersistedValuesHeader(
            IntPtr instance,
            long writeCount,
            [MarshalAs(UnmanagedType.LPStr)] string version);

        /// <summary>
        /// Writes the stored signature text into the StringBuilder, limited to maxSize characters;
        /// Copy(IntPtr) ignores the returned pointer and reads the builder instead.
        /// </summary>
        [DllImport("SerializationLib.dll",
            EntryPoint = "getPersistedValuesSignature",
            CharSet = CharSet.Ansi,
            SetLastError = true,
            CallingConvention = CallingConvention.Cdecl,
            ExactSpelling = true)]
        public static extern IntPtr getPersistedValuesSignature(
            IntPtr instance,
            StringBuilder signature,
            int maxSize);

        /// <summary>
        /// Stores the signature as an ANSI string; Copy(PersistedValues) writes it right after the
        /// header and before any setting.
        /// </summary>
        [DllImport("SerializationLib.dll",
            EntryPoint = "setPersistedValuesSignature",
            CharSet = CharSet.Ansi,
            SetLastError = true,
            CallingConvention = CallingConvention.Cdecl,
            ExactSpelling = true)]
        public static extern IntPtr setPersistedValuesSignature(
            IntPtr instance,
            [MarshalAs(UnmanagedType.LPStr)] string signature);

        /// <summary>
        /// Adds an authorized byte under key. The authorized adders below each take one C# type,
        /// and Copy(IntPtr) reads such entries back when the key,type list names them uint8_t,
        /// int32_t, uint32_t, int64_t, uint64_t, double, string or vector&lt;string&gt;.
        /// </summary>
        [DllImport("SerializationLib.dll",
            EntryPoint = "addAuthorizedUInt8",
            CharSet = CharSet.Ansi,
            SetLastError = true,
            CallingConvention = CallingConvention.Cdecl,
            ExactSpelling = true)]
        public static extern void addAuthorizedUInt8(
            IntPtr instance,
            [MarshalAs(UnmanagedType.LPStr)] string key,
            byte value);

        [DllImport("SerializationLib.dll",
            EntryPoint = "addAuthorizedInt32",
            CharSet = CharSet.Ansi,
            SetLastError = true,
            CallingConvention = CallingConvention.Cdecl,
            ExactSpelling = true)]
        public static extern void addAuthorizedInt32(
            IntPtr instance,
            [MarshalAs(UnmanagedType.LPStr)] string key,
            int value);

        [DllImport("SerializationLib.dll",
            EntryPoint = "addAuthorizedUInt32",
            CharSet = CharSet.Ansi,
            SetLastError = true,
            CallingConvention = CallingConvention.Cdecl,
            ExactSpelling = true)]
        public static extern void addAuthorizedUInt32(
            IntPtr instance,
            [MarshalAs(UnmanagedType.LPStr)] string key,
            uint value);

        /// <summary>
        /// Besides long values, Copy(PersistedValues) also routes DateTime values here after
        /// ToTimeT converts them, so those come back from a round trip as long.
        /// </summary>
        [DllImport("SerializationLib.dll",
            EntryPoint = "addAuthorizedInt64",
            CharSet = CharSet.Ansi,
            SetLastError = true,
            CallingConvention = CallingConvention.Cdecl,
            ExactSpelling = true)]
        public static extern void addAuthorizedInt64(
            IntPtr instance,
            [MarshalAs(UnmanagedType.LPStr)] string key,
            long value);

        [DllImport("SerializationLib.dll",
            EntryPoint = "addAuthorizedUInt64",
            CharSet = CharSet.Ansi,
            SetLastError = true,
            CallingConvention = CallingConvention.Cdecl,
            ExactSpelling = true)]
        public static extern void addAuthorizedUInt64(
            IntPtr instance,
            [MarshalAs(UnmanagedType.LPStr)] string key,
            ulong value);

        [DllImport("SerializationLib.dll",
            EntryPoint = "addAuthorizedDouble",
            CharSet = CharSet.Ansi,
            SetLastError = true,
            CallingConvention = CallingConvention.Cdecl,
            ExactSpelling = true)]
        public static extern void addAuthorizedDouble(
            IntPtr instance,
            [MarshalAs(UnmanagedType.LPStr)] string key,
            double value);

        /// <summary>
        /// Both key and value are marshalled as null-terminated ANSI strings, so characters outside
        /// the ANSI code page are not carried as typed.
        /// </summary>
        [DllImport("SerializationLib.dll",
            EntryPoint = "addAuthorizedString",
            CharSet = CharSet.Ansi,
            SetLastError = true,
            CallingConvention = CallingConvention.Cdecl,
            ExactSpelling = true)]
        public static extern void addAuthorizedString(
            IntPtr instance,
            [MarshalAs(UnmanagedType.LPStr)] string key,
            [MarshalAs(UnmanagedType.LPStr)] string value);

        /// <summary>
        /// Appends one element to the string list under key; Copy(PersistedValues) calls it once
        /// per list item, so a list is built by repeated calls in list order.
        /// </summary>
        [DllImport("SerializationLib.dll",
            EntryPoint = "addAuthorizedVectorString",
            CharSet = CharSet.Ansi,
            SetLastError = true,
            CallingConvention = CallingConvention.Cdecl,
            ExactSpelling = true)]
        public static extern void addAuthorizedVectorString(
            IntPtr instance,
            [MarshalAs(UnmanagedType.LPStr)] string key,
            [MarshalAs(UnmanagedType.LPStr)] string value);

        /// <summary>
        /// Public counterpart of addAuthorizedUInt8; the public adders mirror the authorized ones
        /// but fill a separate set that Copy(IntPtr) reads into mPublicSettings.
        /// </summary>
        [DllImport("SerializationLib.dll",
            EntryPoint = "addPublicUInt8",
            CharSet = CharSet.Ansi,
            SetLastError = true,
            CallingConvention = CallingConvention.Cdecl,
            ExactSpelling = true)]
        public static extern void addPublicUInt8(
            IntPtr instance,
            [MarshalAs(UnmanagedType.LPStr)] string key,
            byte value);

        [DllImport("SerializationLib.dll",
            EntryPoint = "addPublicInt32",
            CharSet = CharSet.Ansi,
            SetLastError = true,
            CallingConvention = CallingConvention.Cdecl,
            ExactSpelling = true)]
        public static extern void addPublicInt32(
            IntPtr instance,
            [MarshalAs(UnmanagedType.LPStr)] string key,
            int value);

        [DllImport("SerializationLib.dll",
            EntryPoint = "addPublicUInt32",
            CharSet = CharSet.Ansi,
            SetLastError = true,
            CallingConvention = CallingConvention.Cdecl,
            ExactSpelling = true)]
        public static extern void addPublicUInt32(
            IntPtr instance,
            [MarshalAs(UnmanagedType.LPStr)] string key,
            uint value);

        /// <summary>
        /// Also receives public DateTime values after ToTimeT converts them, the same as the
        /// authorized int64 adder.
        /// </summary>
        [DllImport("SerializationLib.dll",
            EntryPoint = "addPublicInt64",
            CharSet = CharSet.Ansi,
            SetLastError = true,
            CallingConvention = CallingConvention.Cdecl,
            ExactSpelling = true)]
        public static extern void addPublicInt64(
    IntPtr instance,
    [MarshalAs(UnmanagedType.LPStr)] string key,
    long value);

        [DllImport("SerializationLib.dll",
            EntryPoint = "addPublicUInt64",
            CharSet = CharSet.Ansi,
            SetLastError = true,
            CallingConvention = CallingConvention.Cdecl,
            ExactSpelling = true)]
        public static extern void addPublicUInt64(
            IntPtr instance,
            [MarshalAs(UnmanagedType.LPStr)] string key,
            ulong value);

        [DllImport("SerializationLib.dll",
            EntryPoint = "addPublicDouble",
            CharSet = CharSet.Ansi,
            SetLastError = true,
            CallingConvention = CallingConvention.Cdecl,
            ExactSpelling = true)]
        public static extern void addPublicDouble(
            IntPtr instance,
            [MarshalAs(UnmanagedType.LPStr)] string key,
            double value);

        [DllImport("SerializationLib.dll",
            EntryPoint = "addPublicString",
            CharSet = CharSet.Ansi,
            SetLastError = true,
            CallingConvention = CallingConvention.Cdecl,
            ExactSpelling = true)]
        public static extern void addPublicString(
            IntPtr instance,
            [MarshalAs(UnmanagedType.LPStr)] string key,
            [MarshalAs(UnmanagedType.LPStr)] string value);

        /// <summary>
        /// Appends one element to a public string list, called once per list item just like the
        /// authorized version.
        /// </summary>
        [DllImport("SerializationLib.dll",
            EntryPoint = "addPublicVectorString",
            CharSet = CharSet.Ansi,
            SetLastError = true,
            CallingConvention = CallingConvention.Cdecl,
            ExactSpelling = true)]
        public static extern void addPublicVectorString(
            IntPtr instance,
            [MarshalAs(UnmanagedType.LPStr)] string key,
            [MarshalAs(UnmanagedType.LPStr)] string value);

        /// <summary>
        /// Writes the authorized entries as comma-separated key,type pairs into the StringBuilder
        /// and returns the length the full list needs. Copy(IntPtr) compares that return with its
        /// buffer size and calls again with a larger buffer when it is bigger.
        /// </summary>
        [DllImport("SerializationLib.dll",
            EntryPoint = "getAuthorizedKeysAndTypes",
            CharSet = CharSet.Ansi,
            SetLastError = true,
            CallingConvention = CallingConvention.Cdecl,
            ExactSpelling = true)]
        public static extern int getAuthorizedKeysAndTypes(
            IntPtr instance,
            StringBuilder value,
            int maxSize);

        /// <summary>
        /// Public counterpart of getAuthorizedKeysAndTypes, parsed and retried by Copy(IntPtr) in
        /// the same way.
        /// </summary>
        [DllImport("SerializationLib.dll",
            EntryPoint = "getPublicKeysAndTypes",
            CharSet = CharSet.Ansi,
            SetLastError = true,
            CallingConvention = CallingConvention.Cdecl,
            ExactSpelling = true)]
        public static extern int getPublicKeysAndTypes(
            IntPtr instance,
            StringBuilder value,
            int maxSize);

        /// <summary>
        /// Reads an authorized byte by key and returns whether it succeeded. When a getter returns
        /// false, Copy(IntPtr) leaves the key out of the result; the numeric getters below follow
        /// the same pattern.
        /// </summary>
        [DllImport("SerializationLib.dll",
            EntryPoint = "getAuthorizedUInt8",
            CharSet = CharSet.Ansi,
            SetLastError = true,
            CallingConvention = CallingConvention.Cdecl,
            ExactSpelling = true)]
        public static extern bool getAuthorizedUInt8(
            IntPtr instance,
            [MarshalAs(UnmanagedType.LPStr)]string key,
            out byte value);

        [DllImport("SerializationLib.dll",
            EntryPoint = "getAuthorizedInt32",
            CharSet = CharSet.Ansi,
            SetLastError = true,
            CallingConvention = CallingConvention.Cdecl,
            ExactSpelling = true)]
        public static extern bool getAuthorizedInt32(
            IntPtr instance,
            [MarshalAs(UnmanagedType.LPStr)] string key,
            out int value);

        [DllImport("SerializationLib.dll",
            EntryPoint = "getAuthorizedUInt32",
            CharSet = CharSet.Ansi,
            SetLastError = true,
            CallingConvention = CallingConvention.Cdecl,
            ExactSpelling = true)]
        public static extern bool getAuthorizedUInt32(
            IntPtr instance,
            [MarshalAs(UnmanagedType.LPStr)] string key,
            out uint value);

        [DllImport("SerializationLib.dll",
            EntryPoint = "getAuthorizedInt64",
            CharSet = CharSet.Ansi,
            SetLastError = true,
            CallingConvention = CallingConvention.Cdecl,
            ExactSpelling = true)]
        public static extern bool getAuthorizedInt64(
            IntPtr instance,
            [MarshalAs(UnmanagedType.LPStr)] string key,
            out long value);

        [DllImport("SerializationLib.dll",
            EntryPoint = "getAuthorizedUInt64",
            CharSet = CharSet.Ansi,
            SetLastError = true,
            CallingConvention = CallingConvention.Cdecl,
            ExactSpelling = true)]
        public static extern bool getAuthorizedUInt64(
            IntPtr instance,
            [MarshalAs(UnmanagedType.LPStr)]string key,
            out ulong value);

        [DllImport("SerializationLib.dll",
            EntryPoint = "getAuthorizedDouble",
            CharSet = CharSet.Ansi,
            SetLastError = true,
            CallingConvention = CallingConvention.Cdecl,
            ExactSpelling = true)]
        public static extern bool getAuthorizedDouble(
            IntPtr instance,
            [MarshalAs(UnmanagedType.LPStr)] string key,
            out double value);

        /// <summary>
        /// Copies the string for key into the StringBuilder up to maxSize characters and returns
        /// whether the read succeeded.
        /// </summary>
        [DllImport("SerializationLib.dll",
            EntryPoint = "getAuthorizedString",
            CharSet = CharSet.Ansi,
            SetLastError = true,
            CallingConvention = CallingConvention.Cdecl,
            ExactSpelling = true)]
        public static extern bool getAuthorizedString(
            IntPtr instance,
            [MarshalAs(UnmanagedType.LPStr)] string key,
            StringBuilder value,
            int maxSize);

        /// <summary>
        /// Reads element index of the string list under key; Copy(IntPtr) walks index from zero and
        /// treats the first false as the end of the list.
        /// </summary>
        [DllImport("SerializationLib.dll",
            EntryPoint = "getAuthorizedVectorString",
            CharSet = CharSet.Ansi,
            SetLastError = true,
            CallingConvention = CallingConvention.Cdecl,
            ExactSpelling = true)]
        public static extern bool getAuthorizedVectorString(
    IntPtr instance,
    [MarshalAs(UnmanagedType.LPStr)] string key,
    int index,
    StringBuilder value,
    int maxSize);

        /// <summary>
        /// Public getters mirror the authorized ones one for one and return false under the same
        /// conditions Copy(IntPtr) checks for.
        /// </summary>
        [DllImport("SerializationLib.dll",
            EntryPoint = "getPublicUInt8",
            CharSet = CharSet.Ansi,
            SetLastError = true,
            CallingConvention = CallingConvention.Cdecl,
            ExactSpelling = true)]
        public static extern bool getPublicUInt8(
            IntPtr instance,
            [MarshalAs(UnmanagedType.LPStr)] string key,
            out byte value);

        [DllImport("SerializationLib.dll",
            EntryPoint = "getPublicInt32",
            CharSet = CharSet.Ansi,
            SetLastError = true,
            CallingConvention = CallingConvention.Cdecl,
            ExactSpelling = true)]
        public static extern bool getPublicInt32(
            IntPtr instance,
            [MarshalAs(UnmanagedType.LPStr)] string key,
            out int value);

        [DllImport("SerializationLib.dll",
            EntryPoint = "getPublicUInt32",
            CharSet = CharSet.Ansi,
            SetLastError = true,
            CallingConvention = CallingConvention.Cdecl,
            ExactSpelling = true)]
        public static extern bool getPublicUInt32(
            IntPtr instance,
            [MarshalAs(UnmanagedType.LPStr)] string key,
            out uint value);

        [DllImport("SerializationLib.dll",
            EntryPoint = "getPublicInt64",
            CharSet = CharSet.Ansi,
            SetLastError = true,
            CallingConvention = CallingConvention.Cdecl,
            ExactSpelling = true)]
        public static extern bool getPublicInt64(
            IntPtr instance,
            [MarshalAs(UnmanagedType.LPStr)] string key,
            out long value);

        [DllImport("SerializationLib.dll",
            EntryPoint = "getPublicUInt64",
            CharSet = CharSet.Ansi,
            SetLastError = true,
            CallingConvention = CallingConvention.Cdecl,
            ExactSpelling = true)]
        public static extern bool getPublicUInt64(
            IntPtr instance,
            [MarshalAs(UnmanagedType.LPStr)] string key,
            out ulong value);

        [DllImport("SerializationLib.dll",
            EntryPoint = "getPublicDouble",
            CharSet = CharSet.Ansi,
            SetLastError = true,
            CallingConvention = CallingConvention.Cdecl,
            ExactSpelling = true)]
        public static extern bool getPublicDouble(
            IntPtr instance,
            [MarshalAs(UnmanagedType.LPStr)] string key,
            out double value);

        [DllImport("SerializationLib.dll",
            EntryPoint = "getPublicString",
            CharSet = CharSet.Ansi,
            SetLastError = true,
            CallingConvention = CallingConvention.Cdecl,
            ExactSpelling = true)]
        public static extern bool getPublicString(
            IntPtr instance,
            [MarshalAs(UnmanagedType.LPStr)] string key,
            StringBuilder value,
            int maxSize);

        /// <summary>
        /// Reads one element of a public string list by index, walked from zero by Copy(IntPtr)
        /// until it returns false.
        /// </summary>
        [DllImport("SerializationLib.dll",
            EntryPoint = "getPublicVectorString",
            CharSet = CharSet.Ansi,
            SetLastError = true,
            CallingConvention = CallingConvention.Cdecl,
            ExactSpelling = true)]
        public static extern bool getPublicVectorString(
    IntPtr instance,
    [MarshalAs(UnmanagedType.LPStr)] string key,
    int index,
    StringBuilder value,
    int maxSize);
        #endregion

        #region serialization utility functions

        /// <summary>
        /// Converts values into the library's byte format, compressed when compress is true, and
        /// throws InternalApplicationException when the library cannot be loaded or the two sizing
        /// calls disagree.
        /// </summary>
        public static byte[] Serialize(PersistedValues values, bool compress)
        {
            // Stops with an exception before any imported function is called if the library
            // reports it could not be loaded or initialized.
            if (!UnmanagedSerializationLib.InitializeUnmanagedLibrary())
            {
                throw new InternalApplicationException("Could not load/initialize serialization library");
            }

            // Declared outside the try so the finally block can release whatever handle Copy
            // returned.
            var instance = IntPtr.Zero;

            // Two-pass sizing: with a null buffer and maxSize 0 the first call only reports the
            // length, e.g. 180. A 180-byte array is then allocated and passed with maxSize 180 for
            // the real write.
            try
            {
                // create/copy the unmanaged object
                instance = Copy(values);

                // get the necessary buffer size
                int size = serializePersistedValues(instance, null, 0, compress);

                // declare buffer
                var result = new byte[size];

                // serialize the object
                size = serializePersistedValues(instance, result, size, compress);

                // A second length that differs from the first, e.g. 176 written into a 180-byte
                // array, would leave the array holding unused or missing bytes, so the mismatch is
                // reported with both numbers instead of being returned.
                if (size != result.Length)
                {
                    throw new InternalApplicationException($"Inconsistent serialization length ({size},{result.Length})");
                }

                // return it to caller
                return result;
            }
            finally
            {
                // deallocate the unmanaged object
                destroyPersistedValues(instance);
            }
        }

        /// <summary>
        /// Parses bytes produced by Serialize back into a new PersistedValues; isCompressed
        /// describes how the bytes were written. The library parses the array into an unmanaged
        /// object, Copy(IntPtr) copies its contents into managed dictionaries, and the object is
        /// destroyed whether or not the copy succeeds.
        /// </summary>
        public static PersistedValues Deserialize(byte[] state, bool isCompressed)
        {
            if (!UnmanagedSerializationLib.InitializeUnmanagedLibrary())
            {
                throw new InternalApplicationException("Could not load/initialize serialization library");
            }

            var instance = IntPtr.Zero;

            try
            {
                // The whole array is handed to the library with its full length; state must not be
                // null, since its Length is read here.
                instance = deserializePersistedValues(state, state.Length, isCompressed);

                // A zero handle is the failure signal, and the finally block skips destroying it.
                if (instance == IntPtr.Zero)
                {
                    throw new InternalApplicationException("Failed to deserialize.");
                }

                // Copy reads everything into managed values and strings before returning, so the
                // result stays valid after the finally block destroys the unmanaged object.
                return Copy(instance);
            }
            finally
            {
                // Only a handle the library actually returned is passed to destroyPersistedValues.
                if (instance != IntPtr.Zero)
                {
                    destroyPersistedValues(instance);
                }
            }
        }

        /// <summary>
        /// Builds a managed PersistedValues from an unmanaged object the caller still owns and must
        /// destroy. It reads the header and signature, then for each of the authorized and public
        /// sets it asks for the comma-separated key,type list. It splits that list into pairs and
        /// calls the typed getter that matches each type name. One StringBuilder serves every text
        /// read, so each value is turned into a string right after the call that filled it.
        /// </summary>
        private static PersistedValues Copy(
            IntPtr instance)
        {
            // Separator of the key,type list; neither keys nor type names may contain a comma, or
            // the pairs would shift out of step.
            char[] delimiter = { ',' };
            var result = new PersistedValues();
            // Both sets start empty here and are filled only from what instance reports.
            result.mAuthorizedSettings = new Dictionary<string, object>();
            result.mPublicSettings = new Dictionary<string, object>();
            // Starting capacity of the shared text buffer. It is passed as maxSize to every read
            // and grows only when a key,type list needs more room.
            int bufferSize = 4096;
            var buffer = new StringBuilder(bufferSize);

            // get version info
            getPersistedValuesHeader(instance, out result.mWriteCount, buffer, bufferSize);
            // The header call has already written the write count straight into the field; the
            // version text is taken out here before the buffer is reused for the signature.
            result.mVersion = buffer.ToString();

            // get signature
            getPersistedValuesSignature(instance, buffer, bufferSize);
            result.mSignature = buffer.ToString();

            // return authorized settings
            String[] parts;
            int size;
            // The return value is the length the whole list needs, which may exceed the space that
            // was offered.
            size = getAuthorizedKeysAndTypes(instance, buffer, bufferSize);

            // When the list did not fit, e.g. a return of 5000 against 4096, the buffer is
            // reallocated to 5032 characters and the list is read again. The larger size then
            // stays in use for the value reads below and for the public list.
            if (size > bufferSize)
            {
                // re-allocate larger buffer and retry
                bufferSize = size + 32;
                buffer = new StringBuilder(bufferSize);
                getAuthorizedKeysAndTypes(instance, buffer, bufferSize);
            }

            // Split yields alternating keys and type names: "gain,double,name,string" becomes four
            // parts, read as (gain,double) and (name,string).
            parts = buffer.ToString().Split(delimiter);

            // Stepping by two while i + 1 is in range reads complete pairs only. An empty list
            // splits into one empty part and adds nothing, and a trailing key without a type is
            // ignored.
            for (int i = 0; i + 1 < parts.Length; i += 2)
            {
                var key = parts[i];
                var format = parts[i + 1];

                // Each type name picks the getter of the same width and signedness, and the boxed
                // value keeps that C# type in the dictionary, e.g. uint8_t is stored as a byte.
                switch (format)
                {
                    case "uint8_t":
                        {
                            byte value;
                            if (!getAuthorizedUInt8(instance, key, out value))
                            {
                                // continue moves on to the next pair in the for loop, so a key
                                // whose getter fails is left out rather than stored with a default
                                // value.
                                continue;
                            }

                            // Indexer assignment means a key listed twice keeps the last value
                            // read.
                            result.mAuthorizedSettings[key] = value;
                        }
                        break;
                    case "int32_t":
                        {
                            int value;
                            if (!getAuthorizedInt32(instance, key, out value))
                            {
                                continue;
                            }

                            result.mAuthorizedSettings[key] = value;
                        }
                        break;
                    case "uint32_t":
                        {
                            uint value;
                            if (!getAuthorizedUInt32(instance, key, out value))
                            {
                                continue;
                            }

                            result.mAuthorizedSettings[key] = value;
                        }
                        break;
                    case "int64_t":
                        {
                            long value;
                            if (!getAuthorizedInt64(instance, key, out value))
                            {
                                continue;
                            }

                            result.mAuthorizedSettings[key] = value;
                        }
                        break;
                    case "uint64_t":
                        {
                            ulong value;
                            if (!getAuthorizedUInt64(instance, key, out value))
                            {
                                continue;
                            }

                            result.mAuthorizedSettings[key] = value;
                        }
                        break;
                    case "double":
                        {
                            double value;
                            if (!getAuthorizedDouble(instance, key, out value))
                            {
                                continue;
                            }

                            result.mAuthorizedSettings[key] = value;
                        }
                        break;
                    case "string":
                        {
                            // The string is read into the shared buffer, limited to bufferSize
                            // characters, and copied out at once before the next read overwrites
                            // it.
                            if (!getAuthorizedString(instance, key, buffer, bufferSize))
                            {
                                continue;
                            }

                            result.mAuthorizedSettings[key] = buffer.ToString();
                        }
                        break;
                    case "vector<string>":
                        {
                            var list = new List<String>();
                            // Reads elements from index 0 upward until the getter returns false; a
                            // key with no readable element still gets an empty list.
                            for (int index = 0; getAuthorizedVectorString(instance, key, index, buffer, bufferSize); index++)
                            {
                                list.Add(buffer.ToString());
                            }

                            result.mAuthorizedSettings[key] = list;
                        }
                        break;
                    // A type name not handled above aborts the whole copy with an exception
                    // instead of dropping that entry.
                    default:
                        throw new InternalApplicationException("Unhandled data format: " + format);
                }
            }

            // return public settings
            size = getPublicKeysAndTypes(instance, buffer, bufferSize);

            // Same growth rule as for the authorized list, measured against the buffer size, which
            // may already have been enlarged.
            if (size > bufferSize)
            {
                // re-allocate larger buffer and retry
                bufferSize = size + 32;
                buffer = new StringBuilder(bufferSize);
                getPublicKeysAndTypes(instance, buffer, bufferSize);
            }

            // Parsed the same way as the authorized list, but filling mPublicSettings.
            parts = buffer.ToString().Split(delimiter);

            for (int i = 0; i + 1 < parts.Length; i += 2)
            {
                var key = parts[i];
                var format = parts[i + 1];

                switch (format)
                {
                    case "uint8_t":
                        {
                            byte value;
                            if (!getPublicUInt8(instance, key, out value))
                            {
                                continue;
                            }

                            result.mPublicSettings[key] = value;
                        }
                        break;
                    case "int32_t":
                        {
                            int value;
                            if (!getPublicInt32(instance, key, out value))
                            {
                                continue;
                            }

                            result.mPublicSettings[key] = value;
                        }
                        break;
                    case "uint32_t":
                        {
                            uint value;
                            if (!getPublicUInt32(instance, key, out value))
                            {
                                continue;
                            }

                            result.mPublicSettings[key] = value;
                        }
                        break;
                    case "int64_t":
                        {
                            long value;
                            if (!getPublicInt64(instance, key, out value))
                            {
                                continue;
                            }

                            result.mPublicSettings[key] = value;
                        }
                        break;
                    case "uint64_t":
                        {
                            ulong value;
                            if (!getPublicUInt64(instance, key, out value))
                            {
                                continue;
                            }

                            result.mPublicSettings[key] = value;
                        }
                        break;
                    case "double":
                        {
                            double value;
                            if (!getPublicDouble(instance, key, out value))
                            {
                                continue;
                            }

                            result.mPublicSettings[key] = value;
                        }
                        break;
                    case "string":
                        {
                            if (!getPublicString(instance, key, buffer, bufferSize))
                            {
                                continue;
                            }

                            result.mPublicSettings[key] = buffer.ToString();
                        }
                        break;
                    case "vector<string>":
                        {
                            var list = new List<String>();
                            // Same element walk as for authorized lists, from index 0 up to the
                            // first false.
                            for (int index = 0; getPublicVectorString(instance, key, index, buffer, bufferSize); index++)
                            {
                                list.Add(buffer.ToString());
                            }

                            result.mPublicSettings[key] = list;
                        }
                        break;
                    // As in the authorized pass, an unknown type name ends the copy with an
                    // exception.
                    default:
                        throw new InternalApplicationException("Unhandled data format: " + format);
                }
            }

            // done
            return result;
        }

        /// <summary>
        /// Creates an unmanaged object, fills it from values and returns a handle the caller must
        /// destroy. Each setting is dispatched on the runtime type of its boxed value to the
        /// matching add call. A value boxed as any type other than byte, int, uint, long, ulong,
        /// double, string, List&lt;string&gt; or DateTime matches no branch and is not written. If
        /// any call throws, the object is destroyed here and the exception rethrown.
        /// </summary>
        private static IntPtr Copy(PersistedValues values)
        {
            var instance = createPersistedValues();

            try
            {
                // stat/sig
                setPersistedValuesHeader(instance, values.mWriteCount, values.mVersion);
                // Header and signature are written before any setting is added.
                setPersistedValuesSignature(instance, values.mSignature);

                // authorized settings
                foreach (var setting in values.mAuthorizedSettings)
                {
                    // The is tests check the exact boxed type, so a boxed short or float matches
                    // none of them and that setting is skipped.
                    if (setting.Value is byte)
                    {
                        addAuthorizedUInt8(instance, setting.Key, (byte)setting.Value);
                    }
                    else if (setting.Value is int)
                    {
                        addAuthorizedInt32(instance, setting.Key, (int)setting.Value);
                    }
                    else if (setting.Value is uint)
                    {
                        addAuthorizedUInt32(instance, setting.Key, (uint)setting.Value);
                    }
                    else if (setting.Value is long)
                    {
                        addAuthorizedInt64(instance, setting.Key, (long)setting.Value);
                    }
                    else if (setting.Value is ulong)
                    {
                        addAuthorizedUInt64(instance, setting.Key, (ulong)setting.Value);
                    }
                    else if (setting.Value is double)
                    {
                        addAuthorizedDouble(instance, setting.Key, (double)setting.Value);
                    }
                    else if (setting.Value is string)
                    {
                        addAuthorizedString(instance, setting.Key, (string)setting.Value);
                    }
                    else if (setting.Value is List<string>)
                    {
                        // A list is written as one add per item under the same key; an empty list
                        // makes no call, so nothing is written for that key.
                        foreach (var item in (List<string>)setting.Value)
                        {
                            addAuthorizedVectorString(instance, setting.Key, item);
                        }
                    }
                    else if(setting.Value is DateTime)
                    {
                        // DateTime has no unmanaged type of its own and is stored as an int64 via
                        // ToTimeT; reading it back through Copy(IntPtr) gives a long, not a
                        // DateTime.
                        addAuthorizedInt64(instance, setting.Key, UnmanagedSerializationLib.ToTimeT((DateTime)setting.Value));
                    }
                }

                // public settings
                foreach (var setting in values.mPublicSettings)
                {
                    // Same dispatch as for authorized settings, sending each value to the public
                    // add function of matching type.
                    if (setting.Value is byte)
                    {
                        addPublicUInt8(instance, setting.Key, (byte)setting.Value);
                    }
                    else if (setting.Value is int)
                    {
                        addPublicInt32(instance, setting.Key, (int)setting.Value);
                    }
                    else if (setting.Value is uint)
                    {
                        addPublicUInt32(instance, setting.Key, (uint)setting.Value);
                    }
                    else if (setting.Value is long)
                    {
                        addPublicInt64(instance, setting.Key, (long)setting.Value);
                    }
                    else if (setting.Value is ulong)
                    {
                        addPublicUInt64(instance, setting.Key, (ulong)setting.Value);
                    }
                    else if (setting.Value is double)
                    {
                        addPublicDouble(instance, setting.Key, (double)setting.Value);
                    }
                    else if (setting.Value is string)
                    {
                        addPublicString(instance, setting.Key, (string)setting.Value);
                    }
                    else if (setting.Value is List<string>)
                    {
                        // Public lists are also written one item per call, and an empty list
                        // writes nothing.
                        foreach (var item in (List<string>)setting.Value)
                        {
                            addPublicVectorString(instance, setting.Key, item);
                        }
                    }
                    else if (setting.Value is DateTime)
                    {
                        // Same DateTime conversion as for authorized settings, so the value also
                        // returns as a long.
                        addPublicInt64(instance, setting.Key, UnmanagedSerializationLib.ToTimeT((DateTime)setting.Value));
                    }
                }

                // success and done
                return instance;
            }
            catch
            {
                // failure
                destroyPersistedValues(instance);
                // A bare throw keeps the original exception and its stack after the partly filled
                // unmanaged object has been released.
                throw;
            }
        }
        #endregion
    }
}
