using System;

namespace Keysight.ModularInstruments.Core.Events
{
    /// <summary>
    /// A class containing optional configuration settings for an event.
    /// </summary>
    public class CoreEventOptions : IEventOptions
    {
        /// <summary>
        /// The default priority value.
        /// </summary>
        public const int NORMAL_PRIORITY = 5;

        /// <summary>
        /// Default constructor.
        /// </summary>
        public CoreEventOptions()
        {
            // Events are disabled while being serviced and re-enabled afterwards unless set
            // otherwise, so no single event is serviced twice at once.
            AutoDisable = true;
            AutoEnable = true;
            ClearPending = false;
            ClearPendingOnFirstSubscription = false;
            EventArgs = new EventArgs ();
            // Handlers with equal priority are ordered by event mask in
            // CoreEventConfiguration.Compare.
            Priority = NORMAL_PRIORITY;
        }

        /// <summary>
        /// Constructor with copy ctor.
        /// </summary>
        /// <param name="options">Options from which to copy to this object.</param>
        public CoreEventOptions (CoreEventOptions options)
        {
            AutoDisable = options.AutoDisable;
            AutoEnable = options.AutoEnable;
            ClearPending = options.ClearPending;
            ClearPendingOnFirstSubscription = options.ClearPendingOnFirstSubscription;
            // This is a shared reference, so both option objects hand the same EventArgs instance
            // to handlers.
            EventArgs = options.EventArgs;
            Priority = options.Priority;
        }

        /// <summary>
        /// If true the event is auto disabled during event servicing. This
        /// prevents recursion of the event handling code should multiple events
        /// occur before the event processing completes or in situation where
        /// the handlers are to be executed on a worker thread. Normally this is
        /// always true (default).
        /// </summary>
        public bool AutoDisable { get; set; }

        /// <summary>
        /// If true the event is auto enabled after event servicing is complete,
        /// including after worker thread handlers have been processed. A module
        /// may instead pass false and explicitly re-enable the event at the
        /// completion of the worker thread.
        /// </summary>
        public bool AutoEnable { get; set; }

        /// <summary>
        /// Clear pending events immediately prior to enabling the event.
        /// </summary>
        public bool ClearPending { get; set; }

        /// <summary>
        /// Clear pending events immediately prior to enabling the event for its first subscriber.
        /// </summary>
        public bool ClearPendingOnFirstSubscription { get; set; }

        /// <summary>
        /// Any state information to be associated with the event and recalled when it is triggered.
        /// </summary>
        public EventArgs EventArgs { get; set; }

        /// <summary>
        /// The dispatch thread priority configuration. There should be only one instance of a priority
        /// configuration for each event.
        /// </summary>
        public int Priority { get; set; }
    }
}
