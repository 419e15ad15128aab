using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading;
using Keysight.ModularInstruments.Core.Utility;
using Keysight.ModularInstruments.Core.Utility.Log;

namespace Keysight.ModularInstruments.Core.Events
{
    /// <summary>
    /// Base class for hardware interrupt management.
    /// </summary>
    [Obfuscation (Feature = "controlflow=false")]
    public abstract class AbstractCoreEvents: ICoreEvents, IDisposable
    {
        private const int DEADLOCK_TIMEOUT_MILLIS = 10000;

        /// <summary>
        /// Lock object for synchronizing access to this ICoreEvents object.
        /// </summary>
        protected readonly object mLock = new object();

        protected int mInterruptCount;
        protected int mUniqueId;
        protected int mSpuriousEvents;
        protected int mWorkerCount;

        /// <summary>
        /// Mask of events that are not overridden by the current DisableMask value.
        /// </summary>
        protected int mEnableOverrideMask = -1;

        /// <summary>
        /// Lock object for synchronizing worker thread execution.
        /// </summary>
        protected readonly object mWorkerLock = new object();

        /// <summary>
        /// Thread-safe ManualResetEvent indicating class workload status.
        /// </summary>
        protected readonly ManualResetEvent mWorkerIdle = new ManualResetEvent(true);

        /// <summary>
        /// Logger used for event tracing.
        /// </summary>
        protected ILogger mLogger = LogManager.RootLogger;

        /// <summary>
        /// To be instantiated by the derived class.
        /// </summary>
        public abstract void EnableEvent(int eventMask);

        /// <summary>
        /// To be instantiated by the derived class.
        /// </summary>
        public abstract void DisableEvent(int eventMask);

        /// <summary>
        /// To be instantiated by the derived class.
        /// </summary>
        public abstract void ClearEvent(int eventMask);

        /// <summary>
        /// To be instantiated by the derived class.
        /// </summary>
        public abstract int Events { get; }

        /// <summary>
        /// To be instantiated by the derived class.
        /// </summary>
        public abstract int EventMask { get; }

        /// <summary>
        /// To be instantiated by the derived class.
        /// </summary>
        public abstract int GetEventMask(Enum EventId);

        /// <summary>
        /// Elements allow per-event handler dispatch configuration.
        /// </summary>
        protected readonly Dictionary<int,CoreEventConfiguration> mConfiguredEvents =
            new Dictionary<int,CoreEventConfiguration>();

        /// <summary>
        /// Sorted list of enabled events.
        /// </summary>
        protected readonly List<CoreEventConfiguration> mEnabledEvents = new List<CoreEventConfiguration>();

        protected AbstractCoreEvents()
        {
            ErrorLog = new ErrorLog ("Events");
            DefaultOptions = new CoreEventOptions();
        }

        /// <summary>
        /// Enum type overridden by derived classes
        /// </summary>
        public virtual Type BitfieldType
        {
            get { throw new NotImplementedException("BitfieldType should be overridden"); }
        }

        /// <summary>
        /// Disable all events.
        /// </summary>
        public virtual void DisableAllEvents() {
            DisableMask = -1;
        }

        /// <summary>
        /// Enable all subscribed events.
        /// </summary>
        public virtual void EnableSubscribedEvents() {
            DisableMask = 0;
        }

        /// <summary>
        /// Feature wrapper for EnableEvent().
        /// </summary>
        public void EnableEvent (object eventMask) {
            EnableEvent ((int)eventMask);
        }

        /// <summary>
        /// Feature wrapper for DisableEvent().
        /// </summary>
        public void DisableEvent (object eventMask) {
            DisableEvent ((int)eventMask);
        }

        /// <summary>
        /// Feature wrapper for ClearEvent().
        /// </summary>
        public void ClearEvent (object eventMask) {
            ClearEvent ((int)eventMask);
        }

        /// <summary>
        /// Hook to implement logic on unhandled events.
        /// </summary>
        /// <param name="eventMask">Unhandled events mask</param>
        public virtual void UnhandledEvents (int eventMask) {
            ClearEvent (eventMask);
        }

