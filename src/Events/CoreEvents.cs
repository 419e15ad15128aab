using System;
using System.Threading;

using Keysight.ModularInstruments.Core.Fpga;
using Keysight.ModularInstruments.Core.Utility;
using Keysight.ModularInstruments.Core.Utility.Internal;
using Keysight.ModularInstruments.Core.Module;

namespace Keysight.ModularInstruments.Core.Events
{
	/// <summary>
	/// Enumerated physical interrupt event mask used by the core to control module triggered events.
	/// </summary>
	#pragma warning disable 1591
	[System.Reflection.Obfuscation(Exclude=true)]
	#pragma warning restore 1591
	public enum CoreHardwareEventTypes : int
		{
		/// <summary>
		/// Values are event ordinals, not bit masks; Unknown is -1 so that an unset value never
		/// collides with VcxoUnlocked, which takes 0.
		/// </summary>
		[Keysight.ModularInstruments.Utility.Description("Unknown")]
		Unknown = -1,
		[Keysight.ModularInstruments.Utility.Description("VCXO Unlocked")]
		VcxoUnlocked = 0,
		[Keysight.ModularInstruments.Utility.Description("Settings Changed")]
		SettingsChanged = 1,
		[Keysight.ModularInstruments.Utility.Description("Armed")]
		Armed = 2,
		[Keysight.ModularInstruments.Utility.Description("Triggered")]
		Triggered = 3,
		[Keysight.ModularInstruments.Utility.Description("Settled")]
		Settled = 4,
		[Keysight.ModularInstruments.Utility.Description("Tuned")]
		Tuned = 5,
		[Keysight.ModularInstruments.Utility.Description("Acquisition Complete")]
		AcquisitionComplete = 6,
		[Keysight.ModularInstruments.Utility.Description("Acquisition Timedout")]
		AcquisitionTimedout = 7,
		[Keysight.ModularInstruments.Utility.Description("Timer Expired")]
		TimerExpired = 8,
		[Keysight.ModularInstruments.Utility.Description("Filter Settings Changed")]
		FilterSettingsChanged = 9,
		/// <summary>
		/// The member name and its description text differ, so a lookup by description will not
		/// find "DoPowerSearch" and a lookup by name will not find "Power Search Required".
		/// </summary>
		[Keysight.ModularInstruments.Utility.Description("Power Search Required")]
		DoPowerSearch = 10,
		[Keysight.ModularInstruments.Utility.Description("Remove Power Search Offsets")]
		UndoPowerSearchOffsets = 11,
		[Keysight.ModularInstruments.Utility.Description("Reference (100MHz) Clock Enable Request")]
		ReferenceClockEnableRequest = 12,
		[Keysight.ModularInstruments.Utility.Description("Flatness Correction")]
		FlatnessCorrection = 13,
		[Keysight.ModularInstruments.Utility.Description("Step Calibrator Request")]
		StepCalibratorRequest = 14,
		[Keysight.ModularInstruments.Utility.Description("Instrument Closing")]
		InstrumentClosing = 15,
		[Keysight.ModularInstruments.Utility.Description("Request Polling Enable")]
		RequestPollingEnable = 16,
		[Keysight.ModularInstruments.Utility.Description("Configure LO")]
		ConfigureLO = 17,
		/// <summary>
		/// This description has no spaces, unlike most entries, so any text matching against
		/// descriptions has to use it exactly as written.
		/// </summary>
		[Keysight.ModularInstruments.Utility.Description("ConfigureDigitizer")]
		ConfigureDigitizer = 18,
		[Keysight.ModularInstruments.Utility.Description("RF Power Level")]
		RfPowerLevel = 19,
		[Keysight.ModularInstruments.Utility.Description("Overload")]
		Overload = 20,
		[Keysight.ModularInstruments.Utility.Description("Temperature Correction Calibration Data")]
		TemperatureCorrectionCalibrationData = 21,
		[Keysight.ModularInstruments.Utility.Description("Temperature Correction Temperature")]
		TemperatureCorrectionTemperature = 22,
		[Keysight.ModularInstruments.Utility.Description("Calibrator Enable")]
		CalibratorEnable = 23,
		[Keysight.ModularInstruments.Utility.Description("Aux2InAttenuation")]
		Aux2InAttenuation = 24,
		[Keysight.ModularInstruments.Utility.Description("AttenuatorError")]
		AttenuatorError = 25,
		[Keysight.ModularInstruments.Utility.Description("Thermal shutdown")]
		ThermalShutdown = 26,
		[Keysight.ModularInstruments.Utility.Description("Thermal warning")]
		ThermalWarning = 27,
		[Keysight.ModularInstruments.Utility.Description("Load correction")]
		LoadCorrection = 28,
		[Keysight.ModularInstruments.Utility.Description("Save correction")]
		SaveCorrection = 29,
		[Keysight.ModularInstruments.Utility.Description("Clear correction")]
		ClearCorrection = 30,
		[Keysight.ModularInstruments.Utility.Description("Bypass IF Center Frequency")]
		BypassIFCenterFrequency = 31,
		[Keysight.ModularInstruments.Utility.Description("Configure Triggers")]
        ConfigureTriggers = 32,
		/// <summary>
		/// The description text ends with a trailing space, which is kept by any exact string
		/// comparison against it.
		/// </summary>
		[Keysight.ModularInstruments.Utility.Description("Request Frequency Band ")]
		RequestFrequencyBand = 33,
		[Keysight.ModularInstruments.Utility.Description("Request Gain Term")]
		RequestGainTerm = 34,
		[Keysight.ModularInstruments.Utility.Description("Request Calibration Data")]
		RequestCalData = 35,
		/// <summary>
		/// New event kinds go after the last value; renumbering existing entries would change the
		/// ordinal that callers and stored settings already use.
		/// </summary>
		[Keysight.ModularInstruments.Utility.Description("Modulation Enable")]
		ModulationEnable = 36,
        }


