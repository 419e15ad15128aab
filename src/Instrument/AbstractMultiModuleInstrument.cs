using Keysight.ModularInstruments.Core.Events;
using Keysight.ModularInstruments.Core.Module;
using Keysight.ModularInstruments.Core.Module.Capability;
using Keysight.ModularInstruments.Core.Status;
using Keysight.ModularInstruments.Core.Utility;
using Keysight.ModularInstruments.Core.Utility.Log;
using Keysight.ModularInstruments.InternalTest;
using Keysight.ModularInstruments.MultiInstrument;
using Keysight.ModularInstruments.PeerToPeer;
using Keysight.ModularInstruments.Streaming;
using System;
using System.Text;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;

namespace Keysight.ModularInstruments.Core.Instrument
{
    /// <summary>
    ///  An abstract design tool class to implement a MultiModuleInstrument which consists of multi
    ///  instruments .
    /// </summary>
    public abstract class AbstractMultiModuleInstrument : IMultiInstrument, IInstrument, IInstrumentService, IDisposable
    {
        #region Protected Members
        /// <summary>
        ///  implemented by sub-classes to initializing synchronization.
        /// </summary>
        public abstract void Initialize();
        #endregion

        #region Protected Members
        ///<summary>
        /// List holding all Instruments internally.</summary>
        protected List<IModule> mModules = new List<IModule>();

        /// <summary>List holding all Instruments internally.</summary>
        protected readonly List<IInstrument> mInstruments = new List<IInstrument>();

        /// <summary>Dictionary holding the Options respectively to the its module.</summary>
        protected readonly Dictionary<string, string> mOptions;

        /// <summary>Logger for this instrument.</summary>
        protected readonly ILogger mLogger = LogManager.RootLogger;

        /// <summary>Capability Group for Instrument.</summary>
        protected readonly CapabilityGroup mCapabilityGroup = new CapabilityGroup();
        #endregion

        #region Constructor

        /// <summary>
        /// Constructor. Creates a module but does not initialize the interface. refer to the derived functions.
        /// </summary>
        /// <param name="simulated"></param>
        /// <param name="options"></param>
        /// <param name="modules"></param>
        protected AbstractMultiModuleInstrument(bool simulated,
            Dictionary<string, string> options,
            IEnumerable<IModule> modules)
            : this(simulated, new CoreApiSession(), options, null, modules)
        {
        }

        /// <summary>
        /// Constructor. Creates a module but does not initialize the interface. refer to the derived functions.
        /// </summary>
        /// <param name="simulated"></param>
        /// <param name="apiSession"></param>
        /// <param name="options"></param>
        /// <param name="modules"></param>
        protected AbstractMultiModuleInstrument(bool simulated,
             IApiSession apiSession,
             Dictionary<string, string> options,
             IEnumerable<IModule> modules)
            : this(simulated, apiSession, options, null, modules)
        {
        }

        /// <summary>
        /// Constructor. Creates a multi module instrument but does not initialize the interface. refer to the derived functions.
        /// </summary>
        /// <param name="simulated"></param>
        /// <param name="apiSession"></param>
        /// <param name="options"></param>
        /// <param name="instruments"></param>
        /// <param name="modules"></param>
        protected AbstractMultiModuleInstrument(bool simulated,
                                                IApiSession apiSession,
                                                Dictionary<string, string> options,
                                                IEnumerable<IInstrument> instruments,
                                                IEnumerable<IModule> modules)
        {
            // Each instance takes the next id from the registry; the comparers below use this id
            // to break ties, so two modules with the same priority and model number still sort in
            // a fixed order.
            mUniqueId = InstrumentRegistry.NextInstanceId;
            IsSimulated = simulated;
            // A null options dictionary is replaced by an empty one, so SetValue, GetValue and
            // ErrorQuery can index mOptions without a null check.
            mOptions = (options != null) ? options : new Dictionary<string, string>();

            // The session's error log is used when it has one; otherwise this instrument gets its
            // own log, so ErrorLog is never null until Close disposes it.
            this.ErrorLog = apiSession.ErrorLog ?? new ErrorLog("Instrument");
            this.InstrumentService = this;
            StatusEvents = apiSession.StatusEvents;

            // Keep instruments, and also check for instrument modules
            // Sort instruments first.
            if (instruments == null)
            {
                // When no separate instrument list is passed, the modules themselves fill the
                // instrument list, and Close later closes each of them twice: once as an
                // instrument and once as a module.
                foreach (var instrument in modules)
                {
                    if (instrument != null)
                    {
                        mInstruments.Add(instrument);
                    }
                }
            }
            else
            {
                foreach (var instrument in instruments)
                {
                    if (instrument != null)
                    {
                        mInstruments.Add(instrument);
                    }
                }
            }
            // Instruments are ordered by priority, then by model number, then by unique id, which
            // sets the order in which Close shuts them down.
            mInstruments.Sort(CompareInstrumentPriorityAndModelNumber);

            foreach (IModule module in modules)
            {
                if (module != null)
                {
                    mModules.Add(module);
                }
            }
            // After this sort, mModules[0] is the module with the lowest priority value. It
            // becomes PrimaryModule, and the index form of GetModule counts from it.
            mModules.Sort(CompareModulePriorityAndModelNumber);

            // Update the error log of each module.
            foreach (var module in mModules)
            {
                // Hidden modules are not linked into this error log, so errors they report do not
                // reach ErrorQuery or Apply.
                if (!module.IsHidden)
                {
                    ICoreModule coreModule = module as ICoreModule;
                    if (coreModule != null)
                    {
                        this.ErrorLog.AddChild(coreModule.ErrorLog);
                    }
                }
            }

            // The session is stored last, after the logs and module lists are built.
            this.ApiSession = apiSession;
        }

