using System;

using Keysight.ModularInstruments.Core.Utility.Log;
using Keysight.ModularInstruments.Core.Utility;
using Keysight.ModularInstruments.Core.Secure;

namespace Keysight.ModularInstruments.Core.Module {
	/// <summary>
	/// Abstract base class for infrastructure modules.
	/// 
	/// This class implements IModule and the base portion of IModuleEx
	/// </summary>
	public abstract class AbstractModule : IModule, IInstrument {

		#region Private data
		/// <summary>
		/// This is created lazily by the SecureSettings getter, not in a constructor.
		/// </summary>
		private ISecureSettings mSecureSettings = null;
		#endregion Private data

		#region IModule & IInstrument Properties

		#region Abstract Properties

		/// <summary>
		/// Reset all instrument settings to their values or state at power on.
		/// </summary>
		public abstract void ResetProperties();

		/// <summary>
		/// Return information about the signal analyzer.
		/// </summary>
		public abstract string About { get; }

		/// <summary>
		/// Return a description of the instrument's capabilities.
		/// </summary>
		public abstract string InstrumentCapability { get; }

		public abstract String IdentificationInformation { get; }

		#endregion Abstract Properties

		#region IInstrument Properties
		/// <summary>
		/// Close the instrument.
		/// </summary>
		public abstract void Close();

		/// <summary>
		/// Return XML specifying sub-modules.
		/// </summary>
		public abstract string GetModules();

		/// <summary>
		/// PrimaryModule gets an IModule by name.
		/// </summary>
		public abstract IModule PrimaryModule { get; }

		public abstract IModule GetModule(string Name);

		public abstract IModuleService GetModuleService(string Name);

		/// <summary>
		/// Gets an IInstrument by name
		/// </summary>
		/// <param name="Name">Instance name as defined in CFG file.</param>
		public abstract IInstrument GetInstrument(String Name);

		public abstract IInstrumentEx InstrumentEx { get; }
		public abstract IInstrumentService InstrumentService { get; }

		/// <summary>
		/// Gets/Sets the hardware resource object
		/// </summary>
		/// <returns>hardware resources<returns>
		/// This is a overly generic function in IInstrument.  The reason for this is that it most
		/// translate to C as just void *.  In our modules it is usually the HW driver object for CM or the Register object
		/// for PG, RT, etc. but in a VISA instrument it is a IO session (see RemoteVISAInstrument). This is not supported
		/// for all modules (the base IInstrument would defer to the primary module type to determine what to return. So, as of
		/// 10/2011, the xml schema did not contain a enough info to allow an instrument to get the primary module, so for Boss4 we
		/// will not support this operation for an instrument, only for modules).
		public abstract Object HardwareResources { get; }

		/// <summary>Unique, persistent module identifier - calculated from serial number</summary>
		public abstract int UniqueId { get; }

		/// <summary>Enables visual module location ID for an instrument in the physical instrument or its screen</summary>
		/// <returns>True for LED display flashes on. False for flashes off.<returns>
		public abstract bool IsIdentifyEnabled { get; set; }
		#endregion IInstrument Properties

		#region Open & Initialization

		/// <summary>
		/// Initializes the whole system.
		/// </summary>
		/// <remarks>This function is used to reset hardware settings like LO switch, etc. That is not
		/// controlled by the module itself, but from the other module. In case those other module
		/// are not present anymore in the future, we need to move this part to somewhere else (e.g.
		/// other-> system module type).</remarks>
		public virtual void InitializeSystem() {
		}

		/// <summary>Hardware initialization for instrument and each module</summary>
		public abstract void InitializeHardware();

		/// <summary>Gets/Sets whether this module is simulated.</summary>
		public abstract bool IsSimulated {
			get;
			set;
		}
		#endregion Open & Initialization

		#region Remote Interface questions

		#region Module Questions
		/// <summary>Module serial number.</summary>
		public abstract string SerialNumber { get; }

		/// <summary>Module options.</summary>
		public abstract string Options { get; }

		/// <summary>Module model.</summary>
		public abstract string ModelNumber { get; }

		/// <summary>Module firmware revision.</summary>
		public abstract string FirmwareRevision { get; }

		public abstract int Slot { get; }

		/// <summary>Maximum PXIe chassis number (MidLevel studiously avoids this name).</summary>
		public abstract int Chassis { get; }
		#endregion Module Questions

		#region SelfTest
		/// <summary>Log of the last self test.</summary>
		public abstract string SelfTestLog { get; }