	/// <summary>
	/// Every operation comes in an object and an int overload, so an enum member or a raw mask can
	/// name the same event; both overloads of a pair should stay equivalent.
	/// </summary>
	public interface ICoreEvents
		{
		/// <summary>
		/// Disable all events.
		/// Clear any pending events. Disable the event MUX. Remove the event from device
		/// If the event is subscribed, just remove event handlers.
		/// </summary>
		void DisableAllEvents();

		/// <summary>
		/// Enable subscribed events.
		/// For all subscribed events, enable the event MUX and add the event to device.
		/// </summary>
		void EnableSubscribedEvents();

		/// <summary>
		/// Enable the specified event.
		/// IF the event is subscribed or AutoEnable is specified, enable the event.
		/// </summary>
		void EnableEvent(object EventMask);

		/// <summary>
		/// Enable the specified event.
		/// IF the event is subscribed or AutoEnable is specified, enable the event.
		/// </summary>
		void EnableEvent(int EventMask);

		/// <summary>
		/// Disable the specified event.
		/// IF the event is subscribed or AutoEnable is specified, disable the event.
		/// </summary>
		void DisableEvent(object EventMask);

		/// <summary>
		/// Disable the specified event.
		/// IF the event is subscribed or AutoEnable is specified, disable the event.
		/// </summary>
		void DisableEvent(int EventMask);

		/// <summary>
		/// Clear the specified event.
		/// IF the event is subscribed or AutoEnable is specified, clear the event.
		/// </summary>
		void ClearEvent(object EventMask);

		/// <summary>
		/// Clear the specified event.
		/// IF the event is subscribed or AutoEnable is specified, clear the event.
		/// </summary>
		void ClearEvent(int EventMask);

		/// <summary>
		/// Log an error event received from the hardware where an event occurred that had no matching handler.
		/// should be logged in the error log as "Unhandled Event: 0x" & Hex(EventMask).
		/// Clears the unhandled event from the pending queue. No error should be thrown.
		/// </summary>
		void UnhandledEvents(int EventMask);