        #endregion

        #region IInstrument Members

        /// <summary>
        /// Gets the Simulated setting.
        /// </summary>
        public virtual bool IsSimulated
        {
            get;
            set;
        }

        /// <summary>
        /// Gets the serial number of the instrument.
        /// </summary>
        public virtual string SerialNumber
        {
            get
            {
                // Cycle through all modules and collect the serial numbers
                var buffer = new StringBuilder();
                // Text output uses model-number order, not priority order. A sorted copy is made,
                // so mModules keeps its priority order.
                var modules = GetModulesSortedByModelNumber();
                foreach (var module in modules)
                {
                    if (!module.IsHidden)
                    {
                        buffer.Append(module.SerialNumber).Append(',');
                    }
                }

                // Drops the trailing comma, so "A,B," becomes "A,B". If every module is hidden,
                // the result is an empty string.
                if (buffer.Length > 0)
                    --buffer.Length;

                return buffer.ToString();
            }
        }

        /// <summary>
        /// Gets the options installed.
        /// </summary>
        /// <returns></returns>
        public virtual string Options
        {
            get
            {
                // Cycle through all modules and collect the options
                var buffer = new StringBuilder();
                var modules = GetModulesSortedByModelNumber();
                foreach (var module in modules)
                {
                    if (!module.IsHidden)
                    {
                        buffer.Append(module.Options).Append(',');
                    }
                }
                if (buffer.Length > 0)
                    --buffer.Length;
                return buffer.ToString();
            }
        }

        /// <summary>
        /// Gets the firmware revision.
        /// </summary>
        /// <returns></returns>
        public virtual string FirmwareRevision
        {
            get
            {
                // Cycle through all modules and collect the firmware revisions
                var buffer = new StringBuilder();
                var modules = GetModulesSortedByModelNumber();
                foreach (var module in modules)
                {
                    if (!module.IsHidden)
                    {
                        buffer.Append(module.FirmwareRevision).Append(',');
                    }
                }
                if (buffer.Length > 0)
                    --buffer.Length;
                return buffer.ToString();
            }
        }

        /// <summary>
        /// Gets the installed instrument description.
        /// </summary>
        public virtual string About
        {
            get
            {
                // Cycle through all modules and collect the descriptions
                var buffer = new StringBuilder();
                var modules = GetModulesSortedByModelNumber();
                foreach (var module in modules)
                {
                    // Here one failing module adds an error line in place of its description, and
                    // the other modules are still reported.
                    if ((module != null) && !module.IsHidden)
                    {
                        try
                        {
                            buffer.Append(module.About).Append('\n');
                        }
                        catch (Exception ex)
                        {
                            buffer.AppendFormat("Error retrieving information. {0}{1}", ex.Message, '\n');
                        }
                    }
                }
                // Removes the final '\n', which is either the one after the last description or
                // the one after the last error line.
                if (buffer.Length > 0)
                    --buffer.Length;
                return buffer.ToString();
            }
        }

        /// <summary>
        /// Property returns the capabilities of the instrument.
        /// </summary>
        public virtual string InstrumentCapability
        {
            get
            {
                return mCapabilityGroup.AsXml();
            }
        }

        /// <summary>
        /// Gets instrument defined identifications.
        /// </summary>
        public virtual string IdentificationInformation
        {
            get
            {
                var buffer = new StringBuilder();
                var modules = GetModulesSortedByModelNumber();
                foreach (var module in modules)
                {
                    if (!module.IsHidden)
                    {
                        buffer.Append(string.Format("{0} in slot {1}:", module.ModelNumber, module.Slot)).Append("\r\n");
                        buffer.Append(module.IdentificationInformation).Append("\r\n");
                    }
                }

                // Only the last character of the final "\r\n" is trimmed, so the text ends with
                // '\r'.
                if (buffer.Length > 0)
                    --buffer.Length;

                return buffer.ToString();
            }
        }

