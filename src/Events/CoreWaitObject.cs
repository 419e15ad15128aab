using System.Threading;
using Keysight.ModularInstruments.Core.Utility;

namespace Keysight.ModularInstruments.Core.Events
{
    /// <summary>
    /// Default implementation of ICoreWaitObject using an EventWaitHandle.
    /// </summary>
    public class CoreWaitObject : ICoreWaitObject
    {
        /// <summary>
        /// Default constructors create an AutoResetEvent, so each Set releases one Wait and then
        /// resets.
        /// </summary>
        private readonly EventWaitHandle mWaitHandle;

        /// <summary>
        /// Default constructor with event mask.
        /// </summary>
        /// <param name="eventMask">The bitfield to wait for.</param>
        public CoreWaitObject (int eventMask) : this (eventMask,true,new AutoResetEvent(false))
        {
        }

        /// <summary>
        /// Constructor with event mask.
        /// </summary>
        /// <param name="eventMask">The bitfield to wait for.</param>
        /// <param name="autoRemove">true = automatically remove the signal when the wait completes.</param>
        public CoreWaitObject (int eventMask, bool autoRemove) : this (eventMask, autoRemove, new AutoResetEvent (false))
        {
        }

        /// <summary>
        /// Constructor with event mask.
        /// </summary>
        /// <param name="eventMask">The bitfield to wait for.</param>
        /// <param name="autoRemove">true = automatically remove the signal when the wait completes.</param>
        /// <param name="waitHandle">And event wait handle to wrap.</param>
        public CoreWaitObject (int eventMask, bool autoRemove, EventWaitHandle waitHandle)
        {
            EventMask = eventMask;
            AutoRemove = autoRemove;
            mWaitHandle = waitHandle;
        }

        /// <summary>
        /// The bitfield to wait for.
        /// </summary>
        public int EventMask { get; private set; }

        /// <summary>
        /// The default is to automatically remove the signal once the wait has been completed.
        /// </summary>
        public bool AutoRemove { get; set; }

        /// <summary>
        /// Reset the underlying wait object.
        /// </summary>
        public void Reset() {
            mWaitHandle.Reset();
        }

        /// <summary>
        /// Set the underlying wait object.
        /// </summary>
        public void Set() {
            mWaitHandle.Set();
        }

        /// <summary>
        /// Wait for the condition.
        /// </summary>
        /// <param name="timeoutMilliseconds">Timeout time in milliseconds.</param>
        /// <param name="abortEvent">An event that can cause the waiting thread to abort.</param>
        /// <exception cref="WaitForEventAbortException">
        /// Thrown if operation aborted due to the specified event being signaled.</exception>
        public bool Wait (int timeoutMilliseconds, WaitHandle abortEvent) {
            if (abortEvent == null) {
                return mWaitHandle.WaitOne (timeoutMilliseconds);
            }
            // Index 0 is this object's handle, so if both handles are signalled at once the event
            // wins over the abort.
            switch (WaitHandle.WaitAny (new WaitHandle [] { mWaitHandle, abortEvent }, timeoutMilliseconds)) {
                case 0:
                    return true;
                case WaitHandle.WaitTimeout:
                    return false;
                // Index 1 (abortEvent) signalled: the wait ends with an exception rather than a
                // false result, so callers can tell an abort from a timeout.
                default:
                    throw new WaitForEventAbortException ();
            }
        }
    }
}