		/// <summary>
		/// Return pending events
		/// </summary>
		int Events { get;	}

		/// <summary>
		/// Total event mask including subscribed events
		/// </summary>
		int EventMask { get; }

		/// <summary>
		/// Disable mask (for acquisition complete feature).
		/// </summary>
		int DisableMask
			{
			// Read and written by the owner while the acquisition complete feature runs; bits set
			// here are masked out of event processing.
			get;
			// The setter has no range rule in the contract, so any int, including zero for no
			// masking, is acceptable.
			set;
			}

		/// <summary>
		/// RegCommit time critical registers outside the wrapper.
		/// </summary>
		void PrepareRegisters();

		/// <summary>
		/// Getter method for traditional NI-style callback
		/// </summary>
		int InterruptHandler(int VisaSession, int EventType, int Context, int UserHandle);

		/// <summary>
		/// Enable/Configure events event configuration. Called by owner
		/// </summary>
		void EventHandler(object sender, EventArgs args);

		/// <summary>
		/// Error log
		/// </summary>
		IErrorLog ErrorLog { get; }

		/// <summary>
		/// Locate the owning event manager container (if any)
		/// </summary>
		ICoreEvents FindOwner(Enum bitfield);

		/// <summary>
		/// Locate the event mask for the specified event name
		/// </summary>
		/// <param name="EventId"></param>
		/// <returns></returns>
		int GetEventMask(Enum EventId);

		/// <summary>
		/// Configure an event using the specified configuration object.
		/// </summary>
		void ConfigureEvent( object EventMask, IEventOptions EventOptions);

		/// <summary>
		/// Configure an event using the specified configuration object.
		/// </summary>
		void ConfigureEvent( int EventMask, IEventOptions EventOptions);

		/// <summary>
		/// Add an event handler for the specified event.
		/// </summary>
		void AddHandler( object EventMask, EventHandler Handler, bool UseWorkerThread);

		/// <summary>
		/// Add an event handler for the specified event.
		/// </summary>
		void AddHandler( int EventMask, EventHandler Handler, bool UseWorkerThread);

		/// <summary>
		/// Remove an event handler for the specified event.
		/// </summary>
		void RemoveHandler(object EventMask, EventHandler Handler);

		/// <summary>
		/// Remove an event handler for the specified event.
		/// </summary>
		void RemoveHandler(int EventMask, EventHandler Handler);

		/// <summary>
		/// Remove an event handler for the specified event.
		/// </summary>
		void RemoveHandlerFromLockedConfiguration(int EventMask, EventHandler Handler);

		/// <summary>
		/// Adds a wait object that will be signaled when the specified event is fired
		/// </summary>
		void AddSignal(ICoreWaitObject Signal);

		/// <summary>
		/// Remove wait object
		/// </summary>
		void RemoveSignal(ICoreWaitObject Signal);

		/// <summary>
		/// Factory method for creating wait objects. Does not register the object.
		/// The caller is responsible for disposing the wait object (after unregistering it)
		/// </summary>
		ICoreWaitObject RegisterWaitForEvent(object EventMask); // create, register, and return a wait object

		/// <summary>
		/// Factory method for creating wait objects. Does not register the object.
		/// The caller is responsible for disposing the wait object (after unregistering it)
		/// </summary>
		ICoreWaitObject RegisterWaitForEvent(object EventMask, bool AutoRemove); // create, register, and return a wait object

		/// <summary>
		/// Factory method for creating wait objects. Does not register the object.
		/// The caller is responsible for disposing the wait object (after unregistering it)
		/// </summary>
		ICoreWaitObject RegisterWaitForEvent(int EventMask); // create, register, and return a wait object

		/// <summary>
		/// Factory method for creating wait objects. Does not register the object.
		/// The caller is responsible for disposing the wait object (after unregistering it)
		/// </summary>
		ICoreWaitObject RegisterWaitForEvent(int EventMask, bool AutoRemove); // create, register, and return a wait object