        /// <summary>
        /// The value is the set of events forced off; its complement is kept in
        /// mEnableOverrideMask, which EnableEvent masks every write with. For example, DisableMask
        /// = 0x4 stores 0xFFFFFFFB, so later enables of bit 0x4 reach no hardware until the mask is
        /// lowered again.
        /// </summary>
        public virtual int DisableMask {
            get { return ~mEnableOverrideMask; }
            set {
                // Bits being newly forced off are disabled in hardware first, before the override
                // mask changes.
                DisableEvent (value);
                // Clears pending state both for the bits now being forced off and for those that
                // were forced off until now, so a bit that becomes enabled again does not fire at
                // once on a stale event.
                ClearEvent (value|~mEnableOverrideMask);
                // The override must be updated before the re-enable below, because EnableEvent
                // filters its mask through mEnableOverrideMask.
                mEnableOverrideMask = ~value;
                // Re-enables every subscribed event; bits still in the new disable mask are
                // filtered out by EnableEvent, so only subscribed, non-overridden events are
                // turned on.
                lock (mLock) {
                    int mask = 0;
                    foreach (CoreEventConfiguration enabledEvent in mEnabledEvents) {
                        mask |= enabledEvent.EventMask;
                    }
                    EnableEvent (mask);
                }
            }
        }

        /// <summary>
        /// Hook to initialize hardware interface for handling a new event.
        /// </summary>
        public virtual void PrepareRegisters() {}

        /// <summary>
        /// Interrupt handler required for VISA interrupt callback.
        /// </summary>
        public virtual int InterruptHandler (
            int VisaSession,
            int EventType,
            int Context,
            int UserHandle
           )
        {
            // The VISA arguments are ignored; pending events are read back from the registers
            // instead. Returning 0 reports the callback as handled to VISA.
            EventHandler (this, null);
            return 0;
        }

        /// <summary>
        /// Primary interrupt/event handling method.
        /// </summary>
        public virtual void EventHandler (object sender, EventArgs args)
        {
            // Every exception is caught and logged here so a failure in one handler never escapes
            // into the interrupt callback thread.
            try {
                // Holding mLock for the whole pass keeps subscriptions from changing while
                // mEnabledEvents is walked, and keeps two interrupts from being serviced at once.
                lock (mLock) {
                    // Post-increment, so count is the value before the increment; it pairs the
                    // entry and exit log lines of one pass.
                    int count = mInterruptCount++;
                    if (mLogger.IsLoggingEnabledFor (LogLevel.Finest)) {
                        mLogger.LogAppend (new LoggingEvent (
                            LogLevel.Finest, "+EventHandler() {0}", count));
                    }

                    // perform data selection
                    PrepareRegisters();

                    // determines which events are pending
                    int events = Events & EventMask;

                    // skip servicing if no events were enabled or triggered
                    if (events == 0) {
                        // An interrupt with no event that is both raised and enabled is only
                        // counted; nothing is cleared or serviced.
                        ++mSpuriousEvents;
                        if (mLogger.IsLoggingEnabledFor (LogLevel.Finest)) {
                            mLogger.LogAppend (new LoggingEvent (
                                LogLevel.Finest,
                                "Spurious event {0}",
                                mSpuriousEvents));
                        }
                    } else {
                        // process all subscribed events
                        for (int i = mEnabledEvents.Count-1; i >= 0; --i) {
                            CoreEventConfiguration e = mEnabledEvents [i];
                            if ((e.EventMask & events) == 0) continue;
                            // Each serviced bit is removed from the pending set, so when masks
                            // overlap a bit goes only to the first configuration that claims it,
                            // and later configurations are skipped once all their bits are taken.
                            events &= ~e.EventMask;
                            // mUniqueId only ever grows, giving every serviced event a distinct id
                            // for the trace.
                            ServiceEvent (e, ++mUniqueId);
                        }
                        // process all unhandled events
                        if (events != 0) {
                            // Bits that are raised and enabled but belong to no subscribed
                            // configuration go to the hook, which by default clears them.
                            UnhandledEvents (events);
                        }
                    }
                    if (mLogger.IsLoggingEnabledFor (LogLevel.Finest)) {
                        mLogger.LogAppend (new LoggingEvent (
                            LogLevel.Finest,
                            "-EventHandler() {0}",
                            count));
                    }
                }
            } catch (Exception e) {
                if (ErrorLog != null) {
                    ErrorLog.AddError (e);
                }
                mLogger.LogAppend (new LoggingEvent (
                    LogLevel.Error,
                    "Exception in EventHandler: {0}",
                    e.Message));
            }
        }