        public virtual void Close()
        {
            try
            {
                // The closing event is raised before anything is released, so handlers can still
                // reach the modules.
                OnHardwareEvent(this, new CoreHardwareEventArgs(CoreHardwareEventTypes.InstrumentClosing, "Instrument Closing"));
            }
            catch (Exception error)
            {
                // Parent instruments may be closed before child instrument, so add this protection.
                if (this.ErrorLog != null)
                    this.ErrorLog.AddError(error);
            }

            // Let instrument close before to allow it to use/release modules resources
            foreach (var instrument in mInstruments)
            {
                // Instruments are closed before modules so they can still use or release module
                // resources. Each failure is logged and the loop goes on.
                try
                {
                    if (instrument != null)
                        instrument.Close();
                }
                catch (Exception error)
                {
                    // Parent instruments may be closed before child instrument, so add this protection.
                    if (this.ErrorLog != null)
                        this.ErrorLog.AddError(error);
                }
            }

            // Cycle through all modules and close them
            foreach (var module in mModules)
            {
                try
                {
                    if (module != null)
                        module.Close();
                }
                catch (Exception error)
                {
                    // Parent instruments may be closed before child instrument, so add this protection.
                    if (this.ErrorLog != null)
                        this.ErrorLog.AddError(error);
                }
            }

            // Both lists are emptied. After Close, PrimaryModule and an index lookup in GetModule
            // have no modules to return, and Dispose has nothing left to dispose.
            mModules.Clear();
            mInstruments.Clear();

            // The log is disposed and set to null here. Members that call ErrorLog (GetModule on a
            // bad name, ErrorQuery, Apply) need a log and must not run after Close.
            if (this.ErrorLog is IDisposable)
            {
                ((IDisposable)this.ErrorLog).Dispose();
                this.ErrorLog = null;
            }
        }

        public int UniqueId
        {
            get
            {
                return mUniqueId;
            }
        }

        public bool IsIdentifyEnabled
        {
            get
            {
                // all instrument modules share the same setting; so just get the first
                foreach (IModule module in this.mModules)
                {
                    // The getter reads the first visible module in priority order and returns
                    // false when no module is visible.
                    if (module != null)
                    {
                        if (!module.IsHidden)
                            return module.IsIdentifyEnabled;
                    }
                }

                return false;
            }
            set
            {
                // Set this instruments...
                foreach (IModule module in this.mModules)
                {
                    // The setter writes every module, hidden ones included, so all modules share
                    // one setting.
                    if (module != null)
                        module.IsIdentifyEnabled = value;
                }
            }
        }

        #endregion

        #region IMultiInstrument Members

        /// <summary>
        /// Gets the installed Modules
        /// </summary>
        /// <returns>Comma delimited list of module tokens.</returns>
        public virtual string GetModules()
        {
            var buffer = new StringBuilder();

            var modules = GetModulesSortedByModelNumber();

            // Cycle through all modules and collect the model numbers
            foreach (var module in modules)
            {
                if (!module.IsHidden)
                {
                    // Simulated modules are listed only when the instrument itself is simulated.
                    if (IsSimulated || !module.IsSimulated)
                    {
                        // It is OK to give an instance of 0 as "" because GetModulebyName uses instance 0 as the default (canonical alias)
                        // and querying it back will get the existing module.
                        string name = module.InstanceId <= 0 ? module.ModelNumber : string.Format("{0}-{1}", module.ModelNumber, module.InstanceId + 1);
                        // Instance ids start at 0 here, but the names start at 1. Id 0 gives the
                        // bare model number, and id 1 gives "<model>-2". GetModule turns "-2" back
                        // into id 1.
                        buffer.Append(name).Append(',');
                    }
                }
            }
            // The trailing comma is dropped only when one was appended. With no listed modules,
            // the result is an empty string.
            if (buffer.Length > 0 && buffer[buffer.Length - 1] == ',')
                buffer.Length -= 1;
            return buffer.ToString();
        }

        /// <summary>
        /// Obtains the primary module in the chassis.
        /// </summary>
        /// <value>IModule object representing primary instrument module.</value>
        public virtual IModule PrimaryModule
        {
            get
            {
                // This is the first module in priority order. An empty list makes the indexer
                // throw ArgumentOutOfRangeException.
                return mModules[0];
            }
        }