		/// <summary>Returns a file requested by a selector. This is usually some sort of debug file.</summary>
		public abstract string GetLogFile(string Selector);

		/// <summary>
		/// Runs the self test and stores the results.
		/// </summary>
		public abstract void SelfTest(ModularInstruments.InternalTest.ITestResults testResults);
		#endregion SelfTest
		#endregion Remote Interface questions

		#region Events Support for Hardware
		public abstract IStatusEvents StatusEvents { get; }

		#endregion Events Support


		#region Module Specific Properties for Remote Interface
		/// <summary>
		/// PrepareForApply and both Apply overloads do nothing unless a subclass overrides them, so
		/// calling them on the base is harmless.
		/// </summary>
		public virtual void PrepareForApply() {
			// DO NOTHING BY DEFAULT
		}
		public virtual void Apply() {
			// DO NOTHING BY DEFAULT
		}

		public virtual void Apply(bool force) {
			// DO NOTHING BY DEFAULT
		}

		#endregion Module Specific Properties for Remote Interface

		#region Versioning
		/// <summary>Method for revalidating module after modifying fields previously validated</summary>
		public abstract void Validate();

		/// <summary>True if instruments module revision requires validation</summary>
		public abstract bool NeedValidate { get; }

		public abstract IModuleService Service {
			get;
		}
		#endregion Versioning

		/// <summary>
		/// Abstract function for handling hardware events.
		/// </summary>
		/// <param name="instrument">Involved instrument.</param>
		/// <param name="args">Event specific values.</param>
		protected abstract void OnHardwareEvent(IInstrument instrument, IHardwareEventArgs args);
		#endregion IModule & IInstrument Properties

		#region ModuleBase Implemenatation

		#region IModule Implementation
		public object LiveSfp {
			get;
			set;
		}

		/// <summary>Perform basic initialization on the module.</summary>
		public virtual void Initialize() {
			// Subclasses that use Initialize must override it, because the base always throws.
			throw new NotImplementedException("Initialize not implemented");
		}

		/// <summary>
		/// Every resource has a unique ID. Most of the time this is the password.
		/// </summary>
		public int InstanceId {
			get;
			protected set;
		}


		/// <summary>Obtain basic module information about the instrument.</summary>
		/// <param name="code">Numeric error code.</param>
		/// <param name="message">Error string.</param>
		public virtual void SelfTest(out int code, out string message) {
			// The base reports a pass without touching hardware. Subclasses override this to run a
			// real test.
			code = 0;
			message = "Selftest passed";
		}

		/// <summary>Reset the instrument in its default state.</summary>
		public virtual void Reset() {
			// DO NOTHING
		}

		/// <summary>Obtain the next error configuration in a system error queue.</summary>
		/// <param name="code">Numeric error code.</param>
		/// <param name="message">Error queue item.</param>
		public virtual void ErrorQuery(out int code, out string message) {
			// The base always reports an empty error queue, with code 0.
			code = 0;
			message = "No error.";
		}

		/// <summary>
		/// Obtains the secure interface item. This object is also sometimes known as the license
		/// interface.
		/// </summary>
		public virtual ISecureSettings SecureSettings {
			get {
				// On first access this falls back to placeholder settings built from fixed
				// strings. The instance is cached, so later calls return the same object unless a
				// subclass overrides the property.
				if (mSecureSettings == null) {
					mSecureSettings = new SecureSettings("SN00000000", "UNKNOWN", null);
				}
				return mSecureSettings;
			}
		}

		public virtual bool IsHidden {
			get;
			set;
		}
		#endregion IModule Implementation

		#region IInstrument APIs

		/// <summary>
		/// Nothing in this class raises the event. GenerateHardwareEvent routes to OnHardwareEvent
		/// instead.
		/// </summary>
		public event HardwareEventHandler HardwareEvent;

		public virtual void HardwareEventHandler(IInstrument instrument, IHardwareEventArgs args) {
		}
		public virtual ModuleEvent[] SupportedEvents {
			get {
				// A new empty array is returned on each call, so the base supports no events, and
				// the event methods below throw if called.
				return new ModuleEvent[0];
			}
		}
		public virtual void GenerateEvent(ModuleEvent which, Double delay) {
			throw new NotImplementedException();
		}