        /// <summary>
        /// Gets the error log associated with AddHandler() notifications.
        /// Each module or manager that calls AddHandler() may specify an
        /// ICoreEvents object which contains an IErrorLog object which is
        /// monitored by callbacks to the registered EventHandler.
        /// </summary>
        public IErrorLog ErrorLog { get; protected set; }

        /// <summary>
        /// The base class owns every bitfield itself; derived classes may point to another
        /// ICoreEvents.
        /// </summary>
        public virtual ICoreEvents FindOwner (Enum bitfield) {
            return this;
        }

        /// <summary>
        /// Configure Options for the specified event. CoreEventConfiguration
        /// objects are allocated and linked together for all added event handlers.
        /// </summary>
        /// <param name="eventMask">Event mask specifying event configuration to
        /// save or create.</param>
        /// <param name="eventOptions">Options to associate with the event configuration.</param>
        public void ConfigureEvent (object eventMask, IEventOptions eventOptions) {
            ConfigureEvent ((int)eventMask, eventOptions);
        }

        /// <summary>
        /// Sets the options on an event's configuration, creating it if needed, then re-sorts the
        /// dispatch order since Priority may have changed.
        /// </summary>
        public virtual void ConfigureEvent (int eventMask, IEventOptions eventOptions) {
            bool acquired = false;
            try {
                // Takes mLock with a timeout rather than lock(), so a blocked lock turns into an
                // InternalApplicationException after 10 seconds instead of hanging the caller.
                acquired = Monitor.TryEnter (mLock, DEADLOCK_TIMEOUT_MILLIS);
                if (acquired == false) {
                    throw new InternalApplicationException(
                        String.Format("Deadlock detected in " +
                            "AbstractCoreEvents.ConfigureEvent() for eventMask=0x{0:x}",
                            eventMask));
                }
                // Configuring creates the configuration without enabling it; it only goes into
                // mEnabledEvents when a handler or signal is added.
                CoreEventConfiguration enabledEvent = GetEventConfiguration (eventMask);
                lock (enabledEvent) {
                    enabledEvent.AutoDisable = eventOptions.AutoDisable;
                    enabledEvent.AutoEnable = eventOptions.AutoEnable;
                    // A null EventArgs is replaced, so handlers never get a null argument.
                    enabledEvent.EventArgs = eventOptions.EventArgs??new EventArgs();
                    enabledEvent.Priority = eventOptions.Priority;
                    enabledEvent.ClearPending = eventOptions.ClearPending;
                    enabledEvent.ClearPendingOnFirstSubscription = eventOptions.ClearPendingOnFirstSubscription;
                }
                // The list is re-sorted even if this configuration is not yet in it;
                // EnableEventConfiguration re-sorts it again on insert.
                mEnabledEvents.Sort (CoreEventConfiguration.Compare);
            } finally {
                if (acquired) {
                    Monitor.Exit (mLock);
                }
            }
        }

        /// <summary>
        /// Feature wrapper for AddHandler().
        /// </summary>
        public void AddHandler (object eventMask, EventHandler handler, bool useWorkerThread) {
            AddHandler ((int)eventMask, handler, useWorkerThread);
        }

        /// <summary>
        /// This routine registers the handler as an interrupt callback on the specified
        /// event mask.  When the event occurs the handler will be invoked.
        /// </summary>
        /// <param name="eventMask">The event that will invoke the handler.</param>
        /// <param name="handler">The event handler to be invoked.</param>
        /// <param name="useWorkerThread">true =  the handler will be invoked from a thread pool thread prior to event being re-enabled.</param>
        public virtual void AddHandler (int eventMask, EventHandler handler, bool useWorkerThread) {
            bool acquired = false;
            try {
                acquired = Monitor.TryEnter (mLock, DEADLOCK_TIMEOUT_MILLIS);
                if (acquired == false) {
                    throw new InternalApplicationException(
                        String.Format("Deadlock detected in " +
                            "AbstractCoreEvents.AddHandler() for eventMask=0x{0:x}",
                            eventMask));
                }
                CoreEventConfiguration enabledEvent = GetEventConfiguration (eventMask);
                lock (enabledEvent) {
                    if (useWorkerThread) {
                        // Removing before adding keeps each handler at most once per list, so
                        // registering it twice does not make it run twice per event.
                        enabledEvent.WorkerHandlers.Remove (handler);
                        enabledEvent.WorkerHandlers.Add (handler);
                    } else {
                        enabledEvent.InterruptHandlers.Remove (handler);
                        enabledEvent.InterruptHandlers.Add (handler);
                    }
                    // Called on every add, not only the first; the hardware is enabled only if the
                    // interrupt mask bits are not already set.
                    EnableEventConfiguration (enabledEvent);
                }
            } finally {
                if (acquired) {
                    Monitor.Exit (mLock);
                }
            }
        }

