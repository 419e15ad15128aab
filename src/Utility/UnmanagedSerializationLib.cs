/*
 * Loads the native serialization DLL once per process and converts DateTime values to and from
 * milliseconds since the Unix epoch. InitializeUnmanagedLibrary holds a lock and returns early
 * when a handle is already cached. Otherwise it tries the bare DLL name, then two
 * architecture-specific relative paths found by Support.SearchForPath. Each candidate goes through
 * LoadSignedLibrary, which loads the file only after its Authenticode certificate chain builds and
 * the certificate matches one fixed thumbprint and a subject pattern; the first non-zero handle is
 * stored.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Security.Cryptography.X509Certificates;
using System.Text.RegularExpressions;

using Keysight.ModularInstruments.Core.Utility;
using Keysight.ModularInstruments.Core.Utility.Log;
using Keysight.ModularInstruments.Core.Utility.Log.Loggers;

namespace Keysight.ModularInstruments.Core.Utility
{
    /// <summary>
    /// Utilities for KeysightMIL Unmanaged Serialization DLL.
    /// </summary>
    public static class UnmanagedSerializationLib
    {
        /// <summary>
        /// Serialization DLL name.
        /// </summary>
        public const string DLL_NAME = "SerializationLib.dll";

        /// <summary>
        /// Guards mDllHandle so that concurrent callers run the load one at a time and later ones
        /// see the stored handle.
        /// </summary>
        private static readonly object mDllLock = new object();
        /// <summary>
        /// Zero means not loaded. Once a load succeeds, nothing here resets it, so later calls
        /// return true at once.
        /// </summary>
        private static IntPtr mDllHandle = IntPtr.Zero;

        /// <summary>
        /// Win32 LoadLibrary, which returns zero when the module can't be loaded.
        /// </summary>
        [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Auto)]
        private static extern IntPtr LoadLibrary(string libname);
        
        /// <summary>
        /// Initializes the unmanaged serialization library.
        /// </summary>
        /// <returns><c>true</c>, if unmanaged library was initialized, <c>false</c> otherwise.</returns>
        public static bool InitializeUnmanagedLibrary()
        {
            lock (mDllLock)
            {
                //already initialized?
                if (mDllHandle != IntPtr.Zero)
                    return true;
                
                try
                {
                    var inf = new LoggingEvent(LogLevel.Info, string.Format("Attempt LoadLibrary('{0}')", DLL_NAME));
                  
                    LogManager.RootLogger.LogAppend(inf);

                    //search for the library
                    IntPtr dllHandle = LoadSignedLibrary(DLL_NAME);

                    if (dllHandle == IntPtr.Zero)
                    {

                        // The folder is chosen by the bitness of the running process, since a
                        // native DLL must match it; a 64-bit process searches lib\x64 first, then
                        // software-core\lib\x64.
                        var archPath = Environment.Is64BitProcess ? "x64" : "x86";

                        foreach (var s in new[] { 
                            string.Format(@"lib\{0}\{1}", archPath, DLL_NAME), 
                            string.Format(@"software-core\lib\{0}\{1}", archPath, DLL_NAME)                            
                        })
                        {

                            var npath = Support.SearchForPath(s);
                            // Candidates that don't exist on disk are skipped without a load
                            // attempt.
                            if (File.Exists(npath))
                            {
                                var info = new LoggingEvent(LogLevel.Info, string.Format("Attempt LoadLibrary('{0}')", npath));
                                LogManager.RootLogger.LogAppend(info);

                                dllHandle = LoadSignedLibrary(npath);
                            }

                            if (dllHandle != IntPtr.Zero)
                                break;
                        }
                    }

                    // A failed search stores zero, so the next call searches again.
                    mDllHandle = dllHandle;
                    return mDllHandle != IntPtr.Zero;   
                }
                catch
                { 
                    //failed... 
                }          
            }

            // Reached only when logging or the search threw before a result was stored.
            return false;
        }

        private static IntPtr LoadSignedLibrary(string path)
        {
            try
            {

                // No verification flags are relaxed, so any chain error makes Build return false.
                X509VerificationFlags flags = X509VerificationFlags.NoFlag;

                // CreateFromSignedFile throws for a missing or unsigned file, and the catch below
                // turns that into a zero handle.
                var cert = new X509Certificate2(X509Certificate.CreateFromSignedFile(path));

                // The chain is first built with offline revocation checking and, only if that
                // build fails, once more with online checking.
                foreach (X509RevocationMode mode in new X509RevocationMode[]{X509RevocationMode.Offline, X509RevocationMode.Online})
                {
                    X509Chain chain = new X509Chain();                 

                    chain.ChainPolicy.RevocationFlag = X509RevocationFlag.ExcludeRoot;
                    chain.ChainPolicy.RevocationMode = mode;
                    chain.ChainPolicy.UrlRetrievalTimeout = new TimeSpan(0, 0, 0);
                    chain.ChainPolicy.VerificationFlags = flags;

                    bool chainIsValid = chain.Build(cert);
                    if (!chainIsValid)
                        continue;

                    var subjectName = cert.SubjectName.Name;

                    // Both the fixed thumbprint and the subject pattern must match; a valid chain
                    // for any other certificate falls through the loop and yields zero.
                    if (cert.Thumbprint == "DAEDAD3B0D1A7AA29E4897A1E2B83876E9364B5C")
                    {
                        //validate that the dll came from Keysight
                        if (Regex.IsMatch(subjectName ?? string.Empty, "Keysight Technologies, Inc"))
                        {
                            //load the library
                            return LoadLibrary(path);
                        }
                    }
                }
            }
            catch 
            {}

            return IntPtr.Zero;
        }

        /// <summary>
        /// The Unix epoch in UTC, the zero point for both conversions.
        /// </summary>
        private static readonly DateTime mEpoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        /// <summary>
        /// Time in milliseconds (ECMAScript-262 standard which can be used for binary serialization in higher level languages).
        /// </summary>
        /// <param name="value">DateTime value.</param>
        public static Int64 ToTimeT(DateTime value)
        {
            // Tick counts of 0 or 1 are returned as they are, so DateTime.MinValue gives 0 rather
            // than a large negative count. Any later value becomes milliseconds since the epoch,
            // truncated toward zero; 1970-01-01 00:00:01 gives 1000.
            var retMS = value.Ticks;
            
            if (retMS > 1)
            {
                //thanks to ECMAScript-262 standard we can convert DateTime to Int64.
                //https://www.ecma-international.org/ecma-262/5.1/#sec-15.9.1.1
                retMS = (Int64)value.Subtract(mEpoch).TotalMilliseconds;
            }
                
            return retMS;
        }

        /// <summary>
        /// Time in TimeT converted to .NET System.DateTime.
        /// </summary>
        /// <param name="value">TimeT.</param>
        public static DateTime FromTimeT(Int64 value)
        {
            // Adds the count to the UTC epoch, so 1000 gives 1970-01-01 00:00:01 with Kind Utc and
            // 0 gives the epoch itself.
            return mEpoch.AddMilliseconds(value);
        }
    
    }
    
}
