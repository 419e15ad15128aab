using Keysight.ModularInstruments.InternalTest;
using Keysight.ModularInstruments.PeerToPeer;
using Keysight.ModularInstruments.Streaming;

namespace Keysight.ModularInstruments.Core
{
    /// <summary>
    /// An instrument: a single module or several modules driven as one. Identity, module lookup,
    /// apply/reset, error queue, self-test, hardware events and the shared backplane, peer-to-peer
    /// and streaming objects.
    /// </summary>
    public interface IInstrument
    {
        /// <summary>Description of the installed instrument.</summary>
        string About { get; }

        /// <summary>XML description of the instrument's capabilities.</summary>
        string InstrumentCapability { get; }

        /// <summary>Instrument defined identification text.</summary>
        string IdentificationInformation { get; }

        /// <summary>Serial number.</summary>
        string SerialNumber { get; }

        /// <summary>Installed options.</summary>
        string Options { get; }

        /// <summary>Model number.</summary>
        string ModelNumber { get; }

        /// <summary>Firmware revision.</summary>
        string FirmwareRevision { get; }

        /// <summary>Unique, persistent identifier of this instance.</summary>
        int UniqueId { get; }

        /// <summary>Whether the instrument is simulated.</summary>
        bool IsSimulated { get; set; }

        /// <summary>Whether the visual location identifier (LED flashing) is on.</summary>
        bool IsIdentifyEnabled { get; set; }

        /// <summary>Holds a reference to a LiveSfp assembly.</summary>
        object LiveSfp { get; set; }

        /// <summary>Closes the instrument and releases its modules.</summary>
        void Close();

        /// <summary>Comma delimited list of the module names.</summary>
        string GetModules();

        /// <summary>The primary module.</summary>
        IModule PrimaryModule { get; }

        /// <summary>Finds a module by canonical name or index.</summary>
        IModule GetModule(string name);

        /// <summary>Finds the service interface of a module by canonical name or index.</summary>
        IModuleService GetModuleService(string name);

        /// <summary>Finds an instrument by canonical name or index.</summary>
        IInstrument GetInstrument(string name);

        /// <summary>The extended instrument interface.</summary>
        IInstrumentEx InstrumentEx { get; }

        /// <summary>The instrument's service interface.</summary>
        IInstrumentService InstrumentService { get; }

        /// <summary>Hardware reset of the system the instrument belongs to.</summary>
        void InitializeSystem();

        /// <summary>Resets the instrument to its default state.</summary>
        void Reset();

        /// <summary>Resets all properties to their power-on values.</summary>
        void ResetProperties();

        /// <summary>Work to do before Apply.</summary>
        void PrepareForApply();

        /// <summary>Applies the pending property settings.</summary>
        void Apply();

        /// <summary>Applies the property settings; forceApply applies unchanged ones too.</summary>
        void Apply(bool forceApply);

        /// <summary>Validates all property values.</summary>
        void Validate();

        /// <summary>Reads the first entry of the error queue.</summary>
        void ErrorQuery(out int code, out string message);

        /// <summary>Runs the self-test and reports its outcome.</summary>
        void SelfTest(out int code, out string message);

        /// <summary>Runs the self-test and stores the results.</summary>
        void SelfTest(ITestResults testResults);

        /// <summary>Log of the last self-test.</summary>
        string SelfTestLog { get; }

        /// <summary>Returns the log selected by name.</summary>
        string GetLogFile(string selector);

        /// <summary>Status events of the instrument.</summary>
        IStatusEvents StatusEvents { get; }

        /// <summary>Raised on hardware events.</summary>
        event HardwareEventHandler HardwareEvent;

        /// <summary>Callback for hardware events.</summary>
        void HardwareEventHandler(IInstrument instrument, IHardwareEventArgs args);

        /// <summary>Raises a hardware event.</summary>
        void GenerateHardwareEvent(IHardwareEventArgs args);

        /// <summary>Initializes SyncRef10.</summary>
        void InitializeSyncRef10();

        /// <summary>Calibration verification service.</summary>
        ICalibrationVerification CalibrationVerification { get; }

        /// <summary>Peer-to-peer ports available on the device.</summary>
        IPeerToPeerPort[] AvailablePeerToPeerPorts { get; }

        /// <summary>The peer-to-peer port in use.</summary>
        IPeerToPeerPort SelectedPeerToPeerPort { get; set; }

        /// <summary>Streaming configuration.</summary>
        IStreaming Streaming { get; }

        /// <summary>The chassis backplane.</summary>
        IBackplane Backplane { get; set; }
    }
}