        /// <summary>
        /// Feature wrapper for RemoveHandler().
        /// </summary>
        public void RemoveHandler (object eventMask, EventHandler handler) {
            RemoveHandler ((int)eventMask, handler);
        }

        /// <summary>
        /// This routine removes the given handler from the given event mask.
        /// </summary>
        /// <param name="eventMask">The event mask associated with the handler.</param>
        /// <param name="handler">The event handler to be removed from the list.</param>
        public virtual void RemoveHandler (int eventMask, EventHandler handler) {
            bool acquired = false;
            try {
                acquired = Monitor.TryEnter (mLock, DEADLOCK_TIMEOUT_MILLIS);
                if (acquired == false) {
                    throw new InternalApplicationException(
                        String.Format("Deadlock detected in " +
                            "AbstractCoreEvents.RemoveHandler() for eventMask=0x{0:x}",
                            eventMask));
                }
                CoreEventConfiguration enabledEvent = GetEventConfiguration (eventMask);
                lock (enabledEvent) {
                    enabledEvent.WorkerHandlers.Remove (handler);
                    enabledEvent.InterruptHandlers.Remove (handler);
                    // The hardware bit is disabled only when this was the last handler or signal
                    // on the configuration.
                    DisableEventConfiguration (enabledEvent);
                }
            } finally {
                if (acquired) {
                    Monitor.Exit (mLock);
                }
            }
        }

        /// <summary>
        /// Same as RemoveHandler but takes neither mLock nor the configuration lock itself; callers
        /// must already hold mLock.
        /// </summary>
        public virtual void RemoveHandlerFromLockedConfiguration (int eventMask, EventHandler handler) {
            CoreEventConfiguration enabledEvent = GetEventConfiguration (eventMask);
            enabledEvent.WorkerHandlers.Remove (handler);
            enabledEvent.InterruptHandlers.Remove (handler);
            DisableEventConfiguration (enabledEvent);
        }

        /// <summary>
        /// Add an ICoreWaitObject to the list of configured event signals.
        /// </summary>
        public virtual void AddSignal (ICoreWaitObject signal) {
            bool acquired = false;
            try {
                acquired = Monitor.TryEnter (mLock, DEADLOCK_TIMEOUT_MILLIS);
                if (acquired == false) {
                    throw new InternalApplicationException(
                        String.Format("Deadlock detected in " +
                            "AbstractCoreEvents.AddSignal() for eventMask=0x{0:x}",
                            signal.EventMask));
                }
                CoreEventConfiguration enabledEvent = GetEventConfiguration (signal.EventMask);
                lock (enabledEvent) {
                    // Removing before adding keeps a wait object in the list at most once.
                    enabledEvent.Signals.Remove (signal);
                    enabledEvent.Signals.Add (signal);
                    EnableEventConfiguration (enabledEvent);
                }
            } finally {
                if (acquired) {
                    Monitor.Exit (mLock);
                }
            }
        }

        /// <summary>
        /// Remove an ICoreWaitObject from the list of configured event signals.
        /// </summary>
        public virtual void RemoveSignal (ICoreWaitObject signal) {
            bool acquired = false;
            try {
                acquired = Monitor.TryEnter (mLock, DEADLOCK_TIMEOUT_MILLIS);
                if (acquired == false) {
                    throw new InternalApplicationException(
                        String.Format("Deadlock detected in " +
                            "AbstractCoreEvents.RemoveSignal() for eventMask=0x{0:x}",
                            signal.EventMask));
                }
                CoreEventConfiguration enabledEvent = GetEventConfiguration (signal.EventMask);
                lock (enabledEvent) {
                    enabledEvent.Signals.Remove (signal);
                    DisableEventConfiguration (enabledEvent);
                }
            } finally {
                if (acquired) {
                    Monitor.Exit (mLock);
                }
            }
        }