		public virtual bool GetEventMaskEnabled(ModuleEvent which) {
			throw new NotImplementedException();
		}
		public virtual void SetEventMaskEnabled(ModuleEvent which, bool enabled) {
			throw new NotImplementedException();
		}
		public virtual void ClearEvent(ModuleEvent which) {
			throw new NotImplementedException();
		}
		public virtual bool WaitForEvent(ModuleEvent which, Int32 timeoutMillis) {
			throw new NotImplementedException();
		}

		public virtual void InitializeSyncRef10() {
			// A module belonging to an instrument must be synchronized through the instrument, so
			// the base always refuses this call.
			throw new NotImplementedException("Calling InitializeSyncRef10() is not allowed when the module is a component of an instrument.  Call instrument InitializeSyncRef10().");
		}

		#region Advanced Calibration ICalibrationVerification methods

		/// <summary>
		/// handle on the CalibrationVerification methods collection. It is set per instrument, and is used to link
		/// instrument derived class methods within module classes.
		/// This is a "backdoor" solution that enables modules methods to call an instrument function that is "normally" not visible
		/// to modules.
		/// </summary>
		public ICalibrationVerification CalibrationVerification {
			get;
			protected set;
		}

		#endregion Advanced Calibration ICalibrationVerification methods
		#endregion IInstrument Apis

		#region Peer To Peer Handling

		/// <summary>PeerToPeer EverneedS This.</summary>
		/// <returns>List of Available ports for this module. This returns an array of no available ports are supported.</returns>
		// PeerToPeer (Syntonous) Streaming(Sample Triggering)/Multiple Instrument Clock Synchronization
		public virtual ModularInstruments.PeerToPeer.IPeerToPeerPort[] AvailablePeerToPeerPorts {
			get {
				// An empty array, rather than null, means peer-to-peer is not supported, so
				// callers can check the length without a null test.
				return new ModularInstruments.PeerToPeer.IPeerToPeerPort[0];
			}
		}

		/// <summary>
		/// PeerToPeer EverneedS This.
		/// </summary>
		/// <returns>the selected port. This raises an ModuleException if peer to peer is not supported on this module.</returns>
		/// <exception cref="InstrumentModule.PropertyNotSupportedException">The ModuleBase default property accessor always raises this exception.</exception>
		// PeerToPeer (Syntonous) Streaming(Sample Triggering)
		public virtual ModularInstruments.PeerToPeer.IPeerToPeerPort SelectedPeerToPeerPort {
			get {
				// Both the getter and setter throw in the base. Subclasses that support
				// peer-to-peer must override both.
				throw new Utility.PropertyNotSupportedException("SelectedPeerToPeerPort property not supported");
			}
			set {
				throw new Utility.PropertyNotSupportedException("SelectedPeerToPeerPort property not supported");
			}
		}
		#endregion PeerToPeer Handling

		#region Stream Triggering

		/// <summary>Method used to start and stop streaming capture</summary>
		/// <value>the selected streaming mode</value>
		/// <value>the selected streaming mode</value>
		/// <returns>The streaming mode, streaming source and Trigger Source.<returns>
		/// <exception cref="InstrumentModule.PropertyNotSupportedException">The ModuleBase default property accessor always raises this exception</exception>
		// This is also PeerToPeer (Syntonous) Streaming(Sample Triggering)
		public virtual ModularInstruments.Streaming.IStreaming Streaming {
			get {
				// Both accessors always throw unless overridden, so reading this property on a
				// module without streaming fails.
				throw new Utility.PropertyNotSupportedException("Streaming property not supported");
			}
			set {
				throw new Utility.PropertyNotSupportedException("Streaming property not supported");
			}
		}
		#endregion Stream Triggering


		#region Backplane communication
		/// <summary>
		/// Gets/Sets the backplane 
		/// </summary>
		/// <returns>IBackplane object<returns>
		/// <exception cref="InstrumentModule.PropertyNotSupportedException">The ModuleBase default property accessor always raises this exception.</exception>
		public virtual IBackplane Backplane {
			get {
				// Both accessors always throw unless overridden. Callers must expect this
				// exception on modules without backplane support.
				throw new Utility.PropertyNotSupportedException("Backplane property not supported");
			}
			set {
				throw new Utility.PropertyNotSupportedException("Backplane property not supported");
			}
		}
		#endregion Backplane communication

		public void GenerateHardwareEvent(IHardwareEventArgs args) {
			// The module passes itself as the instrument argument, so handlers see the module as
			// the source of the event.
			OnHardwareEvent(this, args);
		}
		#endregion 	ModuleBase Implemenatation
	}
}