        /// <summary>
        /// Obtains the module in the chassis with the the specified name or index.
        /// </summary>
        /// <param name="name">Canonical name or index.</param>
        /// <returns>IModule object representing the requested instrument module.</returns>
        public virtual IModule GetModule(string name)
        {
            // A null or empty name selects PrimaryModule.
            if (string.IsNullOrEmpty(name))
            {
                // return the first module; typically, there's just one module
                return PrimaryModule;
            }

            // Be case-resilient for searching since the module is already in our possession
            foreach (var mod in mModules)
            {
                // First lookup: a bare model number matches only instance 0, ignoring case.
                if (mod.InstanceId == 0 && name.Equals(mod.ModelNumber, StringComparison.InvariantCultureIgnoreCase))
                {
                    return mod;
                }
            }

            // Determine if the module name supports a different instance of a module
            var tokens = name.Split(new char[] { '-' }, StringSplitOptions.RemoveEmptyEntries);
            // Second lookup: "<model>-<n>" selects instance id n-1. For example, "X-3" finds the
            // module with InstanceId 2.
            if (tokens.Length > 1)
            {
                // Get the token base
                string modelNumber = tokens[0];
                // The names are 1-based, so this starts at 1 before parsing.
                int instance = 1;

                // Get the instance number
                if ((tokens.Length > 2) || (!int.TryParse(tokens[1], out instance)))
                    ErrorLog.ThrowException(new InvalidParameterException(string.Format("Invalid channel identifier '{0}'", name)));

                var instanceId = instance - 1;
                // Find this module
                foreach (var mod in mModules)
                {
                    if ((instanceId == mod.InstanceId) && modelNumber.Equals(mod.ModelNumber, StringComparison.InvariantCultureIgnoreCase))
                        return mod;
                }
            }

            // Interpret the passed in name as an index
            int index;
            // Third lookup: a plain integer is a 0-based index into the priority-ordered list.
            // "-1" splits to the single token "1", gets here as -1, and throws as out of range.
            if (int.TryParse(name, out index))
            {
                // The range is 0..Count-1. With no modules, the message reads "(0..-1)".
                if ((index < 0) || (index >= mModules.Count))
                    ErrorLog.ThrowException(new InvalidParameterException(string.Format("Module index ({0}) out of range (0..{1})", index, mModules.Count - 1)));

                return mModules[index];
            }
            else
            {
                // Try to find the module by the interface name listed in its capabilities.
                var capabilityToken = "<Interface>" + name + "</Interface>";
                foreach (var mod in mModules)
                {
                    var capability = mod.InstrumentCapability;
                    if (capability.IndexOf(capabilityToken, StringComparison.InvariantCultureIgnoreCase) >= 0)
                        return mod;
                }
            }

            // No match by model, instance, index or interface gives null rather than an exception.
            return null;
        }

        /// <summary>
        /// Gets IModuleService object from instrument module corresponding to the specified name.
        /// </summary>
        /// <param name="name">Canonical name or index.</param>
        /// <returns>IModuleService object representing the requested instrument module.</returns>
        public virtual IModuleService GetModuleService(string name)
        {
            var module = GetModule(name);
            // Null is returned when GetModule finds nothing.
            if (module != null)
                return module.Service;
            return null;
        }

        /// <summary>
        /// Stub implementation. Gets an IInstrument object corresponding to the specified name.
        /// </summary>
        /// <param name="name">Canonical name or index.</param>
        /// <returns>IInstrument object representing the requested instrument.</returns>
        public virtual IInstrument GetInstrument(string name)
        {
            // Each module doubles as an instrument, so names resolve exactly as in GetModule.
            return GetModule(name);
        }

        #endregion

        #region ICoreInstrument Members

        /// <summary>
        /// Gets or sets the extensible instrument interface.
        /// </summary>
        /// <value>IInstrumentEx object allowing sophistic access to instrument.</value>
        public virtual IInstrumentEx InstrumentEx { get; protected set; }

        /// <summary>
        /// Gets or sets instrument's service interface which provides absctract instument implementation with access to external utilities.
        /// </summary>
        public virtual IInstrumentService InstrumentService { get; protected set; }

        /// <summary>Property object for holding a reference to a LiveSfp assembly.</summary>
        public object LiveSfp
        {
            get;
            set;
        }

        /// <summary>
        /// Perform hardware reset on the instrument module and brings module to a rest state.
        /// </summary>
        public virtual void InitializeSystem()
        {
            //Platform.Instrument module doesn't support InitializeSystem method.
        }

