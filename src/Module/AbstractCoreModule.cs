/*
 * Provides the shared base for PXI modules. The constructor copies the option strings into a
 * case-insensitive property table, builds an error log, derives four VISA sessions from the one
 * supplied and chooses a register driver. Derived classes then call PostRegCreationInit, which
 * creates the carrier and plug-in boards, status events, license proxy and secure settings.
 * Register, field, peek/poke, file-system, license and board-information requests are routed
 * through RegManager, ActiveDriver (the recording driver while recording, otherwise RegDriver) and
 * the boards held in mBoards. Options read through GetValue and GetBooleanValue steer many
 * branches, a small text script language drives register access, and Dispose tears everything down
 * in a fixed order while a static counter tracks live instances.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Xml;
using Keysight.ModularInstruments.Calibration;
using Keysight.ModularInstruments.Common.IO;
using Keysight.ModularInstruments.Common.IO.AgVisa32;
using Keysight.ModularInstruments.Common.IO.Cache;
using Keysight.ModularInstruments.Core.ABus;
using Keysight.ModularInstruments.Core.Board;
using Keysight.ModularInstruments.Core.Diagnostics;
using Keysight.ModularInstruments.Core.Events;
using Keysight.ModularInstruments.Core.FileSystem;
using Keysight.ModularInstruments.Core.Flash;
using Keysight.ModularInstruments.Core.Internals.Extensions;
using Keysight.ModularInstruments.Core.Internals.Firmware;
using Keysight.ModularInstruments.Core.Internals.ModuleImplementation;
using Keysight.ModularInstruments.Core.License;
using Keysight.ModularInstruments.Core.Module.Capability;
using Keysight.ModularInstruments.Core.Peripherals;
using Keysight.ModularInstruments.Core.Recording;
using Keysight.ModularInstruments.Core.Register;
using Keysight.ModularInstruments.Core.Secure;
using Keysight.ModularInstruments.Core.Settings;
using Keysight.ModularInstruments.Core.Status;
using Keysight.ModularInstruments.Core.Streaming;
using Keysight.ModularInstruments.Core.Utility;
using Keysight.ModularInstruments.Core.Utility.Log;
using Keysight.ModularInstruments.Interfaces;
using Keysight.ModularInstruments.PeerToPeer;
using Keysight.ModularInstruments.Streaming;
using Keysight.ModularInstruments.Trigger;
using Keysight.ModularInstruments.Core.Internals;
using Keysight.ModularInstruments.InternalTest;

namespace Keysight.ModularInstruments.Core.Module
{
    /// <summary>
    /// This is a partial implementation of instrument-like object. It is called *Core Module* in general. 
    /// The Core have common foundations and interfaces shared by Modules and Instruments. 
    /// A concrete implementation of this include the Digitizers, the Switches and the ArbSourceModule.
    /// Under IVI-COM concept, this is a implementaion of IVI-COM Driver and implements common IVI-COM interfaces. 
    /// Under IVI-C concept, this is a implementaion of IVI-C Driver and include common IVI-C call-back functions. 
    /// </summary>
    [SuppressMessage("Microsoft.Design", "CA1063:ImplementIDisposableCorrectly")]
    public abstract class AbstractCoreModule : SettingsBase, ICoreModule, IModule, IInstrument, IModuleService, IDisposable, IInstrumentService, IInstrumentEx
    {
        #region private storage

        /// <summary>
        /// Message that ErrorQuery returns, together with code 0, whenever the error log is
        /// missing, empty or yields no item.
        /// </summary>
        public const string NO_ERRORS = "No error.";
        /// <summary>
        /// Message for the NotImplementedException that every license member raises when
        /// LicenseProxy was never set. This happens, for instance, when CreateLicenseProxy failed
        /// inside PostRegCreationInit and the failure was only logged.
        /// </summary>
        protected const string LICENSE_PROXY_NOT_IMPLEMENTED = "License Proxy was not initialized.";

        /// <summary>
        /// First PXI address space used for peek and poke access.
        /// </summary>
        private const short PEEK_POKE_BASE_BAR = 11;

        /// <summary>
        /// Used in constructor to create a unique name for each instance.
        /// </summary>
        private static int mModuleNameSuffix = 1;

        /// <summary>
        /// Boards indexed by CoreBoardIndex: the carrier sits at 0 and plug-ins follow it. The
        /// array starts empty, so GetBoardCount returns 0 and GetBoard throws until
        /// PostRegCreationInit fills it. Dispose sets it to null.
        /// </summary>
        protected AbstractBoard[] mBoards = new AbstractBoard[0];

        /// <summary>
        /// Sessions returned by CreatePxiSessions. Element i serves address space i for peek/poke,
        /// and elements 0 and 1 serve the BAR0 and BAR1 reads. In simulation all four elements are
        /// the same object.
        /// </summary>
        private ISession[] mPxiSessions;
        /// <summary>
        /// Persistent wait objects for events enabled through SetEventMaskEnabled, keyed by event.
        /// The dictionary is also the lock object for every event-mask method.
        /// </summary>
        private readonly Dictionary<ModuleEvent, ICoreWaitObject> mServiceEvents = new Dictionary<ModuleEvent, ICoreWaitObject>();
        /// <summary>
        /// Generic property table filled from the constructor options and from SetValue. Keys
        /// compare ignoring case, so 'StackTrace' and 'stacktrace' name the same entry.
        /// </summary>
        private readonly Dictionary<string, string> mGenericProperties = new Dictionary<string, string>(StringComparer.InvariantCultureIgnoreCase);

        /// <summary>
        /// Event dispatcher whose InterruptHandler receives PXI interrupts on BAR0. Change it only
        /// through the CoreEvents setter, so that the interrupt handler is moved along with it.
        /// </summary>
        private ICoreEvents mCoreEvents;
        protected IABusAccess mABus;
        protected bool mWasDisposed;
        /// <summary>
        /// Delegate installed on BAR0, kept so that the same instance can be passed to
        /// UninstallHandler when handling is disabled or installed again.
        /// </summary>
        private viEventHandler mInterruptHandler;
        /// <summary>
        /// Built lazily by RegDrivers from RegDriver when no array has been assigned.
        /// </summary>
        private IRegDriver[] mRegDrivers;
        private IRegManager mRegManager;
        protected IHardwareSimulation mHardwareSimulation;
        /// <summary>
        /// Number of constructed and not yet disposed instances across all modules, guarded by
        /// mDiagnosticLock. InstanceCount waits on it, and Dispose flushes the log when it drops to
        /// zero.
        /// </summary>
        private static int mDiagnosticInstanceCount;
        /// <summary>
        /// Cache for ManufacturingDateAndSerialNumber. A value of zero or below means the number
        /// has not been parsed yet.
        /// </summary>
        private int mManufacturingDateAndSerialNumber;
        /// <summary>
        /// Cached link speed, read again from configuration space only while it equals Unknown.
        /// </summary>
        private PxiLinkSpeed mPxiLinkSpeed;
        /// <summary>
        /// Cached link width, read again while it is 0.
        /// </summary>
        private int mPxiLinkWidth;
        /// <summary>
        /// Index into mPxiSessions used by the peek/poke methods, checked by the PeekPokeBar
        /// setter.
        /// </summary>
        private int mPeekPokeBar;
        private IPeerToPeerPort[] mPeerToPeerPorts = new IPeerToPeerPort[0];
        private IPeerToPeerPort mSelectedPeerToPeerPort;
        private IBackplane mBackplane;
        private IStreaming mStreaming;
        /// <summary>
        /// Last valid temperature reading. It starts as NaN, so the first GetValue of the
        /// temperature key triggers a hardware read.
        /// </summary>
        private double mMostRecentTemperature;
        #endregion

        #region protected storage

        /// <summary>
        /// List of supported interfaces that InstrumentCapability renders as XML. GetModule
        /// searches that XML for interface names.
        /// </summary>
        protected readonly CapabilityGroup mCapabilities = new CapabilityGroup();
        #endregion

        #region Protected Methods

        /// <summary>
        /// Convenience constructor. It creates a new CoreApiSession and passes instanceId -1, which
        /// asks that session to generate the id.
        /// </summary>
        protected AbstractCoreModule(
            string moduleName,
            int moduleType,
            ISession visaSession,
            IRegDriver regDriver,
            Dictionary<string, string> options)
            : this(new CoreApiSession(), moduleName, moduleType, -1, visaSession, regDriver, options)
        {
        }

        /// <summary>
        /// Uses the caller's API session and passes -1, so the id is generated from that session.
        /// </summary>
        protected AbstractCoreModule(
           IApiSession apiSession,
            string moduleName,
            int moduleType,
            ISession visaSession,
            IRegDriver regDriver,
            Dictionary<string, string> options )
            : this(apiSession, moduleName, moduleType, -1, visaSession, regDriver, options)
        {
        }

        /// <summary>
        /// Main constructor, whose step order matters. The options are stored before
        /// CreateErrorLog, so an ErrorFilterLevel option takes effect. PxiSessionBAR0 is set before
        /// the register driver is chosen, because CreateRegDriver consults IsSimulated, which reads
        /// BAR0. The virtual and abstract members CreatePxiSessions, CreateRegDriver,
        /// GeographicAddress and SetupHardwareSimulation run here, before any derived constructor
        /// body, so their overrides must not depend on fields that the derived constructor sets.
        /// </summary>
        protected AbstractCoreModule(
            IApiSession apiSession,
            string moduleName,
            int moduleType,
            int instanceId,
            ISession visaSession,
            IRegDriver regDriver,
            Dictionary<string, string> options,
            DeviceIdType moduleDeviceIdType = DeviceIdType.PciDeviceId)
        {
            ApiSession = apiSession;
            // An id is generated only when an API session exists and the caller passed -1; any
            // other value is kept as given. A null session together with -1 therefore leaves
            // InstanceId at -1.
            InstanceId = (apiSession != null && instanceId == -1) ? apiSession.GenerateInstanceId(moduleType) : instanceId;

            HardwareResources = new object();

            // The counter is shared by every instance, so this increment and the decrement in
            // Dispose are serialised on the same lock.
            lock (mDiagnosticLock)
            {
                mDiagnosticInstanceCount++;
            }

            // Dictionary.Add throws on a duplicate key, and a key that differs only in case counts
            // as a duplicate, so construction stops there.
            if (options != null)
            {
                foreach (KeyValuePair<string, string> entry in options)
                {
                    mGenericProperties.Add( entry.Key, entry.Value);
                }
            }

            ModuleDeviceID = moduleType;
            ModuleDeviceIdType = moduleDeviceIdType;
            // Error log description such as 'Dig (slot 5)'. The slot shows as -1 when no session
            // was given.
            string errorLogDescription = string.Format("{0} (slot {1})", moduleName, visaSession == null ? -1 : visaSession.SlotNumber);
            ErrorLog = CreateErrorLog(errorLogDescription);

            // create up to four nearly identical ISession objects from the specified visaSession
            mPxiSessions = CreatePxiSessions(visaSession);

            // CreatePxiSessions can be overridden. If it returns an empty array, PxiSessionBAR0
            // stays null and IsSimulated reports true.
            if (mPxiSessions.Length > 0)
            {
                PxiSessionBAR0 = mPxiSessions[0];
            }

            // when regDriver is defined, we can use it over our internallyy created regDriver
            if (regDriver == null)
            {
                RegDriver = CreateRegDriver(PxiSessions);
            }
            else
            {
                // A driver supplied by the caller is rebound to this module's sessions before it
                // is used.
                regDriver.Sessions = PxiSessions;
                RegDriver = regDriver;
            }

            // Default Module properties.
            ModuleType = moduleName;
            // The name is the module name, the geographic address, a dash and a process-wide
            // counter. For example, 'Dig' with address 5 and counter 3 gives 'Dig5-3', and the
            // counter then becomes 4.
            ModuleName = moduleName + GeographicAddress + "-" + mModuleNameSuffix++;

            SetupHardwareSimulation(visaSession);

            // Empty trigger arrays keep TriggerCount, GetTrigger and AnyPropertyChangePending
            // working before a derived class supplies real triggers.
            Triggers = new ICoreTrigger[0];
            TriggerResources = new ICoreTrigger[0];

            mCapabilities.AddSupportInterface("IInstrument");
            mCapabilities.AddSupportInterface("IModule");

            // Modules start as recording slaves. CreateRecordingControl throws in this class, so
            // only an overriding class can act as a master.
            RecordingDriverRole = RecordingRole.Slave;

            // Use CorePeripheralManager instead of specific module peripheral managers
            PeripheralManager = new CorePeripheralManager(new IPeripheralApi[0], new IMemoryBlock[0]);
            // NaN marks that no reading exists yet, for both GetValue and
            // RefreshMostRecentTemperature.
            mMostRecentTemperature = double.NaN;
            IsTrackMaximumTemperatureEnabled = true;

            // Initialize the streaming plugin.
            mStreaming = new CoreStreaming();
        }

        /// <summary>
        /// Returns four sessions, one for each of address spaces 0 to 3. A null or simulated
        /// session is repeated in all four slots and nothing is opened. On real hardware the result
        /// holds the original session plus three made by CreateSession, and OpenPxiSessions opens
        /// and optionally locks all of them.
        /// </summary>
        protected virtual ISession[] CreatePxiSessions(ISession session)
        {
            if (session == null || session.IsSimulated)
            {
                return new ISession[] { session, session, session, session };
            }

            ISession[] sessions = new ISession[4];
            sessions[0] = session;
            sessions[1] = session.CreateSession();
            sessions[2] = session.CreateSession();
            sessions[3] = session.CreateSession();
            OpenPxiSessions(sessions, session.ResourceDescriptor, session.Timeout, session.IsSessionLocked);
            return sessions;
        }

        /// <summary>
        /// Opens and configons each PXI session
        /// </summary>
        /// <param name="sessions">psp sessions to open and configyre</param>
        /// <param name="resourceDescriptor">hardware resource locator</param>
        /// <param name="timeout">io timeout in milliseconds</param>
        /// <param name="lockSessions"></param>
        protected virtual void OpenPxiSessions(ISession[] sessions, string resourceDescriptor, int timeout, bool lockSessions)
        {
            // The first session is the one handed to the constructor, and it may already be open
            // and locked.
            ISession one = sessions[0];
            if (one.IsOpen)
            {
                // An existing lock is released first, so that the lock taken below is the one
                // whose SharedLockKey the other sessions join.
                if (lockSessions && one.IsSessionLocked)
                {
                    one.UnlockSession();
                }
            }
            else
            {
                one.Open(resourceDescriptor, timeout, false, false);
            }

            if (lockSessions)
            {
                // The first session is locked with the resource descriptor before the others, so
                // its shared key exists by the time they lock.
                one.LockSession(false, timeout, resourceDescriptor);
            }

            // Sessions that are null or already open are left as they are.
            for (int i = 1; i < sessions.Length; i++)
            {
                ISession s = sessions[i];
                if (s != null && !s.IsOpen)
                {
                    s.Open(resourceDescriptor, timeout, false, false);
                }
            }

            if (lockSessions)
            {
                // Each extra session locks with the first session's shared key, so all four share
                // one lock instead of blocking one another.
                string key = one.SharedLockKey;
                for (int i = 1; i < sessions.Length; i++)
                {
                    ISession s = sessions[i];
                    if (s != null) 
                    {
                        s.LockSession(false, timeout, key);
                    }
                }
            }
        }

        /// <summary>
        /// Setup this session for DMA write. This is configured with the same settings as used
        /// by the C++ global session when calling viOpen and subsequent viSetAttribute calls.
        /// </summary>
        /// <param name="session"></param>
        protected virtual void ConfigureDmaWrite(ISession session)
        {
            // configure the DMA engine for streaming bytes from our process memory 
            // thru the PXI driver to the target hardware.
            session.DmaEnabled = true;
            session.DmaReadThreshold = 0;
            session.DmaWriteThreshold = 0;
            // For writes, the source address steps through the host buffer while the destination
            // address stays fixed. ConfigureDmaRead swaps the two increments.
            session.DmaSourceIncrement = 1;
            session.DmaDestinationIncrement = 0;
        }

        /// <summary>
        /// Setup this session for DMA read. This is configured with the same settings as used
        /// by the C++ globalSession when calling viOpen and subsequent viSetAttribute calls.
        /// </summary>
        /// <param name="session"></param>
        protected virtual void ConfigureDmaRead(ISession session)
        {
            // configure the DMA engine for streaming bytes from our process memory 
            // thru the PXI driver to the target hardware.
            session.DmaEnabled = true;
            session.DmaReadThreshold = 0;
            session.DmaWriteThreshold = 0;
            // Mirror of ConfigureDmaWrite: the source stays fixed and the destination steps.
            session.DmaSourceIncrement = 0;
            session.DmaDestinationIncrement = 1;
        }

        /// <summary>
        /// Creates the register driver used for BAR0 register access. Memory mapped IO is used
        /// on real hardware when the "UseMemoryMappedIO" option is set.
        /// </summary>
        protected virtual IRegDriver CreateRegDriver(ISession[] sessions)
        {
            // Memory-mapped access is used only on real hardware, and only when option
            // UseMemoryMappedIO is true or a non-zero integer, as GetBooleanValue reads it.
            // Simulation always falls back to PCIeRegDriver on BAR0.
            if (!IsSimulated && GetBooleanValue("UseMemoryMappedIO", false))
            {
                return new MemoryMapRegDriver(sessions, AddressSpace.PxiBar0);
            }
            return new PCIeRegDriver(sessions, AddressSpace.PxiBar0);
        }

        #endregion
        #region Virtual behavior
        #region Identification and Configuration Behavior

        #region DriverDetailsAndInformationBehavior

        public virtual bool IsSimulated
        {
            // A missing BAR0 session counts as simulated, so a module built with a null session
            // behaves as simulated everywhere.
            get { return PxiSessionBAR0 == null || PxiSessionBAR0.IsSimulated; }

            // Simulation is decided by the session, so assigning this property throws.
            set { throw new NotImplementedException("IsSimulated setter"); }
        }

        public virtual string SerialNumber
        {
            // Requires SecureSettings, which PostRegCreationInit creates.
            get { return this.SecureSettings.SerialNumber; }
        }

        public virtual string Options
        {
            get { return this.SecureSettings.OptionSummary; }
        }

        [SuppressMessage("Microsoft.Design", "CA1065:DoNotRaiseExceptionsInUnexpectedLocations")]
        public virtual string ModelNumber
        {
            get
            {
                // The model number comes from the ModuleNameDeviceID member whose value equals
                // ModuleDeviceID, with everything from the first underscore removed. For example,
                // a member named 'ABC_2' yields 'ABC'. Types whose id is not in that enum must
                // override this property.
                if (Enum.IsDefined(typeof(ModuleNameDeviceID), this.ModuleDeviceID))
                {
                    return Regex.Replace(((ModuleNameDeviceID)Enum.ToObject(typeof(ModuleNameDeviceID), this.ModuleDeviceID)).ToString(), "_.*$", "");
                }
                throw new System.NotImplementedException("ModelNumber must be overridden if ModuleDeviceID is not defined in enum ModuleNameDeviceID");
            }
        }

        /// <summary>
        /// Returns the mft-sw version number
        /// </summary>
        public string FirmwareRevision
        {
            get { return this.GetType().Assembly.GetName().Version.ToString(); }
        }

        /// <summary>
        /// Builds multi-line text. A header comes from BasicModuleInformation and Options, followed
        /// by one entry per board. A board with at most one FPGA shows serial number, FPGA version,
        /// build date and board version on one line. A board with several FPGAs shows serial number
        /// and board version, then an indented line per FPGA. With option ModuleDiagnostics true,
        /// each board or FPGA also gets a line with GetAdvancedAbout and its description. A failure
        /// to read one board's information is written into the text rather than thrown.
        /// </summary>
        public virtual string About
        {
            get
            {
                StringBuilder sb = new StringBuilder();
                // The header ends with ':' and a newline, for example 'M - SN - Manufacturing
                // Number: N:'.
                sb.AppendFormat("{0}:{1}", this.BasicModuleInformation, '\n');
                if (!string.IsNullOrEmpty(this.Options))
                {
                    sb.Append("   ").Append(this.Options).Append('\n');
                }

                int boardCount = this.GetBoardCount();
                for (int ndx = 0; ndx < boardCount; ndx++)
                {
                    ICoreBoard board = this.GetBoard(ndx);
                    string boardName = this.GetBoardName(ndx);
                    // Null boards are skipped without a line. PostRegCreationInit(int) leaves such
                    // nulls for plug-ins that failed to build.
                    if (board != null)
                    {
                        if (board.FpgaCount <= 1)
                        {
                            try
                            {
                                sb.AppendFormat("{0}{1}: {2}, {3}, {4}, {5}{6}",
                                    "      ",
                                    boardName,
                                    board.BoardInfo.SerialNumber,
                                    board.BoardInfo.FpgaVersion,
                                    board.BoardInfo.FpgaBuildDate,
                                    board.BoardInfo.BoardVersion,
                                    '\n');
                            }
                            catch (Exception ex)
                            {
                                sb.AppendFormat("{0}{1}: Error retrieving information. {2}{3}", "      ", boardName, ex.Message, '\n');
                                // After a board's information fails, its diagnostics line is
                                // skipped as well.
                                continue;
                            }

                            if (this.GetBooleanValue("ModuleDiagnostics", false))
                            {
                                try
                                {
                                    sb.AppendFormat("{0}{1}{2}{3}", "         ", this.GetAdvancedAbout(ndx), board.BoardInfo.FpgaDescription, '\n');
                                }
                                catch (Exception ex)
                                {
                                    this.mLogger.LogAppend(new LoggingEvent(LogLevel.Warning, "Error retrieving 'advanced about' {0}", ex.Message));
                                }
                            }
                        }
                        else
                        {
                            try
                            {
                                sb.AppendFormat("{0}{1}, {2}, {3}{4}",
                                    "      ",
                                    boardName,
                                    board.BoardInfo.SerialNumber,
                                    board.BoardInfo.BoardVersion,
                                    '\n');
                            }
                            catch (Exception ex)
                            {
                                sb.AppendFormat("{0}{1}: Error retrieving information. {2}{3}", "      ", boardName, ex.Message, '\n');
                            }

                            foreach (ICoreFpga coreFpga in board.Fpgas)
                            {
                                if (coreFpga != null)
                                {
                                    try
                                    {
                                        sb.AppendFormat("{0}{1}: {2}, {3}{4}",
                                            "         ",
                                            coreFpga.Name,
                                            coreFpga.Version,
                                            coreFpga.BuildDate,
                                            '\n');
                                    }
                                    catch (Exception ex)
                                    {
                                        sb.AppendFormat("{0}{1}: Error retrieving FPGA information. {2}{3}", "         ", coreFpga.Name, ex.Message, '\n');
                                    }
                                    if (this.GetBooleanValue("ModuleDiagnostics", false))
                                    {
                                        try
                                        {
                                            sb.AppendFormat("{0}{1}{2}{3}", "            ", this.GetAdvancedAbout(ndx), coreFpga.Description, '\n');
                                        }
                                        catch (Exception ex)
                                        {
                                            this.mLogger.LogAppend(new LoggingEvent(LogLevel.Warning, "Error retrieving 'advanced about' {0}", ex.Message));
                                        }
                                    }
                                }
                            }
                        }
                    }
                }

                // Drops the final newline so the text does not end with an empty line.
                if (sb.Length > 0)
                {
                    sb.Length -= 1;
                }

                return sb.ToString();
            }
        }

        /// <summary>
        /// Needs SecureSettings for the serial number and the manufacturing number.
        /// </summary>
        protected virtual string BasicModuleInformation
        {
            get
            {
                return string.Format("{0} - {1} - Manufacturing Number: {2}", this.ModelNumber, this.SerialNumber, this.SecureSettings.ManufacturingNumber);
            }
        }

        /// <summary>
        /// Hook for extra per-board diagnostic text. The empty default adds nothing in front of the
        /// FPGA description.
        /// </summary>
        protected virtual string GetAdvancedAbout(int boardIndex)
        {
            return string.Empty;
        }

        /// <summary>
        /// Returns capability information in XML. 
        /// </summary>
        public virtual string InstrumentCapability
        {
            // XML list of supported interfaces, searched as plain text by GetModule.
            get { return mCapabilities.AsXml(); }
        }

        #region Comments moved to interface
        /// <summary>
        /// Comma-joined identification: model, module type and slot, then 'Carrier: ' with serial
        /// number, board version and FPGA version. A 'Plugin: ' group with the same three fields
        /// follows only when more than one board exists, and it has no trailing comma.
        /// </summary>
        public virtual string IdentificationInformation
        {
            get
            {
                StringBuilder sb = new StringBuilder();
                sb.Append(this.ModelNumber).Append(',');
                sb.Append(this.ModuleType).Append(',');
                sb.Append(this.Slot).Append(',');
                ICoreBoard board = this.GetBoard(CoreBoardIndex.Carrier);
                if (board != null)
                {
                    sb.Append("Carrier: ");
                    sb.Append(board.BoardInfo.SerialNumber).Append(',');
                    sb.Append(board.BoardInfo.BoardVersion).Append(',');
                    sb.Append(board.BoardInfo.FpgaVersion).Append(',');
                }
                board = this.GetBoardCount() <= 1 ? null : this.GetBoard(CoreBoardIndex.PlugIn);
                if (board != null)
                {
                    sb.Append("Plugin: ");
                    sb.Append(board.BoardInfo.SerialNumber).Append(',');
                    sb.Append(board.BoardInfo.BoardVersion).Append(',');
                    sb.Append(board.BoardInfo.FpgaVersion);
                }

                return sb.ToString();
            }
        }
        #endregion // comments moved to interface
        #endregion

        #region DriverOperationBehavior

        /// <summary>
        /// Close an instrument driver
        /// </summary>
        public virtual void Close()
        {
            // Close does nothing once the module has been disposed, so calling it twice is
            // harmless.
            if (!mWasDisposed)
            {
                // The backplane is closed first, and listeners are then told that the instrument
                // is closing while its sessions are still usable.
                if (mBackplane != null)
                {
                    mBackplane.Close();
                }

                try
                {
                    OnHardwareEvent(this, new CoreHardwareEventArgs(CoreHardwareEventTypes.InstrumentClosing, "Instrument Closing"));
                }
                catch (Exception e)
                {
                    // Listener failures are recorded instead of thrown, so disposal still runs.
                    if (this.ErrorLog != null)
                    {
                        this.ErrorLog.AddError(e);
                    }
                }

                // The calibration manager is dropped before Dispose, which clears it once more.
                this.FieldCalibrationManager = null;
                this.Dispose();
            }
        }
        #endregion

        #region ReferenceHandlingBehavior
        /// <summary>
        /// The instrument holds a single module, so its module list is just its model number, which
        /// GetModule accepts as a name.
        /// </summary>
        public string GetModules()
        {
            return this.ModelNumber;
        }

        public virtual IModule PrimaryModule
        {
             get { return this;}
        }

        /// <summary>
        /// Resolves a module name to this instance. The accepted forms, tried in order, are: null
        /// or empty, the model number, any interface name present as
        /// &lt;Interface&gt;name&lt;/Interface&gt; in InstrumentCapability, the index '0', and the
        /// module type, all compared ignoring case. Anything else, for example '1', is passed to
        /// ErrorLog.ThrowException as an InvalidParameterException.
        /// </summary>
        public IModule GetModule(string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                return this;
            }
            if (string.Equals(name, this.GetModules(), StringComparison.InvariantCultureIgnoreCase))
            {
                return this;
            }

            string item = "<Interface>" + name + "</Interface>";
            if (this.InstrumentCapability.IndexOf(item, StringComparison.InvariantCultureIgnoreCase) >= 0)
            {
                return this;
            }

            int i;
            // Only index 0 is accepted, because this object is the only module.
            if (int.TryParse(name, out i) && i == 0)
            {
                return this;
            }

            if (string.Equals(name, this.ModuleType, StringComparison.InvariantCultureIgnoreCase))
            {
                return this;
            }

            ErrorLog.ThrowException(new InvalidParameterException(name));
            return null; // the line above throws an exception.  We're only here because the compiler demands a return.
        }

        /// <summary>
        /// The name must resolve through GetModule before the service can be returned.
        /// </summary>
        public IModuleService GetModuleService(string name)
        {
            return GetModule(name).Service;
        }

        public virtual IInstrument GetInstrument(string name)
        {
            return GetModule(name);
        }

        public virtual IInstrumentEx InstrumentEx
        {
            get { return this; }
        }

        public virtual IInstrumentService InstrumentService
        {
            get { return this; }
        }
        #endregion
        #endregion
        #region CalibrationBehavior
        #endregion

        #region InitializationBehavior

        public object LiveSfp { get; set; }

        #region IInstrumentMethodsBehavior
        public virtual void InitializeSystem()
        {
        }

        /// <summary>
        /// Execute power-on self-test
        /// </summary>
        public virtual void PowerOnTest()
        {
        }

        /// <summary>
        /// Resets all settings to their default asInitialized values.  It clears the ErrorLog and sets InitCalComplete to false. <br/><br/>
        /// This method is not supported prior to version 3.0
        /// </summary>
        public override void Reset()
        {
            // Base settings are reset first, then each non-null session slot. In simulation the
            // single shared session is therefore reset four times.
            base.Reset();
            foreach (ISession session in PxiSessions)
            {
                if (session != null)
                {
                    session.Reset();
                }
            }
            // Simulation state is cleared last, after the sessions.
            if(mHardwareSimulation != null)
            {
                mHardwareSimulation.Reset();
            }
        }

        /// <summary>
        /// Prepare the instrument to integrate queued property settings into actual instrument configuration. This can be overridden.
        /// </summary>
        public virtual void PrepareForApply()
        {
        }
        #endregion

        #region IInstrumentPropertiesBehavior
        #endregion

        #region IInstrumentDebugBehavior
        #endregion

        #region IInstrumentSelfTestBehavior
        #endregion

        #region IInstrumentSoftFrontPanelBehavior
        #endregion

        #region IInstrumentInformationBehavior
        #endregion

        #region IInstrumentDiagnosticBehavior

        #region IErrorReportingService

        /// <summary>
        /// Returns and removes the error code and message of an error from the error queue. <remarks>See Keysight Intuilink Driver Programming Options IVI-3.2 Error Handling section for full details on expected user behavior.
        /// The error is selected as follows:  If there exist items in the ErrorLog with ErrorPriority Error or Critical, the first item in the highest priority set
        /// is returned.  Next if there exist items in the ErrorLog with ErrorPriority Warning, the first item in the that priority set
        /// is returned.  Next if there exist items in the ErrorLog with ErrorPriority Info, the first item in the that priority set
        /// is returned.  Finally if the ErrorLog is empty the error number, 0, and the error message, "No Error", are returned.  </remarks>
        /// </summary>
        /// <param name="code">Returns the error code for the error.</param>
        /// <param name="message">Returns the error message string for the error.</param>
        public virtual void ErrorQuery(out int code, out string message)
        {
            //No error! We're done!
            if (ErrorLog == null || ErrorLog.IsEmpty)
            {
                // Code 0 with NO_ERRORS covers a missing or empty log.
                code = 0;
                message = NO_ERRORS;
                return;
            }
            // Asks for the first item at Info priority, following the selection rules in the
            // summary. A null result is reported as no error.
            ErrorLogItem error = ErrorLog.GetFirstItem(ErrorPriorities.Info);
            //No error! We're done!
            if (error == null)
            {
                code = 0;
                message = NO_ERRORS;
                return;
            }

            code = error.ErrorCode;
            message = error.Message;
            //if debug mode is enabled and there is a exception appended to the message, append stack trace
            if (Support.ParseBoolean(this.GetValue("StackTrace")) == true && error.Exception != null)
            {
                // When property StackTrace parses as true and the error carries an exception, the
                // chain is followed to its innermost exception. That exception's stack trace is
                // appended after a newline, so the text points at where the failure was first
                // thrown.
                Exception test = error.Exception;
                while (test.InnerException != null)
                {
                    test = test.InnerException;
                }
                if (test.StackTrace != null)
                    message = string.Format("{0}\n{1}", message, test.StackTrace);
            }
            return;
        }
        #endregion

        #region IInstrumentSelfTestBehavior
        /// <summary>
        /// Runs the instrument's self tests and returns whether the instrument passed selfTest (VI_STATUS_TEST_PASSED) 
        /// or failed selfTest (VI_STATUS_TEST_FAILED).<br/><br/>
        /// See Programming Options documentation for error descriptions.<br/>
        /// Not supported in Simulation mode.
        /// </summary>
        /// <param name="code">Returns the value returned by the instrument's self-test routine.</param>
        /// <param name="message">Returns the string description of the selfTestCode result.  The caller can pass VI_NULL for this parameter if this value is not needed.</param>
        public virtual void SelfTest(out int code, out string message)
        {
            // Without a test manager, the self-test reports success with code 0.
            if (TestManager == null)
            {
                code = 0;
                message = "Selftest passed";
                return;
            }
            try
            {
                // The parameter string looks like 'TestSet=<SelfTest set>,IsSMI=True'; the boolean
                // is formatted with a capital T.
                string param = string.Format("{0}={1},{2}={3}", "TestSet", Keysight.ModularInstruments.Core.InternalTest.TestSets.SelfTest, "IsSMI", true);
                TestManager.Start(InternalTestType.Verify, param);
                int diagCode;
                string diagMessage;
                // Waits with timeout -1. Any result other than Pass sets AbortRequest on the test
                // manager.
                if (TestManager.WaitUntilComplete(-1, out diagCode, out diagMessage) != TestStatus.Pass)
                {
                    TestManager.AbortRequest = true;
                }
            }
            catch (Exception e)
            {
                // Exceptions are recorded as a SelfTestFailedException that names the model
                // number. The code and message still come from the finally block.
                ErrorLog.AddError(new SelfTestFailedException
                    (string.Format(CultureInfo.InvariantCulture, "An exception occurred running module {0} SelfTest: ({1}).",
                    this.ModelNumber, e.Message)));
            }
            finally
            {
                // Runs after success, failure or exception alike. Code and message always come
                // from TestManager.GetResults, and the log is saved and kept in SelfTestLog for
                // GetLogFile.
                string log;
                TestManager.GetResults(out code, out message, out log);
                TestManager.SaveTestLog(ModelNumber, SerialNumber);
                SelfTestLog = log;
            }
        }

        public virtual string SelfTestLog
        {
            get;
            protected set;
        }
        #endregion
        #endregion // IInstrumentDiagnostic1Behavior

        /// <summary>
        /// The selector is matched ignoring case. 'SelfTest' returns the last self-test log.
        /// 'Register' flushes the driver logger into memory and decodes it as ASCII. Any other
        /// value throws NotImplementedException, and a null selector throws NullReferenceException.
        /// </summary>
        public virtual string GetLogFile(string selector)
        {
            if (selector.Equals("SelfTest", StringComparison.InvariantCultureIgnoreCase) == true)
            {
                return SelfTestLog;
            }
            else if (selector.Equals("Register", StringComparison.InvariantCultureIgnoreCase) == true)
            {
                MemoryStream ms = new MemoryStream();
                mLogger.Flush(ms);
                return new ASCIIEncoding().GetString(ms.ToArray());
            }
            else
                throw new NotImplementedException(string.Format("GetLogFile(): Unhandled case Selector == '{0}'", selector));
        }

        public virtual void SelfTest(Keysight.ModularInstruments.InternalTest.ITestResults testResults)
        {
            throw new NotImplementedException("SelfTest");
        }
        #endregion // IInstrumentDiagnosticBehavior

        #region Coercion
        #endregion // Coercion

        #endregion // Virtual behavior

        #region Abstract and public methods

        /// <summary>
        /// The IIviInstrument status events accessor.
        /// </summary>
        public IStatusEvents StatusEvents { get; protected set; }

        /// <summary>
        /// Initializes the module.
        /// </summary>
        public abstract void Initialize();

        /// <summary>
        /// This registry is set for each device at the system level during install.
        /// </summary>
        public virtual string RegistryInstallationInformationKey
        {
            // Derived classes must override this; the base getter always throws.
            get { throw new NotImplementedException("RegistryInstallationInformationKey"); }
        }

        public int ModuleDeviceID { get; set; }

        public DeviceIdType ModuleDeviceIdType { get; set; }

        public string ModuleName { get; protected set; }

        public string ModuleType { get; protected set; }

        protected abstract int GeographicAddress { get; }

        /// <summary>
        /// The slot is the geographic address unless overridden. ModuleSlotAssignments and
        /// GetModuleInformation both report it.
        /// </summary>
        public virtual int Slot
        {
            get { return this.GeographicAddress; }
        }

        public abstract int Chassis { get; }

        public abstract bool PlugInPresent { get; }

        public abstract void InitializeHardware();

        public abstract ModuleErrors ValidateModule(ModuleErrors throwExceptionOn);

        #region Error handling

        /// <summary>
        /// Constructs an IErrorLog instance for a specific module type.
        /// </summary>
        /// <param name="description">This string is included in the ErrorLog.Description string. It should be a relatively specific
        /// description that differentiates this specific instance of an instrument driver from other instances.</param>
        /// <returns></returns>
        protected virtual IErrorLog CreateErrorLog(string description)
        {
            // The filter level comes from option ErrorFilterLevel, parsed ignoring case. An
            // unparsable value falls back to Info, and any level above Error is lowered to Error.
            ErrorPriorities errorFilterLevel;
            if (!Enum.TryParse<ErrorPriorities>(this.GetValue("ErrorFilterLevel","Info"), true, out errorFilterLevel))
            {
                errorFilterLevel = ErrorPriorities.Info;
            }
            if (errorFilterLevel > ErrorPriorities.Error)
            {
                errorFilterLevel = ErrorPriorities.Error;
            }

            ErrorLog errorLog = new ErrorLog(description);
            errorLog.ErrorFilterLevel = errorFilterLevel;
            // Each added item raises the CheckErrorQueue status bit through ErrorLogItemAdded.
            errorLog.ItemAdded += ErrorLogItemAdded;
            return errorLog;
        }
        #endregion // Error handling

        #region CoreEventsAndIO

        public ICoreEvents CoreEvents
        {
            get { return mCoreEvents; }
            // Interrupts are disabled while mCoreEvents still refers to the old dispatcher. The
            // new dispatcher is then stored, its error log is linked under this module's log, and
            // the BAR0 handler is installed again. Assigning null only disables.
            protected set
            {
                DisableEventHandling();
                mCoreEvents = value;
                if (value != null)
                {
                    if (ErrorLog != null)
                    {
                        ErrorLog.AddChild(mCoreEvents.ErrorLog);
                    }
                    EnableEventHandling();
                }
            }
        }

        public IABusAccess ABus
        {
            get { return mABus; }
            protected set { mABus = value; }
        }

        /// <summary>
        /// Affects PXI_BAR0
        /// </summary>
        protected virtual void EnableEventHandling()
        {
            // Does nothing until both a dispatcher and a BAR0 session exist. It runs each time
            // CoreEvents is assigned.
            if (mCoreEvents != null && this.PxiSessionBAR0 != null)
            {
                // A handler left over from an earlier call is uninstalled first, so two handlers
                // never receive the same interrupt. A failure there is only logged.
                if (mInterruptHandler != null)
                {
                    try
                    {
                        this.PxiSessionBAR0.UninstallHandler(VisaEvents.PxiInterrupt, mInterruptHandler, 0);
                    }
                    catch (Exception ex)
                    {
                        this.mLogger.LogAppend(new LoggingEvent(LogLevel.Error, string.Format("WARNING: EnableEventHandling sessionID={0} - {1}", PxiSessionBAR0.SessionID, ex.Message)));
                    }
                }
                // The handler is installed before the event is enabled, so no interrupt arrives
                // without a receiver.
                mInterruptHandler = new viEventHandler(mCoreEvents.InterruptHandler);
                this.PxiSessionBAR0.InstallHandler(VisaEvents.PxiInterrupt, mInterruptHandler, 0);
                this.PxiSessionBAR0.EnableEvent(VisaEvents.PxiInterrupt, EventMechanism.Handler);
            }
        }

        /// <summary>
        /// Affects PXI_BAR0
        /// </summary>
        protected virtual void DisableEventHandling()
        {
            // The event is disabled before the handler is uninstalled. Errors are logged rather
            // than thrown, which lets Dispose carry on.
            if (mCoreEvents != null && this.PxiSessionBAR0 != null)
            {
                try
                {
                    this.PxiSessionBAR0.DisableEvent(VisaEvents.PxiInterrupt, EventMechanism.Handler);

                    if (mInterruptHandler != null)
                    {
                        this.PxiSessionBAR0.UninstallHandler(VisaEvents.PxiInterrupt, mInterruptHandler, 0);
                        mInterruptHandler = null;
                    }
                }
                catch (Exception ex)
                {
                    this.mLogger.LogAppend(new LoggingEvent(LogLevel.Error, string.Format("WARNING: DisableEventHandling sessionID={0} - {1}", PxiSessionBAR0.SessionID, ex.Message)));
                }
            }
        }

        #endregion

        #region Boards

        public virtual ICoreBoard GetBoard(int boardIndex)
        {
            // Valid indices run from 0 to mBoards.Length - 1. For example, with only a carrier,
            // index 1 throws InvalidParameterException. The board that is returned can still be
            // null.
            if (boardIndex < 0 || boardIndex > mBoards.Length - 1)
            {
                throw new InvalidParameterException(string.Format("Board index ({0}) out of range", boardIndex));
            }
            return mBoards[boardIndex];
        }

        /// <summary>
        /// CoreBoardIndex values are used directly as array indices.
        /// </summary>
        public virtual ICoreBoard GetBoard(CoreBoardIndex boardIndex)
        {
            return GetBoard((int)boardIndex);
        }

        IBoard IModuleService.GetBoard(int boardIndex)
        {
            return GetBoard(boardIndex);
        }

        /// <summary>
        /// Returns typeof(ICoreBoard)
        /// </summary>
        public virtual object GetBoardAsObject(int boardIndex)
        {
            // Returns the board typed as object, for callers that do not reference the board
            // interfaces.
            return GetBoard(boardIndex);
        }

        #endregion // Boards

        #region Recording

        public virtual void CreateRecordingControl(List<ICoreModule> slaves)
        {
            // Base modules cannot act as recording masters; master-capable classes override this.
            throw new InternalApplicationException(string.Format("{0} cannot create an IRecordingControl (not master-capable)", ModuleName));
        }

        public virtual void CreateRecordingDriver(IRecordingDriver master)
        {
            // Builds a slave recording driver on the same sessions, address space and internal BAR
            // as RegDriver, linked to the given master.
            RecordingDriver = new RecordingSlaveDriver(this.PxiSessions, this.RegDriver.AddressSpace, this.RegDriver.InternalBAR, master);
        }

        public virtual bool IsRecording
        {
            // Recording is active only when a recording driver exists and its Record flag is set.
            get { return RecordingDriver != null && RecordingDriver.Record; }
        }

        public IApiSession ApiSession
        {
            get;
            protected set;
        }

        /// <summary>
        /// Target of register writes: the recording driver while IsRecording is true, otherwise the
        /// plain RegDriver.
        /// </summary>
        public IRegDriver ActiveDriver
        {
            get
            {
                if (this.IsRecording == false)
                {
                    return this.RegDriver;
                }
                IRegDriver driver = this.RecordingDriver;
                return driver;
            }
        }

        public IRegDriver RegDriver
        {
            get;
            protected set;
        }

        public IRegDriver[] RegDrivers
        {
            get
            {
                // The one-element array is built from RegDriver on first read and then cached. A
                // later change to RegDriver is not reflected unless the array is assigned again.
                if (mRegDrivers == null)
                {
                    mRegDrivers = new IRegDriver[] { RegDriver };
                }
                return mRegDrivers;
            }

            set
            {
                mRegDrivers = value;
            }
        }

        public RecordingRole RecordingDriverRole
        {
            get;
            protected set;
        }

        public IRecordingDriver RecordingDriver
        {
            get;
            protected set;
        }

        public IRecordingControl RecordingControl
        {
            get;
            protected set;
        }

        #endregion // Recording

        #region Registers

        public IRegManager RegManager
        {
            get { return mRegManager; }
            // CommonReg follows RegManager, and it becomes null when the manager is not a
            // CommonReg.
            protected set { mRegManager = value; CommonReg = value as CommonReg; }
        }

        /// <summary>
        /// Not guaranteed to be valid unless IsFinishCreation is true.
        /// </summary>
        public CommonReg CommonReg { get; set; }

        public ISession[] PxiSessions
        {
            get { return mPxiSessions; }
        }

        /// <summary>
        /// The first session. It is also used for interrupts, ModelCode checks and raw script
        /// access.
        /// </summary>
        public ISession PxiSessionBAR0 { get; private set; }

        public DebugTrigger SoftwareDebugTrigger { get; set; }
        #endregion // Registers

        #region ValidateModule

        /// <summary>
        /// Hook that the constructor calls with the original session. The default sets nothing up,
        /// which leaves mHardwareSimulation null.
        /// </summary>
        [SuppressMessage("Microsoft.Reliability", "CA2000:DisposeObjectsBeforeLosingScope", Justification = "The caller of this method is responsible for calling Dispose.")]
        protected virtual void SetupHardwareSimulation(ISession visaSession)
        {
        }

        protected bool ModuleRequiresPeerFowarding
        {
            get
            {
                // True when this module takes part in recording as a slave.
                return RecordingDriver != null && !RecordingDriver.IsMaster;
            }
        }

        protected ModuleErrors ValidateModule(ModuleNameDeviceID moduleType, ModuleErrors throwExceptionOn)
        {
            // The plug-in is taken only when there is more than one board. A carrier-only module
            // passes null and is reported as missing its plug-in.
            ICoreBoard plugIn = this.GetBoardCount() <= 1 ? null : this.GetBoard(CoreBoardIndex.PlugIn);
            return this.ValidateModule(moduleType, plugIn, throwExceptionOn);
        }

        protected ModuleErrors ValidateModule(ModuleNameDeviceID moduleType, ICoreBoard board, ModuleErrors throwExceptionOn)
        {
            // Each failed check either throws ModuleValidateFailedException, when its flag is set
            // in throwExceptionOn, or adds its flag to the result, so the caller chooses which
            // problems are fatal. For example, passing None returns every flag found without
            // throwing.
            ModuleErrors errors = ModuleErrors.None;

            // The device id read through BAR0 must equal the enum value the module was created
            // for, so PxiSessionBAR0 must exist here.
            if (this.PxiSessionBAR0.ModelCode != (short)moduleType)
            {
                if ((throwExceptionOn & ModuleErrors.DeviceIdCreatedModuleMismatch) > 0)
                {
                    throw new ModuleValidateFailedException(string.Format("Device ID: 0x{0:x} does not match instantiated module '{1}'", this.PxiSessionBAR0.ModelCode, this.ModuleName));
                }
                errors |= ModuleErrors.DeviceIdCreatedModuleMismatch;
            }

            BoardSimplePlugIn plugInBoard = board as BoardSimplePlugIn;
            // Only BoardSimplePlugIn boards pass this check, because the bit-file check below
            // needs their FpgaBitFile.
            if (!this.PlugInPresent || plugInBoard == null)
            {
                if ((throwExceptionOn & ModuleErrors.PlugInNotPresent) > 0)
                {
                    throw new ModuleValidateFailedException("Missing PlugIn.");
                }
                errors |= ModuleErrors.PlugInNotPresent;
            }
            else
            {
                if (!this.IsValidPlugInForModule(moduleType, plugInBoard))
                {
                    if ((throwExceptionOn & ModuleErrors.PlugInCarrierMismatch) > 0)
                    {
                        throw new ModuleValidateFailedException(string.Format("PlugIn ({0}) does not match carrier ({1}).", plugInBoard.BoardModelName, moduleType));
                    }
                    errors |= ModuleErrors.PlugInCarrierMismatch;
                }

                BoardPlugIn boardPlugIn = board as BoardPlugIn;
                if (boardPlugIn != null)
                {
                    // The FPGA is reported as unconfigured when its done bit is clear, or always
                    // when option ForceJtagConfiguration is true.
                    if (this.GetBooleanValue("ForceJtagConfiguration", false) || !boardPlugIn.SlugJtag.FpgaDoneBit)
                    {
                        if ((throwExceptionOn & ModuleErrors.PlugInFpgaNotConfigured) > 0)
                        {
                            throw new ModuleValidateFailedException("Plug-In FPGA is not configured.");
                        }
                        errors |= ModuleErrors.PlugInFpgaNotConfigured;
                    }
                }

                // Reading the bit-file information from plug-in flash serves only as a validity
                // test. Its outputs are discarded, and any exception counts as an invalid bit
                // file.
                try
                {
                    string fileName;
                    string directoryEntries;
                    plugInBoard.FpgaBitFile.ReadBitFileInfoFromFlash(out fileName, out directoryEntries);
                }
                catch
                {
                    if ((throwExceptionOn & ModuleErrors.InvalidBitFileInPlugInFlash) > 0)
                    {
                        throw new ModuleValidateFailedException("PlugIn Flash does not contain a valid Fpga .bit file.");
                    }
                    errors |= ModuleErrors.InvalidBitFileInPlugInFlash;
                }
            }

            return errors;
        }

        /// <summary>
        /// Matches when the enum name of moduleType occurs inside the plug-in's BoardModelName; for
        /// example, 'ABC' matches 'ABC-RF'. A null plug-in or an undefined enum value gives false.
        /// </summary>
        protected virtual bool IsValidPlugInForModule(ModuleNameDeviceID moduleType, ICoreBoard plugIn)
        {
            string type = Enum.GetName(typeof(ModuleNameDeviceID), moduleType);
            string board = plugIn == null ? string.Empty : plugIn.BoardModelName;
            return !string.IsNullOrEmpty(type) && board.Contains(type);
        }
        #endregion // ValidateModule

        /// <summary>
        /// Checks that the FPGA file-name prefix occurs in the plug-in board model name, and throws
        /// OverridableBitFileProgrammingException otherwise. The prefix is the text before the
        /// first '_', or else before the first '.'. With no plug-in present, every file passes.
        /// </summary>
        public virtual ModuleErrors ValidateFpgaSource(string sourceFile, ModuleErrors throwExceptionOn)
        {
            // Carrier boards don't flash files directly. This is needed only because SyntheticInstrument flashes to carrier and slug.
            if (this.PlugInPresent)
            {
                string currentFpgaName = string.Empty;
                string boardName;
                try
                {
                    // An unrecognised plug-in id is rethrown as the overridable programming
                    // exception.
                    boardName = this.GetBoard(CoreBoardIndex.PlugIn).BoardModelName;
                }
                catch (BoardIDcodeNotRecognizedException e)
                {
                    throw new OverridableBitFileProgrammingException(e.Message);
                }

                // For example, 'ABC_1_2.bit' and 'ABC.bit' both give 'ABC'. A name that starts
                // with '_' or '.', or that contains neither, leaves the prefix empty. An empty
                // prefix is contained in every board name, so such a file passes.
                int nameEnd = sourceFile.IndexOf('_');
                if (nameEnd > 0)
                {
                    currentFpgaName = sourceFile.Substring(0, nameEnd);
                }
                else
                {
                    nameEnd = sourceFile.IndexOf('.');
                    if (nameEnd > 0)
                    {
                        currentFpgaName = sourceFile.Substring(0, nameEnd);
                    }
                }

                if (!boardName.Contains(currentFpgaName))
                {
                    throw new OverridableBitFileProgrammingException(
                            string.Format("Can't write '{0}' .bit file to a carrier containing a '{1}' plug in.",
                            currentFpgaName, boardName));
                }
            }
            return ModuleErrors.None;
        }

        #region Register Access
        /// <summary>
        /// Reads 32 bits at a byte offset in BAR0 through session 0, returning 0 when that session
        /// is null.
        /// </summary>
        public int ReadOffsetBAR0(int offset)
        {
            if (this.mPxiSessions[0] != null)
            {
                return this.mPxiSessions[0].In32((short)PxiAddressSpace.BAR0, offset);
            }
            return 0;
        }

        /// <summary>
        /// Same read for BAR1 through session 1. In simulation both methods go to the one shared
        /// session.
        /// </summary>
        public int ReadOffsetBAR1(int offset)
        {
            if (this.mPxiSessions[1] != null)
            {
                return this.mPxiSessions[1].In32((short)PxiAddressSpace.BAR1, offset);
            }
            return 0;
        }
        #endregion // Register Access

        public abstract void FinishConstruction();

        public abstract void FrontPanelLed(LedColors color);

        #region CoreEvents

        protected virtual void ResetSlugFpga()
        {
            // No op by default
        }

        /// <summary>
        /// Maps a module event to the bit field that CoreEvents uses to find the owning dispatcher
        /// and the event mask.
        /// </summary>
        protected abstract Enum ModuleEventToBF(ModuleEvent value);

        public abstract ModuleEvent[] SupportedEvents { get; }

        public abstract void GenerateEvent(ModuleEvent which, double delay);

        #endregion // CoreEvents

        #region FPGA Support

        protected abstract AbstractBoard CreateBoardCarrier(IBitField flashError, string minimumFpgaVersion);

        protected abstract AbstractBoard CreateBoardCarrier();

        protected abstract AbstractBoard CreateBoardPlugIn(IBitField plugInJtagEnable, IBitField flashError, Reg32T<CommonPluginFlashCmdBF> flashCmdReg, Reg32 flashLockReg, string minimumFpgaVersion);

        public abstract string GetAvailableFpgaVersions(int BoardIndex);

        public abstract FpgaUpdateStatusEnum ProgramFpga(int BoardIndex, int FpgaIndex, string FilePath, bool Validate, bool WaitForProgram);

        public abstract FpgaUpdateStatusEnum WaitForProgramComplete(int BoardIndex, int FpgaIndex, int TimeoutMilliseconds, out string Status, out int Progress);

        /// <summary>
        /// Creates the carrier and plug-in boards, the status events, the license proxy and the secure settings.
        /// </summary>
        /// <param name="PlugInJtagEnable"></param>
        /// <param name="RfFlashError"></param>
        /// <param name="RfFlashCmdReg"></param>
        /// <param name="RfFlashLockReg"></param>
        protected virtual void PostRegCreationInit(IBitField PlugInJtagEnable, IBitField RfFlashError, Reg32T<CommonPluginFlashCmdBF> RfFlashCmdReg, Reg32 RfFlashLockReg)
        {
            // these accesssors will create the boards
            mBoards = new AbstractBoard[2];
            // Two slots are prepared: carrier, then plug-in. Each creation failure is logged
            // rather than thrown, so the module stays usable with whatever was built.
            try
            {
                mBoards[0] = this.CreateBoardCarrier();
            }
            catch (Exception ex)
            {
                this.ErrorLog.AddError(ex);
            }
            try
            {
                // Uses the four-argument overload, whose default returns null for modules without
                // a plug-in.
                mBoards[1] = this.CreateBoardPlugIn(PlugInJtagEnable, RfFlashError, RfFlashCmdReg, RfFlashLockReg);
            }
            catch (Exception ex)
            {
                this.ErrorLog.AddError(ex);
            }
            
            // Without a plug-in the array shrinks to one entry. GetBoardCount then returns 1, and
            // a plug-in lookup throws instead of returning null.
            if (mBoards[1] == null)
            {
                mBoards = new AbstractBoard[] { mBoards[0] };
            }

            try
            {
                this.StatusEvents = this.CreateStatusEvents();
            }
            catch (Exception ex)
            {
                this.ErrorLog.AddError(ex);
            }

            try
            {
                // The license proxy is created before the secure settings, because
                // CreateSecureSettings passes it on. A failure in either one skips the rest of
                // this block.
                this.LicenseProxy = this.CreateLicenseProxy();
                this.SecureSettings = this.CreateSecureSettings();
            }
            catch (Exception ex)
            {
                this.ErrorLog.AddError(ex);
            }
            // In simulation, unless option NonvolatileSimulation is true, serial numbers come from
            // option SimulatedSerialNumbers instead of flash.
            if (this.IsSimulated && !this.GetBooleanValue("NonvolatileSimulation", false))
            {
                this.ConfigureForSimulation(this.GetValue("SimulatedSerialNumbers"));
            }

            if (this.SecureSettings != null)
            {
                // Applies option DowngradeOptions once the settings are loaded.
                this.SecureSettings.DowngradeOptions(this.GetValue("DowngradeOptions"));
            }
        }

        /// <summary>
        /// Call this from concrete SyntheticIntrument constructors.  This
        /// method taps several useful methods from a class derived from
        /// AbstractCommonRegisterAccess.
        /// </summary>
        /// <param name="plugInCount"></param>
        protected virtual void PostRegCreationInit(int plugInCount)
        {
            // The carrier goes at 0 and plug-ins at 1 to plugInCount; for example, plugInCount 2
            // gives three slots. A failed plug-in stays null instead of shrinking the array.
            mBoards = new AbstractBoard[plugInCount + 1];
            
            try
            {
                // Hardware initialisation runs before any board is created.
                this.PostRegCreationInitializeHardware();
            }
            catch (Exception ex)
            {
                ErrorLog.AddError(ex);
            }

            try
            {
                mBoards[0] = this.CreateBoardCarrier();
            }
            catch (Exception ex)
            {
                ErrorLog.AddError(ex);
            }

            for (int i = 1; i <= plugInCount; i++)
            {
                try
                {
                    mBoards[i] = this.CreateBoardPlugIn(i);
                }
                catch (Exception ex)
                {
                    ErrorLog.AddError(ex);
                }
            }

            // From here on, we can rely on the all the hardware being accessible...
            try
            {
                // Registers are refreshed once all boards exist, before the status events and
                // settings are created.
                this.RegisterRefresh();
            }
            catch (Exception ex)
            {
                this.ErrorLog.AddError(ex);
            }
            
            try
            {
                this.StatusEvents = this.CreateStatusEvents();
            }
            catch (Exception ex)
            {
                this.ErrorLog.AddError(ex);
            }

            try
            {
                // Unlike the four-argument overload, the license proxy and the secure settings are
                // created in separate blocks, so a proxy failure does not prevent the settings
                // from being created.
                this.LicenseProxy = this.CreateLicenseProxy();
            }
            catch (Exception ex)
            {
                this.ErrorLog.AddError(ex);
            }
            
            try
            {
                this.SecureSettings = this.CreateSecureSettings();
            }
            catch (Exception ex)
            {
                this.ErrorLog.AddError(ex);
            }
            
            if (this.IsSimulated && !this.GetBooleanValue("NonvolatileSimulation", false))
            {
                this.ConfigureForSimulation(this.GetValue("SimulatedSerialNumbers"));
            }

            if (this.SecureSettings != null)
            {
                this.SecureSettings.DowngradeOptions(this.GetValue("DowngradeOptions"));
            }
        }

        /// <summary>
        /// Simulated serial numbers are applied only when every session is simulated. A single real
        /// session returns without changing anything.
        /// </summary>
        protected virtual void ConfigureForSimulation(string simulatedSerialNumbers)
        {
            if (this.IsSimulated)
            {
                foreach (ISession session in PxiSessions)
                {
                    if (session != null && !session.IsSimulated)
                    {
                        return;
                    }
                }

                string serialNumber = string.Empty;
                SecureSettings ss = this.SecureSettings as SecureSettings; // we need to get to the optionCache
                if (ss != null)
                {
                    // The option holds model|serial pairs, for example 'M1|S1|M2|S2'. Pairs are
                    // walked from the end backwards, so the last assignment comes from the
                    // earliest pair matching ModelNumber, compared ignoring case. With an odd
                    // number of elements, the first element is left unpaired. When nothing
                    // matches, an empty serial number is passed.
                    string[] serialNumbers = simulatedSerialNumbers.Split('|');
                    for (int i = serialNumbers.Length - 2; i >= 0; i -= 2)
                    {
                        if (serialNumbers[i].Equals(this.ModelNumber, StringComparison.CurrentCultureIgnoreCase))
                        {
                            serialNumber = serialNumbers[i + 1];
                        }
                    }
                    // Applies only to the concrete SecureSettings type; other implementations are
                    // left unchanged.
                    ss.ConfigureForSimulation(serialNumber);
                }
            }
        }
        #endregion // FPGA Support
        #region IRegister

        /// <summary>
        /// Refreshes the whole array. A null or empty array is ignored.
        /// </summary>
        public void RegRefresh(IRegister[] regArray)
        {
            if (regArray != null && regArray.Length != 0)
            {
                this.RegRefresh(regArray, 0, regArray.Length - 1);
            }
        }

        public void RegRefresh(IRegister[] regArray, int startIndex, int endIndex)
        {
            if (regArray != null && regArray.Length != 0 && regArray[0] != null && regArray[0].Driver != null)
            {
                // All registers are refreshed through the driver of the first element, so the
                // array must share one driver. A null first element makes the call do nothing.
                regArray[0].Driver.RegRefresh(regArray, startIndex, endIndex);
            }
        }

        public void RegApply(IRegister[] regArray, bool ForceApply)
        {
            if (regArray != null)
            {
                // Applies elements 0 to Length - 1 through ActiveDriver.
                this.RegApply(regArray, 0, regArray.Length - 1, ForceApply);
            }
        }

        public void RegApply(IRegDriver driver, IRegister[] regArray, bool ForceApply)
        {
            if (regArray != null)
            {
                this.RegApply(driver, regArray, 0, regArray.Length - 1, ForceApply);
            }
        }

        public void RegApply(IRegister[] regArray, int startIndex, int endIndex, bool ForceApply)
        {
            if (regArray != null)
            {
                // Indices are inclusive and null entries are skipped. Each register is applied
                // through ActiveDriver, which is the recording driver while recording.
                for (int i = startIndex; i <= endIndex; i++)
                {
                    IRegister reg = regArray[i];
                    if (reg != null)
                    {
                        reg.Apply(this.ActiveDriver, ForceApply);
                    }
                }
            }
        }

        public void RegApply(IRegDriver driver, IRegister[] regArray, int startIndex, int endIndex, bool ForceApply)
        {
            // With a driver given, each register is applied through it. With null, each register
            // is applied through its own Apply(force).
            if (regArray != null)
            {
                if (driver != null)
                {
                    for (int i = startIndex; i <= endIndex; i++)
                    {
                        IRegister reg = regArray[i];
                        if (reg != null)
                        {
                            reg.Apply(driver, ForceApply);
                        }
                    }
                }
                else
                {
                    for (int i = startIndex; i <= endIndex; i++)
                    {
                        IRegister reg = regArray[i];
                        if (reg != null)
                        {
                            reg.Apply(ForceApply);
                        }
                    }
                }
            }
        }
        #endregion // IRegister

        /// <summary>
        /// Lock object that serialises ABus measurements. Dispose sets it to null.
        /// </summary>
        public object HardwareResources { get; private set; }

        public int InstanceId
        {
            get;
            private set;
        }

        public virtual int UniqueId
        {
            get
            {
                // Combines the ids as 65536 * InstanceId + ModuleDeviceID. For example, instance 2
                // and device 100 give 131172. Values stay distinct only while device ids are below
                // 65536.
                return (65536 * this.InstanceId) + this.ModuleDeviceID;
            }
        }

        public virtual bool IsIdentifyEnabled { get; set; }

        public virtual BoardID_PlugIn ConvertHardwareIDToBoardID(int id)
        {
            throw new NotImplementedException("ConvertHardwareIDToBoardID()");
        }

        public virtual string GetPluginBoardName(int id)
        {
            throw new NotImplementedException("GetPluginBoardName()");
        }

        protected virtual void PostRegCreationInitializeHardware() { }

        /// <summary>
        /// Forwards to the abstract overload without passing the plug-in argument on.
        /// </summary>
        public virtual ModuleErrors ValidateModule(ICoreBoard plugIn, ModuleErrors throwExceptionOn)
        {
            return this.ValidateModule(throwExceptionOn);
        }

        protected virtual void SetCapabilities()
        {
            throw new NotImplementedException();
        }

        public override void Validate()
        {
            // Validate runs Initialize on a module whose construction is not finished, and logs
            // any failure.
            if (!this.IsFinishedConstruction)
            {
                try
                {
                    this.Initialize();
                }
                catch (Exception ex)
                {
                    this.ErrorLog.AddError(ex);
                }
            }
        }

        public override void ResetProperties()
        {
            // Restores defaults: GC speed optimisation off, system timeout 10000, status events
            // reset, board synchronisation information cleared, and peek/poke back to index 0.
            this.GcSpeedOptimizationEnabled = false;

            SystemTimeout = 10000;

            if (this.StatusEvents != null)
            {
                this.StatusEvents.Reset();
            }

            // Clears each board of synchronization status
            foreach (AbstractBoard board in mBoards)
            {
                try
                {
                    // Failures are logged per board, so one bad board does not stop the others
                    // from being cleared.
                    if (board != null && board.BoardInfo != null)
                    {
                        board.BoardInfo.Clear();
                    }
                }
                catch (Exception ex)
                {
                    this.ErrorLog.AddError(ex);
                }
            }

            this.PeekPokeBar = 0;
        }

        public override bool AnyPropertyChangePending
        {
            get
            {
                // A change is pending if the module or any trigger has one pending. Each trigger
                // must also implement ICoreSettings, or the cast throws.
                bool result = base.AnyPropertyChangePending;
                if (this.Triggers != null)
                {
                    foreach (ICoreTrigger trigger in this.Triggers)
                    {
                        result |= ((ICoreSettings)trigger).AnyPropertyChangePending;
                    }
                }
                return result;
            }
        }


        /// <summary>
        /// Modules with a carrier flash file system must override this to list its files.
        /// </summary>
        protected virtual List<NonvolatileFileInfo> CreateCarrierFlashFileInfo()
        {
            throw new NotImplementedException("CreateCarrierFlashFileInfo");
        }

        protected virtual INonvolatileFileSystem CreateCarrierFlashFileSystem(AbstractFlash flash)
        {
            // The file list is wrapped together with the flash device into a FlashFileSystem.
            List<NonvolatileFileInfo> flashFileInfo = CreateCarrierFlashFileInfo();
            return new FlashFileSystem(flash, flashFileInfo);
        }

        protected virtual List<NonvolatileFileInfo> CreatePlugInFlashFileInfo(int pluginIndex)
        {
            throw new NotImplementedException("CreatePlugInFlashFileInfo");
        }

        protected virtual INonvolatileFileSystem CreatePlugInFlashFileSystem(int pluginIndex, AbstractFlash flash)
        {
            List<NonvolatileFileInfo> flashFileInfo = CreatePlugInFlashFileInfo(pluginIndex);
            return new FlashFileSystem(flash, flashFileInfo);
        }

        /// <summary>
        /// Default for modules without a plug-in. PostRegCreationInit then shrinks mBoards to the
        /// carrier alone.
        /// </summary>
        protected virtual AbstractBoard CreateBoardPlugIn(IBitField plugInJtagEnable, IBitField flashError, Reg32T<CommonPluginFlashCmdBF> flashCmdReg, Reg32 flashLockReg)
        {
            // No plug-in supported here
            return null;
        }

        /// <summary>
        /// Used by PostRegCreationInit(int), so modules calling that overload must override it.
        /// </summary>
        protected virtual AbstractBoard CreateBoardPlugIn(int pluginIndex)
        {
            throw new NotImplementedException("The concrete module needs to supply an override CreateBoardPlugin(int pluginIndex)");
        }

        #region Module properties

        /// <summary>
        /// Checked by Validate, which runs Initialize while this is false.
        /// </summary>
        public bool IsFinishedConstruction { get; set; }

        public virtual void SetActive(bool IsActive)
        {
        }

        public virtual IFieldCalibrationManager FieldCalibrationManager { get; set; }

        public virtual void OnFieldCalibrationEvent(object sender, FieldCalibrationEventArgs args)
        {
        }

        public virtual IModuleService Service
        {
            get { return this; }
        }

        public virtual bool IsHidden { get; set; }

        public virtual IStatusEvents CreateStatusEvents()
        {
            // Default status-events object created by both PostRegCreationInit overloads.
            return new CoreStatusEvents();
        }

        /// <summary>
        /// Stores a generic property. Setting "MostRecentTemperature" refreshes the temperature reading instead.
        /// </summary>
        public virtual void SetValue(string key, string value)
        {
            // Only the key MostRecentTemperature, in any case, is special. Its value is ignored
            // and, when polling is enabled, a fresh temperature reading is taken. Every other key
            // is stored or overwritten.
            string upperKey = key.ToUpperInvariant();
            if (upperKey == "MOSTRECENTTEMPERATURE")
            {
                if (this.GetBooleanValue("pollingenabled", true))
                {
                    this.RefreshMostRecentTemperature();
                }
            }
            else
            {
                mGenericProperties[key] = value;
            }
        }

        /// <summary>
        /// Returns a generic property, or an empty string when it is not defined.
        /// </summary>
        public virtual string GetValue(string key)
        {
            // Stored keys are checked first, so a stored MostRecentTemperature entry would shadow
            // the live reading.
            if (mGenericProperties.ContainsKey(key))
            {
                return mGenericProperties[key];
            }

            string upperKey = key.ToUpperInvariant();
            if (upperKey == "MOSTRECENTTEMPERATURE")
            {
                // Hardware is read only when no reading exists yet and polling is enabled. The
                // value is formatted with one decimal place, so 45.27 becomes '45.3' and NaN
                // becomes 'NaN'.
                if (double.IsNaN(this.MostRecentTemperature) && this.GetBooleanValue("pollingenabled", true))
                {
                    this.RefreshMostRecentTemperature();
                }
                return string.Format(CultureInfo.InvariantCulture, "{0:0.0}", this.MostRecentTemperature);
            }

            // An unknown key gives an empty string, never null.
            return string.Empty;
        }

        public virtual string GetValue(string key, string defaultValue)
        {
            string value = this.GetValue(key);
            // A stored empty value is returned as it is. The default is used only for a key that
            // is absent and whose computed value is empty.
            if (!string.IsNullOrEmpty(value) || mGenericProperties.ContainsKey(key))
            {
                return value;
            }
            return defaultValue;
        }

        public int SystemTimeout { get; set; }

        public int[] ModuleSlotAssignments
        {
            get { return new int[] { this.Slot }; }
        }

        public virtual string GetModuleInformation(int SlotIndex)
        {
            // Comma-joined model number, module name, slot and serial number, for example
            // 'M,Dig5-3,5,SN'.
            return string.Format("{0},{1},{2},{3}", this.ModelNumber, this.ModuleName, this.Slot, this.SerialNumber);
        }

        public virtual void AddPxiHint(string Source, string Destination, string Tag, string Type, string Resource)
        {
            throw new NotImplementedException();
        }

        public virtual string PxiResourceSummary
        {
            get { throw new NotImplementedException(); }
        }

        public virtual CachingLevels CachingLevel
        {
            get { throw new NotImplementedException("CachingLevel"); }
            set { throw new NotImplementedException("CachingLevel"); }
        }

        public virtual FpgaUpdateStatusEnum FirmwareUpdate(bool WaitForUpdate)
        {
            throw new NotImplementedException();
        }

        public virtual FpgaUpdateStatusEnum WaitForFirmwareUpdateComplete(int TimeoutMilliseconds, out int Progress)
        {
            throw new NotImplementedException();
        }

        public virtual void WriteCalibrationData()
        {
        }

        /// <summary>
        /// Interprets a generic property as a boolean ("true"/"false" or a number). Returns defaultValue otherwise.
        /// </summary>
        public bool GetBooleanValue(string key, bool defaultValue)
        {
            // Accepts 'true' or 'false' in any case, or an integer where non-zero means true. For
            // example, '2' is true and '0' is false, while 'yes' or a missing key yields
            // defaultValue. An exception from GetValue, such as a failed temperature read, also
            // yields defaultValue.
            try
            {
                string text = this.GetValue(key);
                bool boolValue;
                if (bool.TryParse(text, out boolValue))
                {
                    return boolValue;
                }
                int intValue;
                if (int.TryParse(text, out intValue))
                {
                    return intValue != 0;
                }
            }
            catch
            {
            }
            return defaultValue;
        }

        public ITestManager TestManager { get; set; }

        public virtual double Temperature
        {
            get { return double.NaN; }
        }

        public virtual string AuthorizationSeed { get; protected set; }

        public virtual void SetExtendedLimitsEnabled(bool Value, string Authorization)
        {
        }
        #endregion // Module properties

        #region Peek and Poke

        /// <summary>
        /// One entry per session, normally 0 to 3.
        /// </summary>
        public virtual int[] PeekPokeBars
        {
            get
            {
                List<int> bars = new List<int>();
                for (int i = 0; i < PxiSessions.Length; i++)
                {
                    bars.Add(i);
                }
                return bars.ToArray();
            }
        }

        public int PeekPokeBar
        {
            get { return mPeekPokeBar; }
            set
            {
                // Valid values run from 0 to PxiSessions.Length - 1.
                if (value < 0 || PxiSessions.Length <= value)
                {
                    this.ErrorLog.ThrowException(new InvalidParameterException(string.Format("The PeekPokeBar value {0} is not in the valid range [0, {1}].", value, PxiSessions.Length)));
                }
                mPeekPokeBar = value;
            }
        }

        public byte Peek8(int Offset)
        {
            try
            {
                // The address space is the base 11 plus the selected index, and the session with
                // that index is used; for example, PeekPokeBar 2 reads space 13 through
                // PxiSessions[2]. Failures are passed to ErrorLog.ThrowException as a
                // VisaException wrapping the original exception.
                short bar = (short)(PEEK_POKE_BASE_BAR + PeekPokeBar);
                return (byte)PxiSessions[PeekPokeBar].In8(bar, Offset);
            }
            catch (Exception ex)
            {
                this.ErrorLog.ThrowException(new VisaException(string.Format("Error executing Peek8(): {0}", ex.Message), ex));
            }
            return 0;
        }

        public void Poke8(int Offset, byte Value)
        {
            try
            {
                short bar = (short)(PEEK_POKE_BASE_BAR + PeekPokeBar);
                // Uses the same pairing of address space and session as Peek8.
                PxiSessions[PeekPokeBar].Out8(bar, Offset, Value);
            }
            catch (Exception ex)
            {
                this.ErrorLog.ThrowException(new VisaException(string.Format("Error executing Poke8(): {0}", ex.Message), ex));
            }
        }

        public short Peek16(int Offset)
        {
            try
            {
                short bar = (short)(PEEK_POKE_BASE_BAR + PeekPokeBar);
                return (short)PxiSessions[PeekPokeBar].In16(bar, Offset);
            }
            catch (Exception ex)
            {
                this.ErrorLog.ThrowException(new VisaException(string.Format("Error executing Peek16(): {0}", ex.Message), ex));
            }
            return 0;
        }

        public void Poke16(int Offset, short Value)
        {
            try
            {
                short bar = (short)(PEEK_POKE_BASE_BAR + PeekPokeBar);
                PxiSessions[PeekPokeBar].Out16(bar, Offset, Value);
            }
            catch (Exception ex)
            {
                this.ErrorLog.ThrowException(new VisaException(string.Format("Error executing Poke16(): {0}", ex.Message), ex));
            }
        }

        public int Peek32(int Offset)
        {
            try
            {
                short bar = (short)(PEEK_POKE_BASE_BAR + PeekPokeBar);
                return PxiSessions[PeekPokeBar].In32(bar, Offset);
            }
            catch (Exception ex)
            {
                this.ErrorLog.ThrowException(new VisaException(string.Format("Error executing Peek32(): {0}", ex.Message), ex));
            }
            return 0;
        }

        public void Poke32(int Offset, int Value)
        {
            try
            {
                short bar = (short)(PEEK_POKE_BASE_BAR + PeekPokeBar);
                PxiSessions[PeekPokeBar].Out32(bar, Offset, Value);
            }
            catch (Exception ex)
            {
                this.ErrorLog.ThrowException(new VisaException(string.Format("Error executing Poke32(): {0}", ex.Message), ex));
            }
        }

        public void Poke32Multiple(int Offset, int Value, int Count)
        {
            try
            {
                short bar = (short)(PEEK_POKE_BASE_BAR + PeekPokeBar);
                // Writes the same value to the same offset Count times. A Count of zero or less
                // writes nothing.
                for (int i = 0; i < Count; i++)
                {
                    PxiSessions[PeekPokeBar].Out32(bar, Offset, Value);
                }
            }
            catch (Exception ex)
            {
                this.ErrorLog.ThrowException(new VisaException(string.Format("Error executing Poke32Multiple(): {0}", ex.Message), ex));
            }
        }
        #endregion // Peek and Poke

        #region Register diagnostics

        /// <summary>
        /// Comma-separated group names followed by super-group names, with no trailing comma. The
        /// result is empty when there are none.
        /// </summary>
        public string GetRegisterGroups()
        {
            StringBuilder sb = new StringBuilder();
            foreach (string group in RegManager.ListGroups())
            {
                sb.Append(group).Append(',');
            }
            foreach (string superGroup in RegManager.ListSuperGroups())
            {
                sb.Append(superGroup).Append(',');
            }
            if (sb.Length > 0)
            {
                sb.Length -= 1;
            }
            return sb.ToString();
        }

        public string GetRegisterNames(string groupName)
        {
            StringBuilder sb = new StringBuilder();
            // Groups that match the name. A result that is not an ICollection gives an empty
            // string.
            ICollection<string> groups = RegManager.ListGroups(groupName) as ICollection<string>;
            if (groups == null)
            {
                return string.Empty;
            }

            // Names are prefixed with their group only when several groups match; for example
            // 'Ctrl,0x0010' for one group and 'Grp.Ctrl,0x0010' for several. Offsets are written
            // as four-digit lowercase hex.
            bool qualify = groups.Count > 1;
            foreach (string group in groups)
            {
                foreach (IRegister reg in RegManager.GetGroup(group))
                {
                    if (reg != null)
                    {
                        sb.Append(string.Format(qualify ? "{0}.{1},0x{2:x4}," : "{1},0x{2:x4},", group, reg.NameBase, reg.Offset));
                    }
                }
            }
            if (sb.Length > 0)
            {
                sb.Length -= 1;
            }
            return sb.ToString();
        }

        public string GetRegisterDefinition(string groupName, string name)
        {
            int address = -1;
            // A name starting with '0x' is a hex address, so '0x1C' means 28. Any other name is
            // looked up within the group.
            if (name.StartsWith("0x", StringComparison.CurrentCultureIgnoreCase))
            {
                address = int.Parse(name.Substring(2), NumberStyles.HexNumber);
            }

            IRegister reg = address == -1 ? RegManager.FindRegister(groupName, name) : RegManager.FindRegister(address);
            if (reg == null)
            {
                // An unknown register gets a default description of one 32-bit read-write field.
                return "32,RW,Value,0,32";
            }

            StringBuilder sb = new StringBuilder();
            // The output is 'bits,type' followed by 'name,start,size' for each field. For example,
            // a 4-byte RW register with field A at bit 0, width 8, and field B at bit 8, width 4
            // gives '32,RW,A,0,8,B,8,4'.
            int sizeInBits = 8 * reg.SizeInBytes;
            if (reg.NumBitFields > 0)
            {
                for (int i = reg.FirstBF; i <= reg.LastBF; i++)
                {
                    IBitField field = reg.GetField((uint)i);
                    if (field != null)
                    {
                        sb.Append(field.ShortName).Append(',');
                        sb.Append(field.StartBit).Append(',');
                        sb.Append(field.Size).Append(',');
                    }
                }
            }

            // A non-buffer register without fields becomes one field named Value that spans every
            // bit, for example '32,RW,Value,0,32'. A buffer without fields becomes just
            // '32,Buffer' once the trailing comma is removed.
            if (sb.Length == 0 && reg.RegType != RegType.Buffer)
            {
                return string.Format("{0},{1},Value,0,{0}", sizeInBits, Format(reg.RegType));
            }

            sb.Insert(0, string.Format("{0},{1},", sizeInBits, Format(reg.RegType)));
            if (sb.Length > 0)
            {
                sb.Length -= 1;
            }
            return sb.ToString();
        }

        public virtual void RegisterRefresh()
        {
        }

        public long ReadRegister(int address)
        {
            // A known register goes through ReadRegisterValue. An unknown address is read raw
            // through RegDriver, bypassing any recording driver, and is logged at Fine level.
            IRegister reg = RegManager.FindRegister(address);
            if (reg == null)
            {
                int value = RegDriver.RegRead(address);
                if (mLogger.IsLoggingEnabledFor(LogLevel.Fine))
                {
                    string hexValue = string.Format("0x{0:X}", value);
                    string text = string.Format("  READ ADDR:         {0,11} | {1,18}  0x{2:x4} {3}", value, hexValue, address, ModuleName);
                    mLogger.LogAppend(new LoggingEvent(LogLevel.Fine, text));
                }
                return value;
            }
            return ReadRegisterValue(reg);
        }

        public long ReadRegisterByName(string groupName, string name)
        {
            // A '0x' name is treated as an address and may reach unregistered locations. Any other
            // name must exist, or InvalidParameterException is thrown.
            if (name.StartsWith("0x", StringComparison.CurrentCultureIgnoreCase))
            {
                return ReadRegister(int.Parse(name.Substring(2), NumberStyles.HexNumber));
            }

            IRegister reg = RegManager.FindRegister(groupName, name);
            if (reg == null)
            {
                throw new InvalidParameterException(string.Format("Unrecognized register name: {0}", name));
            }
            return ReadRegisterValue(reg);
        }

        /// <summary>
        /// Refreshes a readable register from hardware and returns its value.
        /// </summary>
        private static long ReadRegisterValue(IRegister reg)
        {
            // The value is refreshed from hardware except for write-only, Feldspar, volatile and
            // buffer registers, which are read without UpdateRegVal.
            if ((reg.RegType & (RegType.WO | RegType.Feldspar | RegType.VolatileRw | RegType.Buffer)) == 0)
            {
                reg.UpdateRegVal();
            }

            // A four-byte value is sign-extended into the long, so 0xFFFFFFFF reads as -1.
            if (reg.SizeInBytes == 4)
            {
                return reg.Value32;
            }
            if (reg.SizeInBytes == 8)
            {
                return reg.Value64;
            }
            // A buffer of any other size reports its 32-bit value. Every other size throws.
            if ((reg.RegType & RegType.Buffer) != 0)
            {
                return reg.Value32;
            }
            throw new InternalApplicationException(string.Format("Cannot read register '{0}', unhandled type/size: {1}, {2}", reg.Name, reg.GetType(), reg.SizeInBytes));
        }

        protected void WriteRegister(IRegister reg, long value, bool force)
        {
            // A register without a cached value is written straight to hardware.
            if ((reg.RegType & RegType.NoValue) != 0)
            {
                WriteRegisterDirect(reg, value, force);
                return;
            }

            // Otherwise the cached value is set first, and Apply then pushes it through
            // ActiveDriver.
            if (reg.SizeInBytes == 4)
            {
                // For four-byte registers, the upper 32 bits of the value are discarded.
                reg.Value32 = (int)value;
            }
            else if (reg.SizeInBytes == 8)
            {
                reg.Value64 = value;
            }
            else
            {
                throw new InternalApplicationException(string.Format("Cannot write to register '{0}', unhandled type/size: {1}, {2}", reg.Name, reg.GetType(), reg.SizeInBytes));
            }
            reg.Apply(ActiveDriver, force);
        }

        protected void WriteRegisterDirect(IRegister reg, long value, bool force)
        {
            if (reg.SizeInBytes == 4)
            {
                reg.Write32(ActiveDriver, (int)value);
            }
            else if (reg.SizeInBytes == 8)
            {
                reg.Write64(ActiveDriver, value);
            }
            else
            {
                throw new InternalApplicationException(string.Format("Cannot write to register '{0}', unhandled type/size: {1}, {2}", reg.Name, reg.GetType(), reg.SizeInBytes));
            }
        }

        public void WriteRegister(int address, long value, bool force)
        {
            IRegister reg = RegManager.FindRegister(address);
            if (reg == null)
            {
                // An unknown address is written raw through ActiveDriver using the low 32 bits.
                // The log line marks writes made while recording with 'WRITE(CS)'.
                if (mLogger.IsLoggingEnabledFor(LogLevel.Fine))
                {
                    string prefix = IsRecording ? "WRITE(CS) ADDR:" : "WRITE ADDR:    ";
                    string hexValue = string.Format("0x{0:X}", (int)value);
                    string text = string.Format("  {0}    {1,11} | {2,18}  0x{3:x4} {4}", prefix, (int)value, hexValue, address, ModuleName);
                    mLogger.LogAppend(new LoggingEvent(LogLevel.Fine, text));
                }
                ActiveDriver.RegWrite(address, (int)value);
                return;
            }
            WriteRegister(reg, value, force);
        }

        protected void WriteRegisterDirect(int address, long value, bool force)
        {
            IRegister reg = RegManager.FindRegister(address);
            if (reg == null)
            {
                // An unknown address is written raw, without logging.
                ActiveDriver.RegWrite(address, (int)value);
                return;
            }
            WriteRegisterDirect(reg, value, force);
        }

        /// <summary>
        /// Writes a register by name or by "0x" address. A "Direct-" prefix bypasses the cached register value.
        /// </summary>
        public void WriteRegisterByName(string groupName, string name, long value, bool force)
        {
            const string directPrefix = "Direct-";
            bool direct = false;
            // The prefix is stripped first. 'Direct-0x10' therefore writes address 16 directly,
            // and 'Direct-Ctrl' writes the named register without going through its cached value.
            if (name.StartsWith(directPrefix, StringComparison.CurrentCultureIgnoreCase))
            {
                direct = true;
                name = name.Substring(directPrefix.Length);
            }

            if (name.StartsWith("0x", StringComparison.CurrentCultureIgnoreCase))
            {
                int address = int.Parse(name.Substring(2), NumberStyles.HexNumber);
                if (direct)
                {
                    WriteRegisterDirect(address, value, force);
                }
                else
                {
                    WriteRegister(address, value, force);
                }
                return;
            }

            IRegister reg = RegManager.FindRegister(groupName, name);
            if (reg == null)
            {
                throw new InvalidParameterException(string.Format("Unrecognized register name: {0}", name));
            }
            if (direct)
            {
                WriteRegisterDirect(reg, value, force);
            }
            else
            {
                WriteRegister(reg, value, force);
            }
        }

        /// <summary>
        /// Returns the named field's value, refreshing the register first unless it is volatile. A
        /// missing register or field returns 0, which cannot be told apart from a field that reads
        /// 0.
        /// </summary>
        public long ReadField(string groupName, string registerName, string fieldName)
        {
            int address = -1;
            if (registerName.StartsWith("0x", StringComparison.CurrentCultureIgnoreCase))
            {
                address = int.Parse(registerName.Substring(2), NumberStyles.HexNumber);
            }

            IRegister reg = address == -1 ? RegManager.FindRegister(groupName, registerName) : RegManager.FindRegister(address);
            if (reg != null)
            {
                // Fields are searched by index from 0 to NumBitFields - 1, matching the short name
                // ignoring case.
                for (int i = 0; i < reg.NumBitFields; i++)
                {
                    IBitField field = reg.GetField((uint)i);
                    if (field != null && field.ShortName.Equals(fieldName, StringComparison.CurrentCultureIgnoreCase))
                    {
                        if ((reg.RegType & RegType.VolatileRw) == 0)
                        {
                            reg.UpdateRegVal();
                        }
                        return field.Value;
                    }
                }
            }
            return 0;
        }

        public void WriteField(string groupName, string registerName, string fieldName, long value)
        {
            int address = -1;
            if (registerName.StartsWith("0x", StringComparison.CurrentCultureIgnoreCase))
            {
                address = int.Parse(registerName.Substring(2), NumberStyles.HexNumber);
            }

            IRegister reg = address == -1 ? RegManager.FindRegister(groupName, registerName) : RegManager.FindRegister(address);
            if (reg != null)
            {
                for (int i = 0; i < reg.NumBitFields; i++)
                {
                    IBitField field = reg.GetField((uint)i);
                    if (field != null && field.ShortName.Equals(fieldName, StringComparison.CurrentCultureIgnoreCase))
                    {
                        // A NoValue register gets a direct field write. Otherwise the cached field
                        // value is set and applied through ActiveDriver without forcing. A missing
                        // register or field is ignored.
                        if ((reg.RegType & RegType.NoValue) != 0)
                        {
                            field.Write(ActiveDriver, (int)value);
                        }
                        else
                        {
                            field.Value = (int)value;
                            field.Apply(ActiveDriver, false);
                        }
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// The file must exist, or a FileNotFoundException is logged. Errors during the run are
        /// logged as internal errors, and ThrowFirstItem is then asked to raise the first
        /// Error-priority item.
        /// </summary>
        public string ExecuteRegisterScript(string filepath)
        {
            string results = string.Empty;
            if (File.Exists(filepath))
            {
                try
                {
                    mLogger.LogAppend(new LoggingEvent(LogLevel.Info, string.Format("Start: register script '{0}'", filepath)));
                    results = ExecuteRegisterScript(new FileStream(filepath, FileMode.Open, FileAccess.Read, FileShare.Read));
                    mLogger.LogAppend(new LoggingEvent(LogLevel.Info, string.Format("Finish: register script '{0}'", filepath)));
                }
                catch (Exception ex)
                {
                    ErrorLog.AddInternalError(string.Format("Error in ExecuteRegisterScript: {0}", ex.Message));
                }
            }
            else
            {
                ErrorLog.AddError(new FileNotFoundException(filepath));
            }

            ErrorLog.ThrowFirstItem(ErrorPriorities.Error);
            return results;
        }
        #endregion // Register diagnostics

        #region Register recording

        public virtual bool RegisterRecordingEnabled
        {
            // Reports the slave driver's Record flag. Setting the property is left to master
            // modules.
            get { return RecordingDriver != null && RecordingDriver.Record; }
            set { throw new NotImplementedException("Non-master modules do not implement register recording recordingControl."); }
        }

        public virtual void RegisterRecordingStall(double delay)
        {
            if (RecordingDriver == null)
            {
                throw new InternalApplicationException("RecordingDriver not instantiated.");
            }
            // Inserts a delay into the recording; a recording driver must exist.
            RecordingDriver.Wait(delay);
        }

        public virtual void RegisterRecordingWaitForEvent(ModuleEvent whichEvent, int timeout)
        {
            if (RecordingDriver == null)
            {
                throw new InternalApplicationException("RecordingDriver not instantiated.");
            }
            // An event wait inside a recording uses the same bit mask as a live wait, so
            // CoreEvents must exist.
            CoreWaitObject waitObject = new CoreWaitObject(CoreEvents.GetEventMask(ModuleEventToBF(whichEvent)));
            RecordingDriver.WaitForEvent(waitObject, timeout);
        }

        public virtual void RegisterRecordingWaitForRead(int offset, int anyMask, int matchMask, int matchValue)
        {
            RecordingDriver.WaitForRead(offset, anyMask, matchMask, matchValue);
        }

        public virtual void RegisterRecordingSynchronize()
        {
            // Only master modules own a RecordingControl.
            if (RecordingControl == null)
            {
                throw new NotImplementedException("Non-master modules do not implement register recording control.");
            }
            RecordingControl.Synchronize();
        }

        public virtual string RegisterRecordingBuffer
        {
            get { throw new NotImplementedException("Non-master modules do not implement register recording recordingControl."); }
        }

        public virtual void RegisterRecordingClear()
        {
            throw new NotImplementedException("Non-master modules do not implement register recording recordingControl.");
        }

        public virtual void RegisterRecordingSave(string path)
        {
            throw new NotImplementedException("Non-master modules do not implement register recording control.");
        }

        public virtual void RegisterRecordingLoad(string path)
        {
            throw new NotImplementedException("Non-master modules do not implement register recording control.");
        }

        public virtual void RegisterRecordingStart(int iterations, int timeout)
        {
            throw new NotImplementedException("Non-master modules do not implement register recording recordingControl.");
        }

        public virtual void RegisterRecordingStop()
        {
            throw new NotImplementedException("Non-master modules do not implement register recording recordingControl.");
        }

        public virtual RecordingStatus RegisterRecordingWaitUntilDone(int timeout, out int currentIteration)
        {
            throw new NotImplementedException("Non-master modules do not implement register recording recordingControl.");
        }
        #endregion // Register recording

        #region PXI link

        /// <summary>
        /// Reads a 32-bit configuration-space value through RegDriver. The link speed and width
        /// properties use it.
        /// </summary>
        public virtual int PxiConfigSpaceRead(int address)
        {
            return RegDriver.RegRead(AddressSpace.PxiConfig, address);
        }

        /// <summary>
        /// PCIe link speed, read once from the link status register in configuration space.
        /// </summary>
        public virtual PxiLinkSpeed PxiLinkSpeed
        {
            get
            {
                if (mPxiLinkSpeed == PxiLinkSpeed.Unknown)
                {
                    // Bits 16 to 19 of the configuration value at 0x70 select the speed; for
                    // example, 0x00420000 gives 2, which is Gen2. Any other value is cached as
                    // Unsupported and is not read again.
                    switch ((PxiConfigSpaceRead(0x70) >> 16) & 0xF)
                    {
                        case 1:
                            mPxiLinkSpeed = PxiLinkSpeed.Gen1;
                            break;
                        case 2:
                            mPxiLinkSpeed = PxiLinkSpeed.Gen2;
                            break;
                        case 3:
                            mPxiLinkSpeed = PxiLinkSpeed.Gen3;
                            break;
                        default:
                            mPxiLinkSpeed = PxiLinkSpeed.Unsupported;
                            break;
                    }
                }
                return mPxiLinkSpeed;
            }
        }

        /// <summary>
        /// PCIe link width, read once from the link status register in configuration space.
        /// </summary>
        public virtual int PxiLinkWidth
        {
            get
            {
                if (mPxiLinkWidth == 0)
                {
                    int linkStatus = PxiConfigSpaceRead(0x70);
                    // Bits 20 to 25 give the width; for example, 0x00420000 gives 4. A width of 0
                    // is read again on every access.
                    mPxiLinkWidth = (linkStatus >> 20) & 0x3F;
                }
                return mPxiLinkWidth;
            }
        }
        #endregion // PXI link

        #region Module events

        public virtual bool GetEventMaskEnabled(ModuleEvent which)
        {
            if (which == ModuleEvent.All)
            {
                throw new InvalidParameterException("Cannot use 'All' here.");
            }
            // An event counts as enabled when a persistent wait object exists for it.
            lock (mServiceEvents)
            {
                return mServiceEvents.ContainsKey(which);
            }
        }

        public virtual void SetEventMaskEnabled(ModuleEvent which, bool enabled)
        {
            if (which == ModuleEvent.All)
            {
                throw new InvalidParameterException("Cannot use 'All' here.");
            }
            lock (mServiceEvents)
            {
                // The bit and its owning dispatcher are looked up even when disabling. Enabling an
                // enabled event, or disabling a disabled one, does nothing.
                Enum eventBit = ModuleEventToBF(which);
                ICoreEvents owner = CoreEvents.FindOwner(eventBit);
                if (mServiceEvents.ContainsKey(which))
                {
                    if (!enabled)
                    {
                        owner.RemoveSignal(mServiceEvents[which]);
                        mServiceEvents.Remove(which);
                    }
                }
                else if (enabled)
                {
                    // A manual-reset event stays set until ClearEvent resets it.
                    ICoreWaitObject waitObject = new CoreWaitObject(CoreEvents.GetEventMask(eventBit), false, new ManualResetEvent(false));
                    owner.AddSignal(waitObject);
                    mServiceEvents[which] = waitObject;
                }
            }
        }

        public virtual void ClearEvent(ModuleEvent which)
        {
            lock (mServiceEvents)
            {
                // 'All' resets every enabled event. An event that is not enabled is ignored.
                if (which == ModuleEvent.All)
                {
                    foreach (ICoreWaitObject waitObject in mServiceEvents.Values)
                    {
                        waitObject.Reset();
                    }
                }
                else if (mServiceEvents.ContainsKey(which))
                {
                    mServiceEvents[which].Reset();
                }
            }
        }

        public virtual bool WaitForEvent(ModuleEvent which, int timeoutMillis)
        {
            if (which == ModuleEvent.All)
            {
                throw new InvalidParameterException("Cannot use 'All' here.");
            }
            lock (mServiceEvents)
            {
                Enum eventBit = ModuleEventToBF(which);
                ICoreEvents owner = CoreEvents.FindOwner(eventBit);
                ICoreWaitObject waitObject;
                // An enabled event reuses its persistent wait object; any other event gets a wait
                // object registered for this call only. The wait runs inside the lock, so other
                // event-mask calls on this module block until it finishes or times out.
                if (mServiceEvents.ContainsKey(which))
                {
                    waitObject = mServiceEvents[which];
                }
                else
                {
                    int mask = CoreEvents.GetEventMask(eventBit);
                    waitObject = owner.RegisterWaitForEvent(mask, true);
                }
                return owner.WaitForEvent(waitObject, timeoutMillis, null);
            }
        }
        #endregion // Module events

        #region ABus

        public string GetABusNodeNames()
        {
            if (this.ABus != null)
            {
                return this.ABus.GetNodeNames();
            }
            return string.Empty;
        }

        public string GetABusNodeNamesByCategory(ABusNodeCategory Category)
        {
            if (this.ABus != null)
            {
                return this.ABus.GetNodeNames(Category);
            }
            return string.Empty;
        }

        public string GetABusNodeUnits(string NodeName)
        {
            if (this.ABus != null)
            {
                return this.ABus.GetNodeUnits(NodeName);
            }
            return string.Empty;
        }

        public void GetABusLimits(string Name, out double ClockRate, out int MinClockDivisor, out int MaxClockDivisor, out int MaxSamples, out int MaxAverages)
        {
            // Without an analog bus, fixed limits are returned: a 200 MHz clock, divisors from 800
            // to 65535, 2048 samples and 32768 averages.
            if (this.ABus == null)
            {
                ClockRate = 200e6;
                MinClockDivisor = 800;
                MaxClockDivisor = 65535;
                MaxSamples = 2048;
                MaxAverages = 32768;
                return;
            }
            this.ABus.GetLimits(Name, out ClockRate, out MinClockDivisor, out MaxClockDivisor, out MaxSamples, out MaxAverages);
        }

        public double[] MeasureABus(string NodeName, int SamplePeriod, int Averages, int Ignore, int Points)
        {
            lock (HardwareResources)
            {
                // Measurements are serialised on HardwareResources. Without a bus, the result is
                // Points zeros.
                return this.ABus == null ? new double[Points] : this.ABus.Measure(NodeName, SamplePeriod, Averages, Ignore, Points);
            }
        }

        public double[] MeasureABus(string NodeName, int SamplePeriod, int Averages, int Ignore, int Points, double SimulatedValue)
        {
            lock (HardwareResources)
            {
                // In simulation every point is filled with SimulatedValue. On real hardware
                // without a bus the result is empty, unlike the other overload.
                if (IsSimulated)
                {
                    double[] values = new double[Points];
                    for (int i = 0; i < values.Length; i++)
                    {
                        values[i] = SimulatedValue;
                    }
                    return values;
                }
                return this.ABus == null ? new double[0] : this.ABus.Measure(NodeName, SamplePeriod, Averages, Ignore, Points);
            }
        }
        #endregion // ABus

        #region Driver logging

        public virtual LogLevel LoggingLevel
        {
            get { return mLogger.LoggingLevel; }
            set { mLogger.LoggingLevel = value; }
        }

        public virtual int DriverLoggingLevel
        {
            get { return (int)LoggingLevel; }
            set { LoggingLevel = (LogLevel)value; }
        }

        public virtual bool DriverLogEnabled
        {
            get { return mLogger.LoggingLevel != LogLevel.Off; }
            set
            {
                if (value)
                {
                    // The saved level is static and shared by all modules. Enabling restores
                    // whatever level any module saved last, or Fine if none was saved.
                    mLogger.LoggingLevel = mLogLevelMomento;
                }
                else
                {
                    mLogLevelMomento = mLogger.LoggingLevel;
                    mLogger.LoggingLevel = LogLevel.Off;
                }
            }
        }

        public virtual int DriverLogMaxItems
        {
            get { return mLogger.Capacity; }
            set { mLogger.Capacity = value; }
        }

        public virtual void DriverLogPrint(string baseFileName)
        {
            mLogger.Flush(baseFileName);
        }

        public virtual void DriverLogInsert(string value)
        {
            // Inserted text is dropped while logging is off.
            if (mLogger.LoggingLevel != LogLevel.Off)
            {
                mLogger.LogAppend(new LoggingEvent(LogLevel.Info, value));
            }
        }
        #endregion // Driver logging

        #region Board information

        public virtual int GetBoardCount()
        {
            return mBoards.Length;
        }

        public virtual string GetBoardName(int boardIndex)
        {
            ICoreBoard board = GetBoard(boardIndex);
            string name = board == null ? string.Empty : board.Name;
            if (!string.IsNullOrEmpty(name))
            {
                return name;
            }

            // A board without a name gets a positional name; for example, index 1 is 'PLUGIN' and
            // index 5 is 'PLUGIN5'.
            switch (boardIndex)
            {
                case 0:
                    return "CARRIER";
                case 1:
                    return "PLUGIN";
                case 2:
                    return "PLUGIN2";
                case 3:
                    return "PLUGIN3";
                default:
                    if (boardIndex < 0)
                    {
                        throw new InternalApplicationException(string.Format("BoardIndex ({0}) must be >= 0", boardIndex));
                    }
                    return string.Format("PLUGIN{0}", boardIndex);
            }
        }

        public virtual long GetFlashID(int boardIndex)
        {
            ICoreBoard board = GetBoard(boardIndex);
            // A null board reports 0. The getters below follow the same pattern and return empty
            // strings for null boards.
            return board != null ? (long)board.BoardInfo.FlashID : 0;
        }

        public virtual string GetFpgaDate(int boardIndex)
        {
            ICoreBoard board = GetBoard(boardIndex);
            return board != null ? board.BoardInfo.FpgaBuildDate : string.Empty;
        }

        public virtual string GetFpgaVersion(int boardIndex)
        {
            ICoreBoard board = GetBoard(boardIndex);
            return board != null ? board.BoardInfo.FpgaVersion : string.Empty;
        }

        public virtual string GetMinimumFpgaVersion(int boardIndex)
        {
            ICoreBoard board = GetBoard(boardIndex);
            return board != null ? board.BoardInfo.MinimumFpgaVersion : string.Empty;
        }

        /// <summary>
        /// Returns the newest available FPGA version when it is newer than the loaded one, otherwise an empty string.
        /// </summary>
        public virtual string GetRecommendedFpgaVersion(int boardIndex)
        {
            // The available versions are split on commas with empty entries dropped. The newest
            // one, according to Support.CompareFpgaVersion, is returned only if it also compares
            // newer than the loaded version; otherwise the result is empty.
            string[] versions = GetAvailableFpgaVersions(boardIndex).Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
            string newest = string.Empty;
            foreach (string version in versions)
            {
                if (string.IsNullOrEmpty(newest) || Support.CompareFpgaVersion(version, newest) > 0)
                {
                    newest = version;
                }
            }

            if (!string.IsNullOrEmpty(newest) && Support.CompareFpgaVersion(newest, GetFpgaVersion(boardIndex)) > 0)
            {
                return newest;
            }
            return string.Empty;
        }

        public virtual string GetFpgaDescription(int boardIndex)
        {
            ICoreBoard board = GetBoard(boardIndex);
            return board != null ? board.BoardInfo.FpgaDescription : string.Empty;
        }

        public virtual string CompatibleFpgaVersions(int boardType)
        {
            // '*' accepts any version.
            return "*";
        }

        public virtual string[] CompatibleFirmwareVersions()
        {
            return new string[] { "" };
        }

        public virtual string GetBoardVersion(int boardIndex)
        {
            ICoreBoard board = GetBoard(boardIndex);
            // The board getters and setters here work on the Pending values, which BoardWrite
            // later applies.
            return board != null ? board.BoardInfo.PendingBoardVersion : string.Empty;
        }

        public virtual void SetBoardVersion(int boardIndex, string version)
        {
            ICoreBoard board = GetBoard(boardIndex);
            if (board != null)
            {
                board.BoardInfo.PendingBoardVersion = version;
            }
        }

        public virtual string GetBoardSerialNumber(int boardIndex)
        {
            ICoreBoard board = GetBoard(boardIndex);
            return board != null ? board.BoardInfo.PendingSerialNumber : string.Empty;
        }

        public virtual void SetBoardSerialNumber(int boardIndex, string serialNumber)
        {
            ICoreBoard board = GetBoard(boardIndex);
            if (board != null)
            {
                board.BoardInfo.PendingSerialNumber = serialNumber;
            }
        }

        public string GetBoardModelNumberBackup(int boardIndex)
        {
            ICoreBoard board = GetBoard(boardIndex);
            return board != null ? board.BoardInfo.PendingModelNumberBackup : string.Empty;
        }

        public void SetBoardModelNumberBackup(int boardIndex, string modelNumber)
        {
            ICoreBoard board = GetBoard(boardIndex);
            if (board != null)
            {
                board.BoardInfo.PendingModelNumberBackup = modelNumber;
            }
        }

        public virtual string GetBoardNotes(int boardIndex)
        {
            ICoreBoard board = GetBoard(boardIndex);
            return board != null ? board.BoardInfo.PendingNotes : string.Empty;
        }

        public virtual string GetSeed(int boardIndex)
        {
            // The seed is computed from the current pending serial number, board version and model
            // backup. Set those before asking for the seed that BoardWrite will be checked
            // against.
            return ComputeSeed(boardIndex);
        }

        public virtual void SetBoardNotes(int boardIndex, string notes)
        {
            ICoreBoard board = GetBoard(boardIndex);
            if (board != null)
            {
                board.BoardInfo.PendingNotes = notes;
            }
        }

        protected bool IsTrackMaximumTemperatureEnabled { get; set; }

        public int GetBoardMaximumTemperature(int boardIndex)
        {
            ICoreBoard board = GetBoard(boardIndex);
            return board != null ? board.BoardInfo.MaximumTemperature : 0;
        }

        public bool ResetBoardMaximumTemperature { get; set; }

        /// <summary>
        /// Writes the pending board information after checking the authorization.
        /// </summary>
        public virtual void BoardWrite(int boardIndex, string authorization)
        {
            // A null board is skipped without error.
            ICoreBoard board = GetBoard(boardIndex);
            if (board == null)
            {
                return;
            }

            // Two authorizations are accepted: the code derived from the seed, compared exactly,
            // or the code derived from the pending board version plus the pending serial number,
            // compared ignoring case. Anything else throws InvalidParameterException and nothing
            // is written.
            if (!ComputeAuthorization2(ComputeSeed(boardIndex)).Equals(authorization))
            {
                string serialNumber = board.BoardInfo.PendingSerialNumber;
                if (!ComputeAuthorization2(board.BoardInfo.PendingBoardVersion + serialNumber).Equals(authorization, StringComparison.InvariantCultureIgnoreCase))
                {
                    throw new InvalidParameterException("Invalid authorization");
                }
            }

            // Pending values are written only after authorization. The maximum temperature is
            // reset afterwards when ResetBoardMaximumTemperature is true.
            board.BoardInfo.Apply();
            if (ResetBoardMaximumTemperature)
            {
                board.BoardInfo.ResetMaximumTemperature();
            }
        }

        public virtual string BoardCatalog(int boardIndex, int fileType)
        {
            ICoreBoard board = GetBoard(boardIndex);
            if (board != null && board.FileSystem != null)
            {
                // fileType 1 lists binary files and any other value lists text files, one entry
                // per line. A board without a file system logs a warning and returns an empty
                // string.
                return board.FileSystem.Catalog(fileType == 1 ? NonvolatileFileType.Binary : NonvolatileFileType.Text, "\n");
            }
            mLogger.LogAppend(new LoggingEvent(LogLevel.Warning, string.Format("Board {0} does not contain a file system. Returning '' for catalog.", boardIndex)));
            return string.Empty;
        }

        public virtual void ReadBoardFile(int boardIndex, string name, ref byte[] data)
        {
            ICoreBoard board = GetBoard(boardIndex);
            if (board == null)
            {
                throw new InvalidParameterException(string.Format("Invalid board index ({0}).", boardIndex));
            }
            if (board.FileSystem == null)
            {
                throw new InvalidParameterException("Specified board does not have file system.");
            }

            int fileId = board.FileSystem.Find(name);
            if (fileId < 0)
            {
                throw new InvalidParameterException("Specified file does not exist.");
            }

            // Text files are returned as ASCII bytes, and binary files unchanged.
            NonvolatileFileType type = board.FileSystem.FileType(fileId);
            if (type == NonvolatileFileType.Text)
            {
                string text = board.FileSystem.ReadFileAsString(fileId);
                data = Encoding.ASCII.GetBytes(text);
                return;
            }
            if (type == NonvolatileFileType.Binary)
            {
                data = board.FileSystem.ReadFileAsBinary(fileId);
                return;
            }
            throw new InternalApplicationException("Unhandled file type");
        }

        public virtual void WriteBoardFile(int boardIndex, string name, byte[] data)
        {
            ICoreBoard board = GetBoard(boardIndex);
            if (board == null)
            {
                throw new InvalidParameterException(string.Format("Invalid board index ({0}).", boardIndex));
            }
            if (board.FileSystem == null)
            {
                throw new InvalidParameterException("Specified board does not have file system.");
            }

            int fileId = board.FileSystem.Find(name);
            if (fileId < 0)
            {
                throw new InvalidParameterException("Specified file does not exist.");
            }

            NonvolatileFileType type = board.FileSystem.FileType(fileId);
            if (type == NonvolatileFileType.Text)
            {
                // The data is decoded as ASCII, so bytes above 127 become '?'.
                board.FileSystem.WriteFile(fileId, Encoding.ASCII.GetString(data));
                return;
            }
            if (type == NonvolatileFileType.Binary)
            {
                board.FileSystem.WriteFile(fileId, data);
                return;
            }
            throw new InternalApplicationException("Unhandled file type");
        }
        #endregion // Board information

        #region File system

        public IFileSystem FileSystem { get; protected set; }

        public IFileSystem[] FileSystems { get; protected set; }

        /// <summary>
        /// A list of file systems takes precedence. A single FileSystem without a list counts as
        /// one.
        /// </summary>
        public int FileSystemCount
        {
            get
            {
                if (FileSystems != null)
                {
                    return FileSystems.Length;
                }
                if (this.FileSystem != null)
                {
                    return 1;
                }
                return 0;
            }
        }

        /// <summary>
        /// Indices start at 1. With only a single file system, only 1 is valid.
        /// </summary>
        public string FileSystemName(int Index)
        {
            if (this.FileSystem == null)
            {
                throw new PropertyNotSupportedException("Module does not support FileSystem");
            }

            if (FileSystems == null)
            {
                if (Index != 1)
                {
                    throw new InvalidParameterException(string.Format("Index ({0}) must be between 1 and max file system index (1)", Index));
                }
                return this.FileSystem.Name;
            }

            if (Index < 1 || FileSystems.Length < Index)
            {
                throw new InvalidParameterException(string.Format("Index ({0})  must be between 1 and max file system index ({1})", Index, FileSystems.Length));
            }
            return FileSystems[Index - 1].Name;
        }

        public int FileSystemActiveIndex
        {
            get
            {
                if (this.FileSystem == null)
                {
                    throw new PropertyNotSupportedException("Module does not support FileSystem");
                }
                if (FileSystems == null)
                {
                    return 1;
                }
                // The active index is found by name, ignoring case. It is -1 when the active file
                // system is not in the list.
                for (int i = 0; i < FileSystems.Length; i++)
                {
                    if (string.Compare(this.FileSystem.Name, FileSystems[i].Name, StringComparison.InvariantCultureIgnoreCase) == 0)
                    {
                        return i + 1;
                    }
                }
                return -1;
            }

            set
            {
                if (this.FileSystem == null)
                {
                    throw new PropertyNotSupportedException("Module does not support FileSystem");
                }

                // With a single file system, assigning 1 is accepted and changes nothing.
                if (FileSystems == null)
                {
                    if (value != 1)
                    {
                        throw new InvalidParameterException(string.Format("Index ({0}) must be between 1 and max file system index (1)", value));
                    }
                }
                else
                {
                    if (value < 1 || FileSystems.Length < value)
                    {
                        throw new InvalidParameterException(string.Format("Index ({0})  must be between 1 and max file system index ({1})", value, FileSystems.Length));
                    }
                    this.FileSystem = FileSystems[value - 1];
                }
            }
        }

        public string FileSystemActiveName
        {
            get
            {
                if (this.FileSystem != null)
                {
                    return this.FileSystem.Name;
                }
                return string.Empty;
            }

            set
            {
                if (this.FileSystem == null)
                {
                    throw new PropertyNotSupportedException("Module does not support FileSystem");
                }

                if (FileSystems == null)
                {
                    // With a single file system, 'Default' or its own name is accepted and nothing
                    // changes. With a list, 'Default' selects the first entry and any other name
                    // must match one. Otherwise InvalidParameterException is thrown.
                    if (string.Compare("Default", value, StringComparison.InvariantCultureIgnoreCase) == 0 ||
                        string.Compare(this.FileSystem.Name, value, StringComparison.InvariantCultureIgnoreCase) == 0)
                    {
                        return;
                    }
                }
                else
                {
                    if (string.Compare("Default", value, StringComparison.InvariantCultureIgnoreCase) == 0)
                    {
                        this.FileSystem = FileSystems[0];
                        return;
                    }
                    foreach (IFileSystem fileSystem in FileSystems)
                    {
                        if (string.Compare(value, fileSystem.Name, StringComparison.InvariantCultureIgnoreCase) == 0)
                        {
                            this.FileSystem = fileSystem;
                            return;
                        }
                    }
                }

                throw new InvalidParameterException(string.Format("Name ({0}) does not match any FileSystem", value));
            }
        }

        /// <summary>
        /// Stores the active file system to its backing store with polling disabled.
        /// </summary>
        public virtual void FileSystemApply()
        {
            if (this.FileSystem == null)
            {
                throw new NotImplementedException("FileSystem not implemented");
            }

            try
            {
                // Polling is turned off during the store and turned back on in finally, even when
                // the store fails.
                OnHardwareEvent(this, new CoreHardwareEventArgs(CoreHardwareEventTypes.RequestPollingEnable, "Disable Polling", false));
                this.FileSystem.StoreToBackingStore();
            }
            finally
            {
                OnHardwareEvent(this, new CoreHardwareEventArgs(CoreHardwareEventTypes.RequestPollingEnable, "Enable Polling", true));
            }
        }

        public virtual string FileSystemCatalog
        {
            get
            {
                if (this.FileSystem == null)
                {
                    throw new NotImplementedException("FileSystem not implemented");
                }

                StringBuilder sb = new StringBuilder();
                // Each entry contributes its name, size and last-modified time, all joined into
                // one flat comma-separated list.
                foreach (IDirectoryItem item in this.FileSystem.Catalog)
                {
                    sb.Append(string.Format("{0},{1},{2},", item.Name, item.Size, item.LastModified));
                }
                if (sb.Length > 0)
                {
                    sb.Length -= 1;
                }
                return sb.ToString();
            }
        }

        public int FileSystemAvailable
        {
            get
            {
                if (this.FileSystem == null)
                {
                    throw new NotImplementedException("FileSystem not implemented");
                }
                return this.FileSystem.AvailableCapacity;
            }
        }

        public int FileSystemCapacity
        {
            get
            {
                if (this.FileSystem == null)
                {
                    throw new NotImplementedException("FileSystem not implemented");
                }
                return this.FileSystem.TotalCapacity;
            }
        }

        public virtual bool FileSystemExists(string Filename)
        {
            if (this.FileSystem == null)
            {
                throw new NotImplementedException("FileSystem not implemented");
            }
            return this.FileSystem.Exists(Filename);
        }

        public virtual void FileSystemDelete(string Filename)
        {
            if (this.FileSystem == null)
            {
                throw new NotImplementedException("FileSystem not implemented");
            }
            this.FileSystem.Remove(Filename);
        }

        /// <summary>
        /// Copies a file from the host into the module file system.
        /// </summary>
        public virtual void FileSystemLoad(string Source, string Destination)
        {
            if (this.FileSystem == null)
            {
                throw new NotImplementedException("FileSystem not implemented");
            }

            // The whole host file is read in one call, and the length cast limits it to the int
            // range.
            FileStream stream = new FileStream(Source, FileMode.Open, FileAccess.Read);
            BinaryReader reader = new BinaryReader(stream);
            byte[] content = reader.ReadBytes((int)stream.Length);
            reader.Close();
            this.FileSystem.Write(Destination, content);
        }

        public virtual byte[] FileSystemRead(string Filename)
        {
            if (this.FileSystem == null)
            {
                throw new NotImplementedException("FileSystem not implemented");
            }
            return this.FileSystem.Read(Filename);
        }

        /// <summary>
        /// Copies a file from the module file system to the host.
        /// </summary>
        public virtual void FileSystemSave(string Source, string Destination)
        {
            if (this.FileSystem == null)
            {
                throw new NotImplementedException("FileSystem not implemented");
            }

            byte[] content = this.FileSystem.Read(Source);
            // FileMode.Create overwrites any existing host file.
            BinaryWriter writer = new BinaryWriter(new FileStream(Destination, FileMode.Create));
            writer.Write(content);
            writer.Flush();
            writer.Close();
        }

        public virtual void FileSystemWrite(string Filename, ref byte[] Content)
        {
            if (this.FileSystem == null)
            {
                throw new NotImplementedException("FileSystem not implemented");
            }
            this.FileSystem.Write(Filename, Content);
        }
        #endregion // File system

        #region Triggers

        protected ICoreTrigger[] TriggerResources { get; set; }

        public ICoreTrigger[] Triggers { get; protected set; }

        public int TriggerCount
        {
            get { return this.Triggers.Length; }
        }

        public ICoreTrigger GetTrigger(int index)
        {
            if (index < 0 || index >= this.Triggers.Length)
            {
                // Valid indices run from 0 to Triggers.Length - 1.
                throw new InvalidParameterException(string.Format("Trigger index {0} out of range ({1}..{2})", index, 0, this.Triggers.Length));
            }
            return this.Triggers[index];
        }

        public ICoreTrigger GetPxiTrigger(PxiTrigger trigger)
        {
            foreach (ICoreTrigger coreTrigger in this.Triggers)
            {
                // Matches a trigger whose type is 'pxibackplanetrigger' in any case and whose PXI
                // line equals the request. The first match is returned.
                if ("pxibackplanetrigger".Equals(coreTrigger.TriggerType.ToLower()) && trigger == coreTrigger.PxiTriggerSelect)
                {
                    return coreTrigger;
                }
            }
            throw new InvalidParameterException(string.Format("Trigger indexed by {0} is not defined.", Keysight.ModularInstruments.Utility.Description.GetAttribute(trigger)));
        }
        #endregion // Triggers

        #region Options

        public ILicenseProxy LicenseProxy { get; protected set; }

        protected virtual ILicenseProxy CreateLicenseProxy()
        {
            // Default mock proxy; modules with real licensing override this.
            return new MockLicenseProxy();
        }

        public ISecureSettings SecureSettings { get; protected set; }

        /// <summary>
        /// Creates the secure settings from the primary and backup copies stored in the carrier flash.
        /// </summary>
        protected virtual ISecureSettings CreateSecureSettings()
        {
            // The primary and backup settings are read from carrier flash files 7 and 8. A failed
            // read is logged, and null is passed in its place.
            ICoreBoard carrier = this.GetBoard(CoreBoardIndex.Carrier);
            byte[] primary = null;
            byte[] backup = null;
            try
            {
                primary = carrier.FileSystem.ReadFileAsBinary(7);
            }
            catch (Exception ex)
            {
                this.ErrorLog.AddError(ex);
            }
            try
            {
                backup = carrier.FileSystem.ReadFileAsBinary(8);
            }
            catch (Exception ex)
            {
                this.ErrorLog.AddError(ex);
            }
            // Writes go through SecureSettingsWriter, so any settings update rewrites both flash
            // copies.
            return new SecureSettings(primary, backup, carrier.BoardInfo.FlashID, new SecureSettings.NonvolatileWrite(this.SecureSettingsWriter), this.ModelNumber, this.LicenseProxy);
        }

        protected void SecureSettingsWriter(byte[] state)
        {
            ICoreBoard carrier = this.GetBoard(CoreBoardIndex.Carrier);
            // The primary copy is written and verified before the backup. If the primary fails,
            // the backup keeps its old contents.
            if (!this.SecureSettingsWriteAndVerify(carrier, 7, state))
            {
                throw new VerifyOperationFailedException("Failed to write and verify settings.");
            }
            if (!this.SecureSettingsWriteAndVerify(carrier, 8, state))
            {
                throw new VerifyOperationFailedException("Failed to write and verify settings (backup).");
            }
        }

        /// <summary>
        /// Writes the settings file and reads it back, retrying up to ten times.
        /// </summary>
        protected bool SecureSettingsWriteAndVerify(ICoreBoard carrier, int fileId, byte[] state)
        {
            // Makes up to ten write-then-read-back attempts. An exception or a mismatch moves on
            // to the next attempt, and only the logged failures show why false was returned.
            for (int attempt = 1; attempt <= 10; attempt++)
            {
                try
                {
                    carrier.FileSystem.WriteFile(fileId, state);
                    byte[] readBack = carrier.FileSystem.ReadFileAsBinary(fileId);
                    if (this.IsArrayEqual(state, readBack))
                    {
                        return true;
                    }
                }
                catch (Exception ex)
                {
                    this.mLogger.LogAppend(new LoggingEvent(LogLevel.Warning, string.Format("Settings write/verify failed attempt #{0}: {1}", attempt, ex.Message)));
                }
            }
            return false;
        }

        private bool IsArrayEqual(byte[] one, byte[] two)
        {
            // Null arrays, or arrays of different lengths, count as unequal.
            if (one == null || two == null || one.Length != two.Length)
            {
                return false;
            }
            for (int i = 0; i < one.Length; i++)
            {
                if (one[i] != two[i])
                {
                    return false;
                }
            }
            return true;
        }

        public string HostId
        {
            get
            {
                if (this.LicenseProxy == null)
                {
                    throw new NotImplementedException(AbstractCoreModule.LICENSE_PROXY_NOT_IMPLEMENTED);
                }
                return this.LicenseProxy.HostId;
            }
        }


        public virtual string InstalledLicenses
        {
            get
            {
                if (this.LicenseProxy == null)
                {
                    throw new NotImplementedException(AbstractCoreModule.LICENSE_PROXY_NOT_IMPLEMENTED);
                }

                // License names are the dictionary keys, joined with ';'.
                string[] licenses = this.LicenseProxy.InstalledSoftwareLicenses().Keys.ToArray();
                return string.Join(";", licenses);
            }
        }

        public string ModuleAssignments
        {
            get
            {
                if (this.LicenseProxy == null)
                {
                    throw new NotImplementedException(LICENSE_PROXY_NOT_IMPLEMENTED);
                }

                // Assignments are read for this model number, and their values are joined with
                // ';'.
                string[] assignments = this.LicenseProxy.ReadModuleAssignments(this.ModelNumber).Values.ToArray();
                return string.Join(";", assignments);
            }
        }

        public void RestartLicenseConnection()
        {
            if (this.LicenseProxy == null)
            {
                throw new NotImplementedException(LICENSE_PROXY_NOT_IMPLEMENTED);
            }
            this.LicenseProxy.RestartLicenseConnection();
        }

        public string UpgradeLicenses
        {
            get
            {
                if (this.LicenseProxy == null)
                {
                    throw new NotImplementedException(LICENSE_PROXY_NOT_IMPLEMENTED);
                }

                SortedList<string, string> licenses = this.LicenseProxy.InstalledHardwareUpgradeLicenses(this.ModelNumber, null, this.SerialNumber);

                StringBuilder sb = new StringBuilder();
                foreach (KeyValuePair<string, string> kvp in licenses)
                {
                    // The option is the second '_'-separated part of the license key, so 'M_OPT1'
                    // gives 'OPT1'. A key without '_' throws IndexOutOfRangeException.
                    string option = kvp.Key.Split('_')[1];
                    string productId = this.ModelNumber + "_" + option;
                    
                    // Remove licenses for capabilities the module already has
                    if (SecureSettings.VerifyCapability(option))
                    {
                        // Reading this property has a side effect: licenses for options the module
                        // already has are removed from the license store, and are not listed.
                        LicenseProxy.Remove(productId, "1.0", this.SerialNumber);
                        continue;
                    }
                    sb.Append(kvp.Value).Append(";");
                }

                if (sb.Length > 0)
                {
                    sb.Length -= 1;
                }

                return sb.ToString();
            }
        }

        public string CoreReplacementLicenses
        {
            get
            {
                if (this.LicenseProxy == null)
                {
                    throw new NotImplementedException(LICENSE_PROXY_NOT_IMPLEMENTED);
                }
                // Replacement licenses for this model and serial number, with their values joined
                // by ';'.
                SortedList<string, string> licenses = this.LicenseProxy.InstalledHardwareReplacementLicenses(this.ModelNumber, this.SerialNumber);

                StringBuilder sb = new StringBuilder();
                foreach (KeyValuePair<string, string> kvp in licenses)
                {
                    sb.Append(kvp.Value);
                    sb.Append(";");
                }
                if (sb.Length > 0)
                {
                    sb.Length -= 1;
                }
                return sb.ToString();
            }
        }


        public bool ValidateUpgradeLicense(string option, string serialNumber)
        {
            if (this.LicenseProxy == null)
            {
                throw new NotImplementedException(LICENSE_PROXY_NOT_IMPLEMENTED);
            }

            // The product id is ModelNumber + '_' + option, so 'M' and 'OPT1' give 'M_OPT1'. It is
            // validated at version 1.0.
            string productId = this.ModelNumber + "_" + option;

            return LicenseProxy.Validate(productId, "1.0", serialNumber);
        }
        

        public bool ValidateCoreReplacementLicense(string option, string newSerialNumber, string manufacturingId)
        {
            if (this.LicenseProxy == null)
            {
                throw new NotImplementedException(LICENSE_PROXY_NOT_IMPLEMENTED);
            }

            string mfgIdString;
            // The product id suffix depends on whether manufacturingId equals the current serial
            // number: '_MFIDWRTSN' if it does, '_SNWRTSN' otherwise. The version is fixed at 1.0.
            if (manufacturingId.Equals(this.SerialNumber))
            {
                mfgIdString = "_MFIDWRTSN";
            }
            else
            {
                mfgIdString = "_SNWRTSN";
            }
            string productId = this.ModelNumber + mfgIdString;

            return LicenseProxy.Validate(productId, "1.0", newSerialNumber, manufacturingId);
        }

        public bool RemoveUpgradeLicense(string option, string serialNumber)
        {
            if (this.LicenseProxy == null)
            {
                throw new NotImplementedException(LICENSE_PROXY_NOT_IMPLEMENTED);
            }
        
            string productId = this.ModelNumber + "_" + option;

            return LicenseProxy.Remove(productId, "1.0", serialNumber);
        }

        public bool RemoveCoreReplacementLicense(string option, string serialNumber, string manufacturingId)
        {
            if (this.LicenseProxy == null)
            {
                throw new NotImplementedException(LICENSE_PROXY_NOT_IMPLEMENTED);
            }

            // manufacturingID always needs to be defined.
            try
            {
                // Both product id forms are tried, MFIDWRTSN first and SNWRTSN second. Exceptions
                // are swallowed, and false means neither removal succeeded.
                string productId = this.ModelNumber + "_" + "MFIDWRTSN";
                if (LicenseProxy.Remove(productId, "1.0", serialNumber, manufacturingId))
                {
                    return true;
                }
            }
            catch (Exception)
            { }

            try
            {
                string productId = this.ModelNumber + "_" + "SNWRTSN";
                if (LicenseProxy.Remove(productId, "1.0", serialNumber, manufacturingId))
                {
                    return true;
                }
            }
            catch (Exception)
            { }

            return false;
        }
        #endregion // Options

        public IPeripheralManager PeripheralManager { get; protected set; }

        /// <summary>
        /// Serial part of the ten-character manufacturing number (from its third character on). If manufacturingNumber format is not the expected, return 0.
        /// </summary>
        public virtual int ManufacturingDateAndSerialNumber
        {
            get 
            {
                // Parsed lazily from SecureSettings.ManufacturingNumber, which must be exactly 10
                // characters long with the part from index 2 parsing as an int; for example,
                // 'AB12345678' gives 12345678. Otherwise 0 is returned and parsing is tried again
                // on the next read.
                if (mManufacturingDateAndSerialNumber <= 0 && this.SecureSettings != null)
                {
                    string manufacturingNumber = this.SecureSettings.ManufacturingNumber;
                    int serialNumber;

                    if (!string.IsNullOrEmpty(manufacturingNumber) && 
                        manufacturingNumber.Length == 10 &&
                        int.TryParse(manufacturingNumber.Substring(2), out serialNumber))
                    {
                        mManufacturingDateAndSerialNumber = serialNumber;
                    }
                }

                return mManufacturingDateAndSerialNumber;
            }

            set
            {
                mManufacturingDateAndSerialNumber = value;
            }
        }


        /// <summary>
        /// Virtual method so derived classes can route hardware events appropriately.
        /// </summary>
        /// <param name="instrument"></param>
        /// <param name="args"></param>
        protected virtual void OnHardwareEvent(IInstrument instrument, IHardwareEventArgs args)
        {
            // Exceptions from listeners are logged, so raising an event never throws to the
            // caller.
            if (HardwareEvent != null)
            {
                try
                {
                    HardwareEvent(instrument, args);
                }
                catch (Exception ex)
                {
                    this.ErrorLog.AddError(ex);
                }
            }
        }

        public event HardwareEventHandler HardwareEvent;

        public virtual void HardwareEventHandler(IInstrument instrument, IHardwareEventArgs args)
        { }

        /// <summary>
        /// Error event handler
        /// </summary>
        /// <param name="sender">source the event</param>
        /// <param name="e">the event details</param>
        protected virtual void ErrorLogItemAdded(object sender, ErrorLogItemAddedArgs e)
        {
            // Runs for every item added to the log, so the status bit follows error-log activity.
            // It does nothing while StatusEvents is not yet created.
            if (this.StatusEvents != null)
            {
                this.StatusEvents.SetStatusEvent(CoreStatusEventBits.CheckErrorQueue);
            }
        }


        /// <summary>
        /// Generates a Seed hashed from a combination of instrument info.
        /// Uses Serial Number, Board Version, and Model Number Backup (manufacturer model)
        /// </summary>
        private string ComputeSeed(int boardIndex)
        {
            // Used at startup and on request of user
            ICoreBoard board = this.GetBoard(boardIndex);
            // The seed input is the pending serial number, board version and model backup joined
            // without separators. Support.ComputeSignature hashes its UTF-8 bytes with MD5.
            string info = board.BoardInfo.PendingSerialNumber
                            + board.BoardInfo.PendingBoardVersion
                            + board.BoardInfo.PendingModelNumberBackup;
            byte[] message = System.Text.Encoding.UTF8.GetBytes(info);
            return Support.ComputeSignature(Support.ComputeDigestAlgorithms.MD5, message);
        }

        private static string ComputeAuthorization2(string seed)
        {
            // used before and after serial number write by automation.
            long temp = 13;
            // A fixed integer is built by arithmetic, and its invariant-culture text is appended
            // to the seed before hashing. The result therefore depends only on the seed.
            temp *= 11;
            temp *= 11;
            temp *= 3;
            temp *= 2;
            temp *= 2;
            temp *= 2;
            temp *= 2;
            temp *= 2;
            temp--;
            temp *= 37;
            temp *= 13;
            temp *= 7;
            temp *= -3;
            string result = temp.ToString(CultureInfo.InvariantCulture);

            // ASCII encoding turns any non-ASCII character of the seed into '?'.
            byte[] message = System.Text.Encoding.ASCII.GetBytes(seed + result);
            return Support.ComputeSignature(Support.ComputeDigestAlgorithms.MD5, message);
        }


        protected static LogLevel mLogLevelMomento = LogLevel.Fine;

        private static string Format(RegType type)
        {
            // Flags text such as 'RW, Buffer' becomes 'RW|Buffer', which keeps commas out of the
            // comma-separated register definitions.
            return Regex.Replace(string.Format("{0}", type), ", *", "|");
        }

        protected virtual void ExtendedRegisterCreation()
        {
            try
            {
                // The directory is option DefaultDir, or else the folder of the executing
                // assembly. The file name is <dir>\<ModelNumber>RegisterCreation.txt.
                string dir = this.GetValue("DefaultDir", Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location));
                string fileName = string.Format("{0}\\{1}RegisterCreation.txt", dir, this.ModelNumber);
                if (mLogger.IsLoggingEnabledFor(LogLevel.Debug))
                {
                    mLogger.LogAppend(new LoggingEvent(LogLevel.Debug, string.Format("Considering '{0}' for ???", fileName)));
                }
                if (File.Exists(fileName))
                {
                    // Registers defined in the file are added under group 'Runtime', and a note is
                    // stored in property InfoMsg. A missing file is skipped silently, and any
                    // error is logged.
                    RegFactory regFactory = new RegFactory(this, Reg32.ConstructReg);
                    IRegister[] registers = regFactory.CreateRegArray(
                        new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.Read), RegManager);
                    if (registers != null)
                    {
                        RegManager.AddGroup("Runtime", registers);
                    }
                    SetValue("InfoMsg", string.Format("Create registers from {0}.", fileName));
                }
            }
            catch (Exception ex)
            {
                ErrorLog.AddError(new InternalApplicationException(
                    string.Format("Error in ExtendedInitializeHardware: {0}", ex.Message)));
            }
        }

        protected virtual void ExtendedInitializeHardware()
        {
            try
            {
                string dir = this.GetValue("DefaultDir", Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location));
                string fileName = string.Format("{0}\\{1}InitializeHardware.txt", dir, this.ModelNumber);
                if (mLogger.IsLoggingEnabledFor(LogLevel.Debug))
                {
                    mLogger.LogAppend(new LoggingEvent(LogLevel.Debug, string.Format("Considering '{0}' for ExecuteRegisterScript", fileName)));
                }
                if (File.Exists(fileName))
                {
                    // The script's result text is discarded; only its register effects and any
                    // logged errors remain.
                    ExecuteRegisterScript(new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.Read));
                    SetValue("InfoMsg", string.Format("Executed register script {0}.", fileName));
                }
            }
            catch (Exception ex)
            {
                ErrorLog.AddError(new InternalApplicationException(
                    string.Format("Error in ExtendedInitializeHardware: {0}", ex.Message)));
            }
        }


        /// <summary>
        /// Runs a line-based register script and returns the text produced by its read commands.
        /// Tokens are separated by commas, spaces or tabs, and empty lines or lines starting with
        /// '#' are skipped. The commands are 'bar N', 'if', 'read', 'sleep ms' and 'refresh';
        /// anything else is a write in the form 'reg value' or 'reg field value'. A failing line is
        /// logged as a warning and the next line runs, and the input stream is closed at the end.
        /// </summary>
        protected string ExecuteRegisterScript(Stream input)
        {

            StringBuilder results = new StringBuilder();

            try
            {
                char[] delim = new char[] { ',', ' ', '\t' };

                string line;
                const short pollingRegion = 11;    // matches Psp_PollingRegion, APM_BAR.
                // Raw 0x addresses use address space 11 plus the offset set by 'bar'; for example,
                // 'bar 1' selects 12. The offset is parsed as a decimal number.
                short bar = pollingRegion;
                StreamReader cmds = new StreamReader(input);

                while ((line = cmds.ReadLine()) != null)
                {
                    line = line.Trim();
                    // lines without content and lines starting with '#' are comments
                    if (string.IsNullOrEmpty(line) || line.StartsWith("#") == true)
                    {
                        continue;
                    }

                    try
                    {
                        string[] args = line.Split(delim, StringSplitOptions.RemoveEmptyEntries);

                        string str = args[0].Trim();
                        string command = str.ToLowerInvariant();
                        switch (command)
                        {
                            case "bar":
                                if (args.Length >= 2)
                                {
                                    bar = (short)(pollingRegion + short.Parse(args[1]));
                                }
                                break;

                            case "if":
                                // The forms are 'if reg op value command...' and 'if reg field op
                                // value command...'. The value is hex, with or without a 0x
                                // prefix.
                                if (args.Length >= 5)
                                {
                                    str = args[1].Trim();
                                    // operand is either a register name or the optional 'Field' keyword preceding
                                    // register part and field part. Use an offset to keep track.
                                    int offset = 0;
                                    string op = args[2].Trim().ToLowerInvariant();
                                    // The field form is recognised because args[2] is not an
                                    // operator, which EvaluateCondition signals by returning null.
                                    if (EvaluateCondition(0, op, 0) == null)
                                    {
                                        ++offset;
                                        op = args[2 + offset].Trim().ToLowerInvariant();
                                    }
                                    // Comparison values are always hex, so '10' means 16.
                                    long argument = long.Parse(Regex.Replace(args[3+offset].Trim(), "0x", "", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant), NumberStyles.HexNumber);
                                    long operand;
                                    if (offset == 0)
                                    {
                                        // operand comes from either a register or the PXI APM 
                                        if (Regex.IsMatch(str, "^0x", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant) == true)
                                        {
                                            // A 0x operand is read raw through the BAR0 session at
                                            // the current bar. A name is read as a register.
                                            int address = int.Parse(str.Substring(2), NumberStyles.HexNumber);
                                            operand = PxiSessionBAR0.In32(bar, address);
                                        }
                                        else
                                        {
                                            operand = ReadRegisterByName("*", str);
                                        }
                                    }
                                    else
                                    {
                                        // operand is a field of the named register BitField . . .
                                        operand = ReadField("*", str, args[2].Trim());
                                    }

                                    // evaluate the operator
                                    bool? cond = EvaluateCondition(operand, op, argument);
                                    if (cond == null)
                                    {
                                        throw new InternalApplicationException(string.Format("Unrecognized comparison op '{0}'", op));
                                    }
                                    if (cond == true)
                                    {
                                        // Finds the nested command after the fixed tokens by
                                        // adding the lengths of four tokens and four separators,
                                        // plus the field token in field form. For example, 'if
                                        // Ctrl = 1 Ctrl 0' gives 2+4+1+1+4 = 12, and searching
                                        // from 12 finds 'Ctrl 0'. The nested line runs as a script
                                        // of its own and starts again from the base bar.
                                        int skip = args[0].Length + args[1].Length + args[2].Length + args[3].Length + 4;
                                        if (offset > 0)
                                        {
                                            skip += args[4].Length + 1;
                                        }
                                        string command2 = line.Substring(line.IndexOf(args[4 + offset], skip, StringComparison.InvariantCultureIgnoreCase));
                                        results.Append(ExecuteRegisterScript(new MemoryStream(Encoding.ASCII.GetBytes(command2))));
                                    }
                                }
                                break;

                            case "read":
                                // 'read reg' or 'read 0xaddr' outputs 'name : 0xvalue'; 'read reg
                                // field' outputs 'reg.field : 0xvalue'.
                                if (args.Length == 2)
                                {
                                    str = args[1].Trim();
                                    if (Regex.IsMatch(str, "^0x", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant) == true)
                                    {
                                        int address = int.Parse(Regex.Replace(str, "0x", "", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant), NumberStyles.HexNumber);
                                        results.Append(string.Format("{0} : 0x{1:x}\r\n", str, PxiSessionBAR0.In32(bar, address)));
                                    }
                                    else
                                    {
                                        results.Append(string.Format("{0} : 0x{1:x}\r\n", str, ReadRegisterByName("*", str)));
                                    }
                                }
                                else if (args.Length >= 3)
                                {
                                    str = args[1].Trim();
                                    string f = args[2].Trim();
                                    results.Append(string.Format("{0}.{1} : 0x{2:x}\r\n", str, f, ReadField("*", str, f)));
                                }
                                break;

                            case "sleep":
                                if (args.Length >= 2)
                                {
                                    // The sleep time is decimal milliseconds, unlike register
                                    // values.
                                    Thread.Sleep(int.Parse(args[1].Trim()));
                                }
                                break;

                            case "refresh":
                                RegisterRefresh();
                                break;

                            default:
                                if (args.Length >= 2)
                                {
                                    // Two tokens write a register and three tokens write a field.
                                    // The value token is always hex, so 'Ctrl 10' writes 16.
                                    string v = args.Length == 2 ? args[1] : args[2];
                                    long value = long.Parse(Regex.Replace(v.Trim(), "0x", "", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant), NumberStyles.HexNumber);
                                    if (args.Length == 2)
                                    {
                                        // set new value the named register
                                        if (Regex.IsMatch(str, "^0x", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant) == true)
                                        {
                                            int address = int.Parse(Regex.Replace(str, "0x", "", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant), NumberStyles.HexNumber);
                                            // Raw addresses are written through the BAR0 session
                                            // at the current bar, bypassing register objects and
                                            // recording.
                                            PxiSessionBAR0.Out32(bar, address, (int)value);
                                        }
                                        else
                                        {
                                            WriteRegisterByName("*", str, value, false);
                                        }
                                    }
                                    else
                                    {
                                        // write to overlay register doen't involve API, the script should do refresh if needed
                                        WriteField("*", str, args[1].Trim(), value);
                                    }
                                }
                                break;
                        }
                    }
                    catch (Exception exc0)
                    {
                        mLogger.LogAppend(new LoggingEvent(LogLevel.Warning, string.Format("{0} in line '{1}'", exc0.Message, line)));
                    }
                }
                cmds.Close();
            }
            catch (Exception exc)
            {
                ErrorLog.AddError(new InternalApplicationException(string.Format("Error executing register script: {0}", exc.Message)));
            }
            finally
            {
                input.Close();
            }

            return results.ToString();
        }

        /// <summary>
        /// Evaluates left and right arguments using an operator.
        /// </summary>
        /// <param name="arg1">Left argument</param>
        /// <param name="op">Operator (=, &lt;&gt;, &lt;, &lt;=, &gt;, &gt;=) and allowed aliases.</param>
        /// <param name="arg2">Right argument</param>
        /// <returns>result of arg1 op arg2. Null if op is not one of the defined operators.</returns>
        private bool? EvaluateCondition(long arg1, string op, long arg2)
        {
            bool? cond = null;
            // Accepts both symbolic and two-letter forms. Any other string returns null, which
            // callers use to detect that a token is not an operator.
            switch (op)
            {
                case "eq":
                case "=":
                case "==":
                    cond = arg1 == arg2;
                    break;
                case "ne":
                case "<>":
                case "!=":
                    cond = arg1 != arg2;
                    break;
                case "lt":
                case "<":
                    cond = arg1 < arg2;
                    break;
                case "le":
                case "<=":
                    cond = arg1 <= arg2;
                    break;
                case "gt":
                case ">":
                    cond = arg1 > arg2;
                    break;
                case "ge":
                case ">=":
                    cond = arg1 >= arg2;
                    break;
            };

            return cond;
        }


    #region Monitoring
        /// <summary>
        /// Field used internally by this base class. When it reads non-zero, a thermal shutdown event is generated.
        /// Must have lifetime basically matching plugin instance.
        /// </summary>
        protected IBitField ThermalShutdownBitField { get; set; }

        /// <summary>
        /// Field used internally by this base class.
        /// Must have lifetime basically matching plugin instance.
        /// </summary>
        protected IBitField ThermalWarningBitField { get; set; }

        public virtual double MostRecentTemperature
        {
            get { return mMostRecentTemperature; }
            protected set { mMostRecentTemperature = value; }
        }

        /// <summary>
        /// With polling disabled nothing is read, and a NaN reading keeps the previous value. When
        /// the thermal shutdown field reads non-zero, ModulePowerDown is set and a ThermalShutdown
        /// hardware event is raised, again on every refresh while the field stays set.
        /// </summary>
        public virtual void RefreshMostRecentTemperature()
        {
            if (!this.GetBooleanValue("pollingenabled", true))
            {
                return;
            }

            double temperature = Temperature;
            if (!double.IsNaN(temperature))
            {
                this.MostRecentTemperature = temperature;
            }

            IBitField shutdownTempBitField = ThermalShutdownBitField;
            if (shutdownTempBitField != null && shutdownTempBitField.Read() != 0)
            {
                if (this.StatusEvents != null)
                {
                    this.StatusEvents.SetStatusEvent(CoreStatusEventEnum.ModulePowerDown);
                }

                this.OnHardwareEvent(this, new CoreHardwareEventArgs(CoreHardwareEventTypes.ThermalShutdown, "Thermal shutdown", true));
            }
        }
        #endregion // Monitoring

        public static int InstanceCount
        {
            get
            {
                // Checks every 50 ms for up to 200 rounds, about 10 seconds, and stops early once
                // every instance is disposed. The result is the number of instances still alive.
                for (int i = 0; i < 10000 && mDiagnosticInstanceCount > 0; i += 50)
                {
                    Thread.Sleep(50);
                }

                return mDiagnosticInstanceCount;
            }
        }

        private static readonly object mDiagnosticLock = new object();

        public virtual void InitializeSyncRef10()
        {
            throw new NotImplementedException("Calling InitializeSyncRef10() is not allowed when the module is a component of an instrument.  Call instrument InitializeSyncRef10().");
        }

        public ICalibrationVerification CalibrationVerification { get; protected set; }

        public virtual IPeerToPeerPort[] AvailablePeerToPeerPorts
        {
            get { return mPeerToPeerPorts; }
            protected set { mPeerToPeerPorts = value; }
        }

        public virtual IPeerToPeerPort SelectedPeerToPeerPort
        {
            get
            {
                // Peer-to-peer ports must exist before this property is used; otherwise
                // ErrorLog.ThrowException is called.
                if ((this.AvailablePeerToPeerPorts == null) || (this.AvailablePeerToPeerPorts.Length == 0))
                {
                    this.ErrorLog.ThrowException(new PropertyNotSupportedException("SelectedPeerToPeerPort property not supported"));
                }

                return mSelectedPeerToPeerPort;
            }

            set
            {
                if ((this.AvailablePeerToPeerPorts == null) || (this.AvailablePeerToPeerPorts.Length == 0))
                {
                    this.ErrorLog.ThrowException(new PropertyNotSupportedException("SelectedPeerToPeerPort property not supported"));
                }

                mSelectedPeerToPeerPort = value;
            }
        }

        public virtual IBackplane Backplane
        {
            get
            {
                // The backplane must be assigned from outside before it is read.
                if (mBackplane == null)
                {
                    this.ErrorLog.ThrowException(new InternalApplicationException("If an IBackplane reference is required, this should be assigned in the product InstrumentFactory"));
                }
                return mBackplane;
            }
            set
            {
                mBackplane = value;
            }
        }

        public IStreaming Streaming
        {
            get { return mStreaming; }
            protected set { mStreaming = value; }
        }

        /// <summary>
        /// Used by unit tests to generate test events.  Created for stream unit tests
        /// but should function for any unit test.
        /// </summary>
        /// <param name="args"></param>
        public void GenerateHardwareEvent(IHardwareEventArgs args)
        {
            this.OnHardwareEvent(this, args);
        }

        /// <summary>
        /// Times 250 reads and 250 write-backs of the same value, and subtracts the time of an
        /// empty stopwatch start and stop as overhead. Averages are appended in microseconds; for
        /// example, 0.0005 s of total read time with 0.00005 s of overhead gives r=1.8. A missing
        /// register appends nothing.
        /// </summary>
        protected void MeasureIoTiming(string groupName, string registerName, StringBuilder buffer)
        {
            IRegister reg = RegManager.FindRegister(groupName, registerName);
            if (reg != null)
            {
                const int numMeasure = 250;
                Stopwatch sw = new Stopwatch();

                double totalReadSec = 0.0d;
                double totalWriteSec = 0.0d;
                double totalOverheadSec = 0.0d;

                for (int i = 0; i < numMeasure; i++)
                {
                    sw.Restart();
                    int val = reg.Read32();
                    sw.Stop();
                    totalReadSec += sw.Elapsed.TotalSeconds;

                    sw.Restart();
                    reg.Write32(val);
                    sw.Stop();
                    totalWriteSec += sw.Elapsed.TotalSeconds;

                    sw.Restart();
                    sw.Stop();
                    totalOverheadSec += sw.Elapsed.TotalSeconds;
                }
                buffer.AppendFormat("{0}.{1} r={2:0.0} w={3:0.0} us, ", groupName, registerName,
                    1000000.0d * (totalReadSec - totalOverheadSec) / numMeasure,
                    1000000.0d * (totalWriteSec - totalOverheadSec) / numMeasure);
            }
        }

        #region IDisposable implementation
        /// <summary>
        /// Call Dispose to clean up the open sessions supplied to the constructor which is common fo the ICoreModule implementations.
        /// </summary>
        public void Dispose()
        {
            // Dispose(true) does the cleanup, and finalisation is suppressed.
            Dispose(true);
            System.GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            // Cleanup runs only once and only when disposing. mWasDisposed is set at the end in
            // either case.
            if (disposing && !mWasDisposed)
            {
                // clean up any connection to the eventmanager asis possible at this point and then delete the
                // CoreEvents reference.
                try
                {
                    // Interrupts are disabled, and pending event work is given up to 5 s to finish
                    // before helpers are disposed. Any failure here is ignored so that disposal
                    // continues.
                    this.DisableEventHandling();
                    if (this.CoreEvents != null)
                    {
                        // Wait for up to 5 seconds for event subscriptions to finish before disposing of them.
                        // If for some reason this subscription is not finish by that time then we will let the
                        // settings proceed with the Dispose.
                        this.CoreEvents.WaitForIdle(5000);
                    }
                    this.SetActive(false);
                }
                catch
                {
                }

                // Each helper is disposed and cleared only if it implements IDisposable; helpers
                // that do not are kept.
                IDisposable dispose = this.ABus as IDisposable;
                if (dispose != null)
                {
                    dispose.Dispose();
                    this.ABus = null;
                }

                dispose = this.TestManager as IDisposable;
                if (dispose != null)
                {
                    dispose.Dispose();
                    this.TestManager = null;
                }

                dispose = mStreaming as IDisposable;
                if (dispose != null)
                {
                    dispose.Dispose();
                    mStreaming = null;
                }

                dispose = mHardwareSimulation as IDisposable;
                if (dispose != null)
                {
                    dispose.Dispose();
                    mHardwareSimulation = null;
                }

                // Setting CoreEvents to null goes through its setter, which only tries to disable
                // interrupts once more.
                dispose = this.CoreEvents as IDisposable;
                if (dispose != null)
                {
                    dispose.Dispose();
                    this.CoreEvents = null;
                }

                dispose = this.RegManager as IDisposable;
                if (dispose != null)
                {
                    dispose.Dispose();
                    // Clearing RegManager also clears CommonReg.
                    this.RegManager = null;
                }

                // The error log is disposed and cleared here, so later steps cannot log errors.
                dispose = this.ErrorLog as IDisposable;
                if (dispose != null)
                {
                    dispose.Dispose();
                    this.ErrorLog = null;
                }

                // Make sure that we close the register driver so it doesn't lock up any ISession
                // objects that we are about to Dispose.
                if (this.RegDriver != null)
                {
                    this.RegDriver.Close();
                }

                // Sessions are disposed only after the register driver is closed. In simulation
                // the one shared session is disposed four times.
                foreach (var session in this.mPxiSessions)
                {
                    if (session != null)
                    {
                        session.Dispose();
                    }
                }

                // Release references
                this.mBoards = null;
                this.mPxiSessions = null;
                this.PxiSessionBAR0 = null;
                this.ApiSession = null;
                this.CalibrationVerification = null;
                this.FieldCalibrationManager = null;
                this.FileSystem = null;
                this.FileSystems = null;
                this.HardwareResources = null;
                this.LicenseProxy = null;
                this.RecordingDriver = null;
                this.RegDriver = null;
                this.SecureSettings = null;
                this.StatusEvents = null;
                this.TestManager = null;

                // The last live instance flushes the log to option LogFlushOnCloseTo when that
                // option is set. GetValue still works here because the property table is never
                // cleared.
                lock (mDiagnosticLock)
                {
                    mDiagnosticInstanceCount--;
                    string logFileName = this.GetValue("LogFlushOnCloseTo", string.Empty);
                    if (mDiagnosticInstanceCount == 0 && !string.IsNullOrEmpty(logFileName))
                    {
                        mLogger.Flush(logFileName);
                    }
                }
            }
            mWasDisposed = true;
        }
        #endregion
#endregion // abstract and public methods
    }
}
