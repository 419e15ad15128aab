/*
 * Keeps a process-wide map from integer instance ids to instruments, mirrored into a native map in
 * InstrumentRegistry.dll when that library loads during type initialization. Insert, Remove and
 * GetInstrument work on the managed dictionary under a lock on it and call the native map inside
 * the same lock. Lookups fall back to the native map when the dictionary lacks the id. Native
 * failures are swallowed, and HardwareEventHandler removes an instrument once it reports it is
 * closing.
 */
using Keysight.ModularInstruments.Core.Utility.Log;
using System;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Collections.Generic;
using System.Threading;

namespace Keysight.ModularInstruments.Core.Instrument
{
    [ComVisible(true), global::System.Reflection.Obfuscation(Exclude=true)]
    public static class InstrumentRegistry
    {
        private static readonly Dictionary<int, IInstrument> mInstrumentTable = new Dictionary<int, IInstrument>();
        /// <summary>
        /// Computed once during static initialization, after mInstrumentTable; when false, every
        /// native helper is skipped and lookups rely on the dictionary alone.
        /// </summary>
        private static readonly bool mUseUnmanagedMap = InitializeUnmanagedMap();
        private static int mNextInstanceId = 0;

        /// <summary>
        /// Used only to load the native library ahead of the imports below, first by name and then
        /// by path next to this assembly.
        /// </summary>
        [DllImport("kernel32.dll", SetLastError=true, CharSet=CharSet.Auto, EntryPoint="LoadLibrary")]
        private static extern IntPtr LoadLibrary(string libname);

        [DllImport("InstrumentRegistry.dll", EntryPoint="Find", CharSet=CharSet.Ansi, SetLastError=true, ExactSpelling=true, CallingConvention=CallingConvention.Cdecl)]
        public static extern int UnmanagedFind(int instanceId, ref IInstrument instance);

        [DllImport("InstrumentRegistry.dll", EntryPoint="Insert", CharSet=CharSet.Ansi, SetLastError=true, ExactSpelling=true, CallingConvention=CallingConvention.Cdecl)]
        public static extern int UnmanagedInsert(int instanceId, IInstrument instance);

        [DllImport("InstrumentRegistry.dll", EntryPoint="Remove", CharSet=CharSet.Ansi, SetLastError=true, ExactSpelling=true, CallingConvention=CallingConvention.Cdecl)]
        public static extern int UnmanagedRemove(int instanceId);

        public static void Insert(int key, IInstrument value)
        {
            LogManager.RootLogger.LogAppend(new LoggingEvent(LogLevel.Info, string.Format("Insert({0}) {1}", key, value==null?"null":value.GetType().Name)));

            lock (mInstrumentTable)
            {
                // The indexer replaces any existing entry for the same key rather than throwing,
                // and the native insert runs inside the lock so both maps change together.
                mInstrumentTable[key] = value;
                InsertInUnmanagedMap(key, value);
            }
        }

        public static IInstrument GetInstrument(int identifier)
        {
            lock (mInstrumentTable)
            {
                if (mInstrumentTable.ContainsKey(identifier))
                {
                    return mInstrumentTable[identifier];
                }

                // An id missing from the dictionary is looked up in the native map, which yields
                // null when that map is not in use or the call throws.
                return GetInstrumentFromUnmanagedMap(identifier);
            }
        }

        public static void Remove(int identifier)
        {
            LogManager.RootLogger.LogAppend(new LoggingEvent(LogLevel.Info, string.Format("Remove({0})", identifier)));

            lock (mInstrumentTable)
            {
                if (mInstrumentTable.ContainsKey(identifier))
                {
                    mInstrumentTable.Remove(identifier);
                }

                RemoveFromUnmanagedMap(identifier);
            }
        }

        public static void HardwareEventHandler(IInstrument sender, IHardwareEventArgs args)
        {
            try
            {
                // Only an InstrumentClosing event with a non-null sender triggers removal, keyed
                // by the sender's UniqueId; any exception is swallowed so the event source is not
                // disturbed.
                if 
                (
                    args != null &&
                    (Events.CoreHardwareEventTypes)args.Type == Events.CoreHardwareEventTypes.InstrumentClosing &&
                    sender != null
                )
                {
                    Remove(sender.UniqueId);
                }
                
            }
            catch { }
        }

        public static int NextInstanceId
        {
            get
            {
                var pid = System.Diagnostics.Process.GetCurrentProcess().Id;
                // Multiplies the process id by 4096 and adds an atomically incremented counter: in
                // process 10 the first call returns 40961 and the next 40962.
                return (4096 * pid) + Interlocked.Increment(ref mNextInstanceId);
            }
        }

        private static bool InitializeUnmanagedMap()
        {
            try
            {
                LogManager.RootLogger.LogAppend(new LoggingEvent(LogLevel.Info, string.Format("Attempt LoadLibrary('{0}')", "InstrumentRegistry.dll")));

                var hModule = LoadLibrary("InstrumentRegistry.dll");

                if (hModule == IntPtr.Zero)
                {
                    // If loading by name fails, retries with the full path in the executing
                    // assembly's folder; an empty Location skips this retry.
                    string folder = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                    if (string.IsNullOrEmpty(folder) == false)
                    {
                        string path = Path.Combine(folder, "InstrumentRegistry.dll");

                        LogManager.RootLogger.LogAppend(new LoggingEvent(LogLevel.Info, string.Format("Attempt LoadLibrary('{0}')", path)));

                        hModule = LoadLibrary(path);
                    }
                }

                // True when either load attempt returned a module handle; any exception during
                // loading also leaves the native map unused.
                var ret = (hModule != IntPtr.Zero);

                return ret;
            }
            catch { }

            return false;
        }

        private static void InsertInUnmanagedMap(int key, IInstrument value)
        {
            if (mUseUnmanagedMap)
            {
                try
                {
                    // The native insert returns a reference count, which is only logged.
                    var refCount = UnmanagedInsert(key, value);

                    LogManager.RootLogger.LogAppend(new LoggingEvent(LogLevel.Info, string.Format("InsertInUnmanagedMap({0}) {1}. ReferenceCount={2}", key, value == null ? "null" : value.GetType().Name, refCount)));
                }
                catch { }
            }
        }

        private static void RemoveFromUnmanagedMap(int identifier)
        {
            if (mUseUnmanagedMap)
            {
                try
                {
                    var refCount = UnmanagedRemove(identifier);

                    LogManager.RootLogger.LogAppend(new LoggingEvent(LogLevel.Info, string.Format("RemoveFromUnmanagedMap({0}). ReferenceCount={1}", identifier, refCount)));
                }
                catch { }
            }
        }

        private static IInstrument GetInstrumentFromUnmanagedMap(int identifier)
        {
            if (mUseUnmanagedMap)
            {
                try
                {
                    IInstrument instance = null;

                    UnmanagedFind(identifier, ref instance);

                    return instance;
                }
                catch { }
            }

            return null;
        }
    }
}