        /// <summary>
        /// Feature wrapper for RegisterWaitForEvent().
        /// </summary>
        public ICoreWaitObject RegisterWaitForEvent (
            object eventMask) {
            return RegisterWaitForEvent ((int)eventMask,true);
        }
        /// <summary>
        /// Feature wrapper for RegisterWaitForEvent().
        /// </summary>
        public ICoreWaitObject RegisterWaitForEvent (
            object eventMask,
            bool autoRemove) {
            return RegisterWaitForEvent ((int)eventMask, autoRemove);
        }

        /// <summary>
        /// Register to receive a signal when the specified event is fired,
        /// removing the signal automatically once the wait completes.
        /// </summary>
        /// <param name="eventMask">Event mask of the event to wait for.</param>
        /// <returns>The registered wait object.</returns>
        public ICoreWaitObject RegisterWaitForEvent (int eventMask) {
            return RegisterWaitForEvent (eventMask,true);
        }

        /// <summary>
        /// Register to receive a signal when the specified event is fired.
        /// </summary>
        /// <param name="eventMask">Event mask of the event to wait for.</param>
        /// <param name="autoRemove"> true = remove the event if
        /// WaitForEvent() times out this object will be automatically removed.</param>
        /// <returns>The registered wait object.</returns>
        public ICoreWaitObject RegisterWaitForEvent (
            int eventMask,
            bool autoRemove)
        {
            // Registers the signal right away, so an event that fires before WaitForEvent is
            // called still sets the AutoResetEvent and is not lost.
            ICoreWaitObject waitObject = new CoreWaitObject (eventMask,autoRemove);
            AddSignal (waitObject);
            return waitObject;
        }

        /// <summary>
        /// Wait for the specified event.  The event is expected to be enabled with
        /// EnableEvent(), likely to be in conjunction with RegisterWaitForEvent() and
        /// is to be automatically disabled by the IEventControl when triggered.
        /// </summary>
        /// <param name="waitObject">Use the return value from RegisterWaitForEvent()
        /// to supply the AutoResetEvent to be signaled by IEventControl.</param>
        /// <param name="timeoutMilliseconds">The wait timeout, in milliseconds. The
        /// value Timeout.Infinite (-1) indicates infinite timeout.</param>
        /// <returns>
        /// true = event received; false = timeout has occurred.</returns>
        public bool WaitForEvent (ICoreWaitObject waitObject,
            int timeoutMilliseconds)
        {
            return WaitForEvent (waitObject, timeoutMilliseconds, null);
        }

        /// <summary>
        /// Overload to allow waiting to be aborted at any time.
        /// </summary>
        /// <param name="waitObject">Object for event wait.</param>
        /// <param name="timeoutMilliseconds">Timeout time in milliseconds.</param>
        /// <param name="abortEvent">Manual reset event set externally to abort wait.</param>
        /// <exception cref="WaitForEventAbortException">
        /// Thrown if operation aborted due to the specified event being signaled.</exception>
        public bool WaitForEvent (ICoreWaitObject waitObject,
            int timeoutMilliseconds,
            WaitHandle abortEvent)
        {
            // The finally block unregisters an auto-remove signal on every outcome: received,
            // timeout or abort exception.
            try {
                return waitObject.Wait (timeoutMilliseconds, abortEvent);
            }
            finally
            {
                if (waitObject.AutoRemove) {
                    RemoveSignal (waitObject);
                }
            }
        }

        /// <summary>
        /// Wait for idle.
        /// </summary>
        /// <param name="timeoutMilliseconds">Timeout time in milliseconds.</param>
        /// <returns>true = idle; false = timeout has occurred.</returns>
        public bool WaitForIdle (int timeoutMilliseconds) {
            // mWorkerIdle is reset while any ServiceEvent pass or background worker is still in
            // flight.
            return mWorkerIdle.WaitOne (timeoutMilliseconds);
        }