		/// Wait for the specified WaitObject - a convenience method (i.e. not a factory method).
		/// Timeout.Infinite is an acceptable value, allows for indefinite timeout (use with caution)
		/// The advantage of this method is that it guarantees by design that the same series of
		/// operations is always performed in proper sequence.
		/// NOTE: only one thread should attempt to wait on any given ManualResetEvent Wait-object object.
		/// DO NOT call    using( coreEvents.ManualResetEvent("PsGoodToGo"))     because the dispose
		/// will remove it from the collection, and the event hander will not see that it
		/// is Signalled. Instead, do this...<code>
		/// using( ICoreWaitObject waitObj = coreEvents.RegisterWaitForEvent(RfsaEvents.LRS_SETTLED_VALUE))
		/// {
		///		// prep
		///		if( ! coreEvents.WaitForEvent( waitObj, Timeout))
		///			//take action for not settled
		/// }
		/// </code>
		/// <returns>return code from the Wait method</returns>
		bool WaitForEvent(ICoreWaitObject WaitObject, int TimeoutMilliseconds);

		/// <summary>
		/// Wait for an event with respect to an abort event
		/// </summary>
		bool WaitForEvent(ICoreWaitObject WaitObject, int TimeoutMilliseconds, System.Threading.WaitHandle AbortEvent);

		/// <summary>
		/// Wait for all handlers to complete before returning.
		/// Blocks for all events except error and user events.
		/// Intended for use by RFSA SampleComplete event handler
		/// Timeout.Infinite is an acceptable value, allows for indefinite timeout (use with caution)
		/// </summary>
		/// <returns>True if the worker thread has no pending events else false.</returns>
		bool WaitForIdle(int TimeoutMilliseconds);
		}


	/// <summary>
	/// Allow wait objects to be disposed without knowing the underlying type - WaitHandle, ICoreWaitObject, ...
	/// </summary>
	public interface ICoreWaitObject
		{
		/// <summary>
		/// Fixed for the life of the wait object; the object is matched to a fired event by this
		/// mask.
		/// </summary>
		int EventMask { get; }
		/// <summary>
		/// When true, the event manager may drop the object from its collection once it has been
		/// signalled, so a later wait on it relies on the signal already being set.
		/// </summary>
		bool AutoRemove {get; set;}
		/// <summary>
		/// Clears a pending signal; call before arming a new wait, or a signal left from an earlier
		/// event satisfies the wait at once.
		/// </summary>
		void Reset();
		/// <summary>
		/// Called from event dispatch, possibly on a worker thread, so it must not block.
		/// </summary>
		void Set();
		/// <summary>
		/// Returns false on timeout or when AbortEvent fires first; Timeout.Infinite waits with no
		/// limit, so AbortEvent is then the only way out other than the signal.
		/// </summary>
		bool Wait(int TimeoutMilliseconds, System.Threading.WaitHandle AbortEvent);
		}

	/// <summary>
	/// Event configuration options
	/// </summary>
	public interface IEventOptions
	{
		/// <summary>
		/// Disables the event after it fires, so a one-shot event needs no explicit DisableEvent
		/// call.
		/// </summary>
		bool AutoDisable {get; set;}
		/// <summary>
		/// Lets EnableEvent turn the event on even when nothing is subscribed yet.
		/// </summary>
		bool AutoEnable { get; set; }
		/// <summary>
		/// Clears any pending occurrence when the event is configured, so a stale hardware event is
		/// not delivered as if it were new.
		/// </summary>
		bool ClearPending {get; set;}
		/// <summary>
		/// Clears pending only when the first handler subscribes, leaving later subscriptions free
		/// to see events already queued.
		/// </summary>
		bool ClearPendingOnFirstSubscription { get; set;}
		/// <summary>
		/// Passed to handlers when the event fires; null leaves the arguments to the dispatcher.
		/// </summary>
		EventArgs EventArgs { get; set;}
		/// <summary>
		/// Orders dispatch among events that are pending at the same time.
		/// </summary>
		int Priority { get; set; }
	}
}