        /// <summary>
        /// Gets first entry from the instrument error queue.
        /// </summary>
        /// <param name="code">Error code returned from instrument.</param>
        /// <param name="message">Error text returned from instrument.</param>
        public virtual void ErrorQuery(out int code, out string message)
        {
            // This reads the first entry at Info priority or above without throwing it.
            var item = ErrorLog.GetFirstItem(ErrorPriorities.Info);
            if (item == null)
            {
                // An empty queue reports code 0 with the text "No error.".
                code = 0;
                message = "No error.";
            }
            else
            {
                code = item.ErrorCode;
                message = item.Message;
                // The stack trace is added only when the "StackTrace" option parses as true.
                if (mOptions.ContainsKey("StackTrace") && Support.ParseBoolean(mOptions["StackTrace"]))
                {
                    // Add the stack trace...
                    if (item.Exception != null)
                    {
                        // Get the first/deepest exception...
                        Exception ex = item.Exception;
                        // The stack trace comes from the innermost exception, which is where the
                        // failure started.
                        while (ex.InnerException != null)
                            ex = ex.InnerException;

                        if (ex.StackTrace != null)
                        {
                            // Add the stack trace...
                            message = string.Format("{0}\n{1}", message, ex.StackTrace);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Read concatenated self-test log from each module.
        /// </summary>
        /// <returns></returns>
        public virtual string SelfTestLog
        {
            get
            {
                // Cycle through all modules 
                var buffer = new StringBuilder();
                var modules = GetModulesSortedByModelNumber();
                foreach (var module in modules)
                {
                    if (!module.IsHidden)
                    {
                        string bufferIn = module.SelfTestLog;
                        if (!String.IsNullOrEmpty(bufferIn))
                        {
                            // Strip off driver header/footer. Finds '\n' to get past "LogOn" command in header.
                            int index = buffer.Length == 0 ? 0 : bufferIn.IndexOf("\n", StringComparison.InvariantCultureIgnoreCase);
                            buffer.Append(bufferIn.Substring((index <= 0) ? 0 : index + 1));
                            // Each module's log ends with "\r\n", including the last one.
                            buffer.Append("\r\n");
                        }
                    }
                }
                return buffer.ToString();
            }
        }

        /// <summary>
        /// Gets the contents of an instrument log.
        /// </summary>
        /// <param name="selector">SelfTest: gets the self-test log
        /// Register: gets the contents of the register log</param>
        /// <returns>instrument log</returns>
        public virtual string GetLogFile(string selector)
        {
            // Selector matching ignores case. Any selector other than SelfTest or Register throws
            // NotImplementedException.
            if (selector.Equals("SelfTest", StringComparison.InvariantCultureIgnoreCase))
            {
                return SelfTestLog;
            }
            if (selector.Equals("Register", StringComparison.InvariantCultureIgnoreCase))
            {
                var stream = new MemoryStream();
                // The logger contents are flushed into memory and decoded as ASCII, so characters
                // outside ASCII come back as '?'.
                mLogger.Flush(stream);                
                return new ASCIIEncoding().GetString(stream.ToArray());
            }

            throw new NotImplementedException(string.Format("GetLogFile(): Unhandled case Selector == '{0}'", selector));
        }

        /// <summary>
        /// Gets or sets Test Manager for the instrument Module.
        /// </summary>
        public ITestManager TestManager { get; set; }

        /// <summary>
        /// Initiate instrument selftest.
        /// </summary>
        /// <param name="testResults">results of selftest</param>       
        public virtual void SelfTest(ITestResults testResults)
        {
            // This overload always throws. Multi-module self-test goes through SelfTest(out int,
            // out string).
            throw new PropertyNotSupportedException("Call the SelfTest( out int code, out string message ) signature for a multi-module instrument.");
        }

        /// <summary>
        /// Gets instrument defined temperature.
        /// </summary>
        public virtual double Temperature
        {
            get
            {
                // Modular instrument won't have temperature and so just return 0.0
                return 0.0;
            }
        }

        /// <summary>Gets instrument's unique seed string.</summary>
        public virtual string AuthorizationSeed {
            get;
            protected set;
        }

        /// <summary>
        /// Sets whether customer writing to calibration items stored in EEPROM is allowed. Does nothing here; derived classes may implement it.
        /// </summary>
        public virtual void SetExtendedLimitsEnabled(bool value, string authorization)
        {
        }

        #endregion

        #region IInstrumentService Members

        /// <summary>
        /// Sets an option value.
        /// </summary>
        /// <param name="key">Option name.</param>
        /// <param name="value">Option value.</param>
        public virtual void SetValue(string key, string value)
        {
            // This adds the key or overwrites its value. Values set here affect later reads such
            // as the StackTrace check in ErrorQuery.
            mOptions[key] = value;
        }

        /// <summary>
        /// Gets an option value, or an empty string if the option is not set.
        /// </summary>
        /// <param name="key">Option name.</param>
        /// <returns>Option value.</returns>
        public virtual string GetValue(string key)
        {
            // A missing key and a key stored with an empty value both return an empty string here.
            if (mOptions.ContainsKey(key))
                return mOptions[key];
            return string.Empty;
        }

        /// <summary>
        /// Gets an option value, or the given default if the option is not set.
        /// </summary>
        /// <param name="key">Option name.</param>
        /// <param name="defaultValue">Value returned when the option is not set.</param>
        /// <returns>Option value.</returns>
        public virtual string GetValue(string key, string defaultValue)
        {
            string value = GetValue(key);
            // A key that is present returns its stored value even when that value is empty. The
            // default is used only when the key is absent.
            if (!string.IsNullOrEmpty(value) || mOptions.ContainsKey(key))
                return value;
            return defaultValue;
        }

        /// <summary>
        /// Gets an option value as boolean; accepts true/false or an integer.
        /// </summary>
        /// <param name="key">Option name.</param>
        /// <param name="defaultValue">Value returned when the option cannot be parsed.</param>
        /// <returns>Option value.</returns>
        public bool GetBooleanValue(string key, bool defaultValue)
        {
            try
            {
                string value = GetValue(key);
                bool flag;
                // "true" and "false" parse in any case. An integer maps to number != 0, so "2"
                // gives true and "0" gives false. Any other text, such as "yes", gives the
                // default.
                if (bool.TryParse(value, out flag))
                    return flag;
                int number;
                if (int.TryParse(value, out number))
                    return number != 0;
            }
            catch
            {
                // Fall back to the default value.
            }
            return defaultValue;
        }

        /// <summary>
        /// Gets the API session of the instrument.
        /// </summary>
        public IApiSession ApiSession
        {
            get;
            protected set;
        }

        /// <summary>
        /// Gets the error log of the instrument.
        /// </summary>
        public IErrorLog ErrorLog
        {
            get;
            protected set;
        }

        #endregion

        #region Helper Members

        /// <summary>
        /// Get modules sorted according to their model numbers.
        /// </summary>
        /// <returns>Sorted module array.</returns>
        protected List<IModule> GetModulesSortedByModelNumber()
        {
            // Sort names in module list
            List<IModule> mods = new List<IModule>(mModules);
            // Ties on model number are broken by unique id, so repeated calls list modules in the
            // same order.
            mods.Sort(CompareModuleModelNumber);
            return mods;
        }

        /// <summary>
        /// subclasses can override this function to supply instrument module priorities. Used to sorting instrument modules.
        /// </summary>
        /// <param name="module"></param>
        /// <returns></returns>
        protected virtual int GetPriority(IModule module)
        {
            return 0;
        }

        /// <summary>
        /// module comparer for the sorting module list.
        /// </summary>
        /// <param name="one"></param>
        /// <param name="two"></param>
        /// <returns></returns>
        protected int CompareModulePriorityAndModelNumber(IModule one, IModule two)
        {
            try
            {
                // A lower priority value sorts first. Ties fall to the case-insensitive model
                // number, then to the unique id.
                int difference = GetPriority(one).CompareTo(GetPriority(two));
                if (difference == 0)
                    difference = string.Compare(one.ModelNumber, two.ModelNumber, StringComparison.OrdinalIgnoreCase);
                // The unique id makes two distinct modules never compare as equal.
                return difference != 0 ? difference : one.UniqueId.CompareTo(two.UniqueId);
            }
            catch (Exception)
            {
                // Any exception, such as a null module, compares as equal, so sorting goes on
                // instead of failing.
                return 0;
            }
        }

        /// <summary>
        /// module comparer for the sorting module list.
        /// </summary>
        /// <param name="one"></param>
        /// <param name="two"></param>
        /// <returns></returns>
        protected static int CompareModuleModelNumber(IModule one, IModule two)
        {
            try
            {
                // This comparer ignores priority. It is used only for display order.
                int name = string.Compare(one.ModelNumber, two.ModelNumber, StringComparison.OrdinalIgnoreCase);
                return name != 0 ? name : one.UniqueId.CompareTo(two.UniqueId);
            }
            catch (Exception)
            {
                return 0;
            }
        }

        /// <summary>
        /// subclasses can override this function to supply instrument priorities. Used to sorting instruments.
        /// </summary>
        /// <param name="instrument"></param>
        /// <returns></returns>
        protected virtual int GetPriority(IInstrument instrument)
        {
            return 0;
        }

        /// <summary>
        /// instrument comparer for the sorting instrument list.
        /// </summary>
        /// <param name="one"></param>
        /// <param name="two"></param>
        /// <returns></returns>
        protected int CompareInstrumentPriorityAndModelNumber(IInstrument one, IInstrument two)
        {
            try
            {
                int difference = GetPriority(one).CompareTo(GetPriority(two));
                if (difference == 0)
                    difference = string.Compare(one.ModelNumber, two.ModelNumber, StringComparison.OrdinalIgnoreCase);
                return difference != 0 ? difference : one.UniqueId.CompareTo(two.UniqueId);
            }
            catch (Exception)
            {
                return 0;
            }
        }

        /// <summary>
        /// Creates CoreStatusEvent instance by default, subclasses can override this function to
        /// create customized report class.
        /// </summary>
        /// <returns></returns>
        public virtual IStatusEvents CreateStatusEvents()
        {
            return new CoreStatusEvents();
        }
        #endregion

        #region HardwareEvent Members
        public event HardwareEventHandler HardwareEvent;

        /// <summary>
        /// Callback Function provides a way for customers to take advance on instrument events.
        /// </summary>
        /// <param name="instrument"></param>
        /// <param name="args"></param>
        public virtual void HardwareEventHandler(IInstrument instrument, IHardwareEventArgs args)
        {
            //Intended to be overridden by sub-classes
        }

        /// <summary>
        /// insert the event with priority and raise the event
        /// </summary>
        protected virtual void OnHardwareEvent(IInstrument instrument, IHardwareEventArgs args)
        {
            //raise the event
            if (HardwareEvent != null)
            {
                try
                {
                    // An exception from a handler is logged and not rethrown, so one bad
                    // subscriber cannot stop Close or the caller.
                    HardwareEvent(instrument, args);
                }
                catch (Exception ex)
                {
                    ErrorLog.AddError(ex);
                }
            }
        }
        
        #endregion HardwareEvent Members

        #region ICalibrationVerification Members

        /// <summary>
        /// Calls SyncRef10 initialization. The derived class like MMD/AWG should override this function to implement the PER feature.
        /// </summary>
        public virtual void InitializeSyncRef10()
        {
            throw new NotImplementedException("The Multi-Module Instrument hasn't implemented SyncRef10 Initialization.");
        }

        /// <summary>
        /// Gets the calibration verification service object. The derived class should update this service.
        /// </summary>
        public ICalibrationVerification CalibrationVerification
        {
            get;
            protected set;
        }
        #endregion ICalibrationVerification Members

        #region IPeerToPeer Members

        /// <summary>
        /// Gets an array containing all of the peer-to-peer ports that are available on the device.
        /// </summary>
        public virtual IPeerToPeerPort[] AvailablePeerToPeerPorts
        {
            get
            {
                return new IPeerToPeerPort[0];
            }
        }

        /// <summary>
        /// Gets or sets  the object represeting the port that is currently being used by the device.
        /// </summary>
        public virtual IPeerToPeerPort SelectedPeerToPeerPort
        {
            get
            {
                // ThrowException throws, so the return below is only there for the compiler.
                ErrorLog.ThrowException(new PropertyNotSupportedException("SelectedPeerToPeerPort property not supported"));
                return null;
            }
            set
            {
                ErrorLog.ThrowException(new PropertyNotSupportedException("SelectedPeerToPeerPort property not supported"));
            }
        }

        #endregion IPeerToPeer Members

        #region IStreaming Members

        /// <summary>
        /// Gets or sets a streaming object which contains configuration information necessary to communicate streamed data.
        /// </summary>
        /// <exception cref="PropertyNotSupportedException">Property not supported</exception>
        public virtual IStreaming Streaming
        {
            get
            {
                throw new PropertyNotSupportedException("Streaming property not supported");
            }
            set
            {
                throw new PropertyNotSupportedException("Streaming property not supported");
            }
        }

        #endregion IStreaming Members

        #region IBackplane Members

        /// <summary>
        /// Gets and sets an object backplane that defines how modules communicate within a chassis.
        /// </summary>
        /// <exception cref="PropertyNotSupportedException">Property not supported</exception>
        public virtual IBackplane Backplane
        {
            get
            {
                throw new PropertyNotSupportedException("Backplane property not supported");
            }
            set
            {
                throw new PropertyNotSupportedException("Backplane property not supported");
            }
        }

        #endregion IBackplane Members

        #region Fpga Force Programming
        /// <summary>
        /// Invokes firmware update and fpga reconfiguration on instrument modules.
        /// </summary>
        /// <param name="WaitForUpdate">Waits for IO availability by blocking if set to TRUE. Returns update status immediately if set to FALSE.</param>
        /// <returns>the fpga firmware update status</returns>
        public virtual FpgaUpdateStatusEnum FirmwareUpdate(bool WaitForUpdate)
        {
            throw new NotImplementedException("FirmwareUpdate");
        }

        /// <summary>
        /// Blocks until firmware update and fpga reconfiguration is complete.
        /// </summary>
        /// <param name="TimeoutMilliseconds">Timeout in milliseconds. 0 means no wait and -1 means wait infinitely.</param>
        /// <param name="Progress">the firmware update progress in percent</param>
        /// <returns>Firmware update status. If timeout occurs, the status returned is Working.</returns>
        public virtual FpgaUpdateStatusEnum WaitForFirmwareUpdateComplete(Int32 TimeoutMilliseconds, out Int32 Progress)
        {
            throw new NotImplementedException("WaitForFirmwareUpdateComplete");
        }
        #endregion

        /// <summary>
        /// Causes a component to firmware use this method to trigger an event.
        /// </summary>
        /// <param name="args"></param>
        public void GenerateHardwareEvent(IHardwareEventArgs args)
        {
            // The event is raised with a null instrument as sender.
            OnHardwareEvent(null, args);
        }

        #region IDisposable Members

        /// <summary>
        /// Dispose
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            // Cleanup is done here, so the runtime does not need to run a finalizer for this
            // object.
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Dispose
        /// </summary>
        /// <param name="disposing"></param>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                // The mDisposed flag makes a second Dispose call do nothing. Modules are disposed
                // only on the explicit path. If Close ran first, the list is already empty.
                if (!mDisposed)
                {
                    foreach (var module in mModules)
                    {
                        IDisposable disposable = module as IDisposable;
                        if (disposable != null)
                            disposable.Dispose();
                    }
                }
            }
            // Note disposing has been done.
            mDisposed = true;
        }

        public abstract string ModelNumber
        {
            get;
        }

        /// <summary>
        /// Aborts all owned modules processing.
        /// </summary>
        public virtual void Abort()
        {
            // We do not need to catch Abort() on base interface. Child classes should do the job.
        }
        /// <summary>
        /// Reset the instrument
        /// </summary>
        public abstract void Reset();

        /// <summary>
        /// Reset all properties to the state before the session is opened.
        /// </summary>
        public abstract void ResetProperties();

        /// <summary>
        /// Perform the required tasks that need to be done by the driver before the Apply API is called.
        /// </summary>
        public abstract void PrepareForApply();

        /// <summary>
        /// Apply any property settings that have been made since the last time Apply was called, or since Reset, or since the time the session was opened.
        /// </summary>
        public abstract void Apply();

        /// <summary>
        /// Force the session to apply any pending property settings.
        /// </summary>
        /// <param name="ForceApply"></param>
        public virtual void Apply(bool ForceApply)
        {
            // Clear error queue...
            ErrorLog.ThrowFirstItem(ErrorPriorities.Info);
            try
            {
                // Cycle through all modules...
                foreach (var module in mModules)
                {
                    // Modules that implement ICoreSettings get the force flag. All other modules
                    // fall back to their plain Apply.
                    ICoreSettings settings = module as ICoreSettings;
                    if (settings != null)
                    {
                        settings.Apply(ForceApply);
                    }
                    else
                    {
                        // Call module's Apply method
                        module.Apply();
                    }
                }
                // Again, raise the error if any...
                ErrorLog.ThrowFirstItem(ErrorPriorities.Info);
            }
            catch (System.Runtime.InteropServices.COMException)
            {
                // COM exceptions are rethrown unchanged, keeping their HRESULT.
                throw;
            }
            catch (Exception error)
            {
                // Every other exception is wrapped, and only its message is kept. The original
                // type and stack trace are not passed on.
                throw new InternalApplicationException(error.Message);
            }
        }

        /// <summary>
        /// Validate all properties value
        /// </summary>
        public abstract void Validate();

        /// <summary>
        /// Method is used to perform self test on Instrument.
        /// </summary>
        /// <param name="code">error Code to be retuned</param>
        /// <param name="message">Error Message to be send</param>
        public abstract void SelfTest(out int code, out string message);

        /// <summary>
        /// AbstractMultiModuleInstrument.NeedValidate
        /// </summary>
        public abstract bool NeedValidate
        {
            get;
        }
        #endregion

        #region Private Properties

        private readonly int mUniqueId;

        /// <summary>
        /// Status events of the instrument.
        /// </summary>
        public virtual IStatusEvents StatusEvents { get; private set; }

        /// <summary>
        /// Indicates the instrument has been disposed.
        /// </summary>
        private bool mDisposed = false;

        #endregion

    }
}