        /// <summary>
        /// Services an event by forwading notification to subscribers.
        /// </summary>
        /// <param name="enabledEvent">The event configuration associated with the event being serviced.</param>
        /// <param name="id">An identifier for the event being serviced.</param>
        protected virtual void ServiceEvent (CoreEventConfiguration enabledEvent, int id) {
            if (mLogger.IsLoggingEnabledFor (LogLevel.Finest)) {
                mLogger.LogAppend (new LoggingEvent (
                    LogLevel.Finest, "+ServiceEvent {0}", id));
                mLogger.LogAppend (new LoggingEvent (
                    LogLevel.Finest, "Event {0}", enabledEvent.EventName));
            }

            // increment worker work load
            lock (mWorkerLock) {
                ++mWorkerCount;
                mWorkerIdle.Reset();
            }

            try {
                // automatically disable event prior to servicing it
                if (enabledEvent.AutoDisable) {
                    if (mLogger.IsLoggingEnabledFor (LogLevel.Finest)) {
                        mLogger.LogAppend (new LoggingEvent (
                            LogLevel.Finest, "DisableEvent {0}", enabledEvent.EventName));
                    }
                    DisableEvent (enabledEvent.EventMask);
                }

                // clear the events to prevent immediate retrigger on enable
                ClearEvent (enabledEvent.EventMask);

                // release signals
                foreach (ICoreWaitObject signal in enabledEvent.Signals) {
                    // Signals are set before any handler runs, so waiting threads are released even if
                    // a handler later throws.
                    signal.Set();
                }

                // call interrupt handlers
                for (int i = enabledEvent.InterruptHandlers.Count-1; i >= 0; --i) {
                    enabledEvent.InterruptHandlers[i] (enabledEvent,enabledEvent.EventArgs);
                }

                // call worker handlers
                if (enabledEvent.WorkerHandlers.Count > 0) {
                    if (mLogger.IsLoggingEnabledFor (LogLevel.Finest)) {
                        mLogger.LogAppend (new LoggingEvent (
                            LogLevel.Finest, "Launch worker thread {0}", id));
                    }
                    lock (mWorkerLock) {
                        // The counter goes up only if the item was queued; ServiceEventInBackground
                        // lowers it again when it finishes.
                        if (ThreadPool.QueueUserWorkItem(
                            new WaitCallback (ServiceEventInBackground),
                            enabledEvent)) {
                                mWorkerIdle.Reset();
                                ++mWorkerCount;
                            }
                    }
                } else if (enabledEvent.AutoEnable) {
                    if (mLogger.IsLoggingEnabledFor (LogLevel.Finest)) {
                        mLogger.LogAppend (new LoggingEvent (
                            LogLevel.Finest, "EnableEvent {0}", enabledEvent.EventName));
                    }
                    EnableEvent (enabledEvent.EventMask);
                }

            } finally {
                // decrement worker work load
                lock (mWorkerLock) {
                    // Undoes the increment made at the start of this pass; queued workers are still
                    // counted, so the idle state waits for them as well.
                    --mWorkerCount;
                    if (mWorkerCount <= 0) {
                        // Clamped at zero so an unmatched decrement cannot leave the count negative
                        // and the idle event stuck unset.
                        mWorkerCount = 0;
                        mWorkerIdle.Set();
                    }
                }
            }
            if (mLogger.IsLoggingEnabledFor (LogLevel.Finest)) {
                mLogger.LogAppend (new LoggingEvent (
                    LogLevel.Finest, "-ServiceEvent() {0}", id));
            }
        }

        /// <summary>
        /// Callback handler for launching servicing of a specific event on a
        /// thread pool thread.
        /// </summary>
        /// <param name="state">The event configuration associated with the event being serviced.</param>
        protected void ServiceEventInBackground (object state) {
            try {
                CoreEventConfiguration enabledEvent = state as CoreEventConfiguration;
                if (enabledEvent == null) {
                    throw new Exception ("null argument to ServiceEvent in background");
                }
                if (mLogger.IsLoggingEnabledFor (LogLevel.Finest)) {
                    mLogger.LogAppend (new LoggingEvent (
                        LogLevel.Finest, "+ServiceEventInBackground() {0}", enabledEvent.EventName));
                }

                // call worker handlers
                lock (enabledEvent)
                {
                    for (int i = enabledEvent.WorkerHandlers.Count-1; i >= 0; --i) {
                        enabledEvent.WorkerHandlers[i] (enabledEvent,enabledEvent.EventArgs);
                    }
                    if (enabledEvent.AutoEnable) {
                        if (mLogger.IsLoggingEnabledFor (LogLevel.Finest)) {
                            mLogger.LogAppend (new LoggingEvent (
                                LogLevel.Finest, "EnableEvent {0}", enabledEvent.EventName));
                        }
                        // only enabled if another handler has been configured
                        if ((enabledEvent.WorkerHandlers.Count > 0) ||
                            (enabledEvent.Signals.Count > 0) ||
                            (enabledEvent.InterruptHandlers.Count > 0)) {
                                EnableEvent (enabledEvent.EventMask);
                            }
                    }
                }
                if (mLogger.IsLoggingEnabledFor (LogLevel.Finest)) {
                    mLogger.LogAppend (new LoggingEvent (
                        LogLevel.Finest, "-ServiceEventInBackground() {0}", enabledEvent.EventName));
                }
            } catch (Exception e) {
                if (ErrorLog != null) {
                    ErrorLog.AddError (e);
                }
                mLogger.LogAppend (new LoggingEvent (
                    LogLevel.Error,
                    "Exception in ServiceEventInBackground: {0}", e));
            } finally {
                // signal work complete
                lock (mWorkerLock) {
                    --mWorkerCount;
                    if (mWorkerCount <= 0) {
                        mWorkerCount = 0;
                        mWorkerIdle.Set();
                    }
                }
            }
        }

