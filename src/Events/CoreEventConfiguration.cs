using System;
using System.Collections.Generic;

namespace Keysight.ModularInstruments.Core.Events
{
    /// <summary>
    /// A subclass of CoreEventOptions providing the ability to specify signals and
    /// handlers to be invoked on an event.
    /// </summary>
    public class CoreEventConfiguration : CoreEventOptions, IDisposable
    {
        private string mEventName;

        private readonly List<ICoreWaitObject> mSignals = new List<ICoreWaitObject>();

        /// <summary>
        /// Event handler invoked by driver thread context. These handlers are expected to
        /// not execute complex instrumentation communication. Instead, these handlers are
        /// expected to setup and trigger conditions within the supporting module software
        /// to continue service of the event.
        /// </summary>
        private readonly List<EventHandler> mInterruptHandlers = new List<EventHandler>();

        /// <summary>
        /// Event handler invoked by service thread context. These handlers are expected to
        /// execute complex instrumentation communication. These handlers are expected to
        /// complete service of the event.
        /// </summary>
        private readonly List<EventHandler> mWorkerHandlers = new List<EventHandler>();

        public CoreEventConfiguration () {}

        public CoreEventConfiguration (CoreEventOptions options) : base(options) {}

        public int EventMask { get; set; }

        public string EventName {
            get {
                if (String.IsNullOrEmpty(mEventName)) {
                    // Cached lazily as 8 hex digits of the mask, so for example mask 0x10 becomes
                    // "00000010".
                    mEventName = String.Format ("{0:x8}", EventMask);
                }
                return mEventName;
            }
            set { mEventName = value; }
        }

        public List<ICoreWaitObject> Signals { get { return mSignals; } }

        public List<EventHandler> InterruptHandlers { get { return mInterruptHandlers; } }

        public List<EventHandler> WorkerHandlers { get { return mWorkerHandlers; } }

        /// <summary>
        /// Orders by Priority ascending, then by the event mask compared as unsigned, so a mask
        /// with the sign bit set sorts after every other mask.
        /// </summary>
        public static int Compare (CoreEventConfiguration one, CoreEventConfiguration two) {
            int result;
            try {
                result = one.Priority.CompareTo (two.Priority);
                return result != 0 ? result : ((uint)one.EventMask).CompareTo ((uint)two.EventMask);
            } catch {
                return 0;
            }
        }
    
        public void Dispose() {
            mSignals.Clear();
            mInterruptHandlers.Clear();
            mWorkerHandlers.Clear();
        }
    }
}