        protected CoreEventOptions DefaultOptions { get; private set; }

        /// <summary>
        /// Get an event configuration from the configuration dictionary. If no
        /// configuration exists for the event mask, then one will be created.
        /// </summary>
        /// <param name="eventMask">An event mask.</param>
        /// <returns>The configuration object for the event.</returns>
        protected CoreEventConfiguration GetEventConfiguration(int eventMask)
        {
            if (mConfiguredEvents.ContainsKey (eventMask)) {
                return mConfiguredEvents [eventMask];
            }
            CoreEventConfiguration config = new CoreEventConfiguration {
                EventMask = eventMask,
                AutoDisable = DefaultOptions.AutoDisable,
                AutoEnable = DefaultOptions.AutoEnable,
                ClearPending = DefaultOptions.ClearPending,
                ClearPendingOnFirstSubscription = DefaultOptions.ClearPendingOnFirstSubscription
            };
            mConfiguredEvents [eventMask] = config;
            return config;
        }

        internal virtual void EnableEventConfiguration (CoreEventConfiguration configuration) {

            // clear pending events always (ClearPending) or only when added
            // the first time (ClearPendingOnFirstSubscription)
            bool isFirstSubscription = (EventMask & configuration.EventMask) == 0;
            // ClearPending clears on every subscription; ClearPendingOnFirstSubscription only when
            // the mask bit was not already set.
            if (configuration.ClearPending || isFirstSubscription && configuration.ClearPendingOnFirstSubscription) {
                ClearEvent (configuration.EventMask);
            }

            // enable the event in the sorted list
            if (mEnabledEvents.Contains (configuration)) {
                if (isFirstSubscription && mLogger.IsLoggingEnabledFor (LogLevel.Finest)) {
                    mLogger.LogAppend (new LoggingEvent (
                        LogLevel.Finest,
                        "CoreEventConfiguration already in mEnabledEvents but " +
                        "EventMask was not set! {0}", configuration.EventName));
                }
            } else {
                if (isFirstSubscription == false && mLogger.IsLoggingEnabledFor (LogLevel.Finest)) {
                    mLogger.LogAppend (new LoggingEvent (
                        LogLevel.Finest,
                        "CoreEventConfiguration not in mEnabledEvents but " +
                        "EventMask is set! {0}", configuration.EventName));
                }
                mEnabledEvents.Add (configuration);
                // Kept sorted by Priority then mask, the order EventHandler relies on.
                mEnabledEvents.Sort (CoreEventConfiguration.Compare);
            }
            // configure hardware to fire the event
            if (isFirstSubscription) {
                // The hardware is written only on the first subscription; later subscriptions to
                // an event that is already enabled leave the register alone.
                EnableEvent (configuration.EventMask);
            }
        }

        internal virtual void DisableEventConfiguration (CoreEventConfiguration configuration) {
            lock (configuration) {
                if ((configuration.Signals.Count == 0) &&
                    (configuration.InterruptHandlers.Count == 0) &&
                    (configuration.WorkerHandlers.Count == 0)) {
                        DisableEvent (configuration.EventMask);
                        mEnabledEvents.Remove (configuration);
                    }
            }
        }

        /// <summary>
        /// Clears the lists only; the hardware interrupt mask is not touched. Any exception is
        /// swallowed so Dispose never throws.
        /// </summary>
        public virtual void Dispose() {
            try {
                mEnabledEvents.Clear();
                foreach (KeyValuePair<int,CoreEventConfiguration> v in mConfiguredEvents) {
                    IDisposable id = (IDisposable)v.Value;
                    if (id != null) {
                        id.Dispose();
                    }
                }
                mConfiguredEvents.Clear();
            } catch {}
        }
    }
}
