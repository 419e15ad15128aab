/*
 * Builds the shared setup for instrument factories. InitializeFactory parses a key=value option
 * string, separated by commas or spaces, into a case-insensitive map, then applies the logging,
 * write-delay and stack-trace settings it holds; the Get*Option helpers read that map afterwards.
 * Derived factories implement Create and use the helpers here for several jobs: enumerating VISA
 * backplanes into a map keyed by chassis number, picking the backplane for a session, opening a
 * local or socket VISA session, and turning creation failures into the exception to throw.
 * InitializeFactory must run before SetOptionDefault; the other getters return their defaults
 * until then.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;
using Keysight.ModularInstruments.Core.Chassis;
using Keysight.ModularInstruments.Core.Module;
using Keysight.ModularInstruments.Core.Utility;
using Keysight.ModularInstruments.Core.Utility.Log;
using Keysight.ModularInstruments.Common.IO;

namespace Keysight.ModularInstruments.Core.Instrument
{
    public abstract class AbstractInstrumentFactory : IInstrumentFactory
    {
        /// <summary>
        /// Option values, keyed without regard to case. InitializeFactory fills this map, and it
        /// stays null until that method runs.
        /// </summary>
        protected Dictionary<string, string> mOptionMap;
        protected ILogger mLogger;
        /// <summary>
        /// Set from the StackTrace option. When true, ProcessCreateException returns the message
        /// and stack trace inside a COMException.
        /// </summary>
        protected bool mShowStackTrace;

        /// <summary>
        /// Used by CreateChassisBackplanes when the Timeout option is missing or does not parse.
        /// </summary>
        protected const int DEFAULT_TIMEOUT_MS = 10000;

        public abstract IInstrument Create(string Resource, bool Simulated, string Options);

        /// <summary>
        /// Looks the id up in the registry and logs, at Info level, either the type name of the
        /// result or the word null.
        /// </summary>
        public IInstrument Find(int UniqueId)
        {
            var instrument = InstrumentRegistry.GetInstrument(UniqueId);
            LogManager.RootLogger.LogAppend(new LoggingEvent(LogLevel.Info, String.Format("Find({0}) returned {1}", UniqueId, (instrument == null) ? "null" : instrument.GetType().Name)));
            return instrument;
        }

        protected void InitializeFactory(string options)
        {
            // Each call builds a fresh map, so options from an earlier initialization do not carry
            // over.
            mOptionMap = new Dictionary<string, string>(StringComparer.InvariantCultureIgnoreCase);
            var optionSeps = new[] { ',', ' ' };
            var valueSeps = new[] { '=' };

            try
            {
                // Spaces around '=' are removed first, so 'Timeout = 500' survives the split on
                // spaces as one token. For example, 'LogLevel = Debug,
                // UdpAppenderOptions=Port=5000' gives LogLevel 'Debug' and UdpAppenderOptions
                // 'Port=5000'. A null options string makes Regex.Replace throw; the empty catch
                // absorbs that and the map stays empty.
                foreach (var o in Regex.Replace(options, " *= *", "=").Split(optionSeps, StringSplitOptions.RemoveEmptyEntries))
                {
                    var p = o.Split(valueSeps);
                    // Tokens without '=' are dropped. If a key appears twice, its last value is
                    // kept.
                    if (p.Length > 1)
                    {
                        var sb = new StringBuilder(p[1]);
                        // Joins any further '=' pieces back together so that values containing '='
                        // stay whole.
                        for (var i = 2; i < p.Length; i++)
                            sb.Append("=").Append(p[i]);
                        mOptionMap[p[0]] = sb.ToString();
                    }
                }
            }
            catch (Exception) { }

            // Every setting from here on is read from the map built above.
            mShowStackTrace = GetBooleanOption("StackTrace", false);

            var writeDelay = GetNumericOption("WriteDelay", 0);
            // Assigned through the type names, so one delay value applies to both register-driver
            // types. A missing or unparsable WriteDelay gives 0.
            PCIeRegDriver.WriteDelay = writeDelay;
            MemoryMapRegDriver.WriteDelay = writeDelay;

            mLogger = LogManager.RootLogger;
            // History takes precedence over LogEnabled. Each one picks one of two fixed levels
            // according to its boolean value, and with neither option present the level is Info.
            if (mOptionMap.ContainsKey("History"))
                mLogger.LoggingLevel = (LogLevel)(Support.ParseBoolean(mOptionMap["History"]) ? 30 : 1000);
            else if (mOptionMap.ContainsKey("LogEnabled"))
                mLogger.LoggingLevel = (LogLevel)(Support.ParseBoolean(mOptionMap["LogEnabled"]) ? 30 : 1000);
            else
                mLogger.LoggingLevel = LogLevel.Info;

            LogLevel level;
            // An explicit LogLevel overrides the level chosen above if Enum.TryParse accepts it
            // (case is ignored). A name that does not parse leaves the earlier level in place.
            if (mOptionMap.ContainsKey("LogLevel") && Enum.TryParse(mOptionMap["LogLevel"], true, out level))
                mLogger.LoggingLevel = level;

            IAppender appender;
            // The UDP appender is created only if no appender with that name is already
            // registered, so repeated initializations do not add a second one.
            if (mOptionMap.ContainsKey("UdpAppender") && Support.ParseBoolean(mOptionMap["UdpAppender"]) && !LogManager.TryFindAppender("UdpAppender", out appender))
            {
                // The appender is described as a single configuration line with UdpAppenderOptions
                // appended verbatim. It is attached to the root logger only if creating it
                // actually registered it.
                LoggerFactory.CreateLoggers(new StringReader(String.Format("Appender;Name=UdpAppender;Class=Keysight.ModularInstruments.Core.Utility.Log.Appenders.UdpAppender;Layout=root-appender-reglayout;{0}\n", (mOptionMap.ContainsKey("UdpAppenderOptions")) ? mOptionMap["UdpAppenderOptions"] : string.Empty)));
                if (LogManager.TryFindAppender("UdpAppender", out appender))
                    mLogger.AddAppender(appender);
            }

            // Only logs a warning; nothing else changes when the helper reports failure.
            if (GetBooleanOption("UseLegacyV2RuntimeActivationPolicy", false) && !RuntimePolicyHelper.LegacyV2RuntimeEnabledSuccessfully)
                mLogger.LogAppend(new LoggingEvent(LogLevel.Warning, "Failed to set LegacyV2RuntimeActivationPolicy"));
        }

        /// <summary>
        /// Logs the message and stack trace at Fatal, then chooses what the caller should throw.
        /// With StackTrace on, the result is a new COMException holding both texts; it keeps the
        /// original COM error code, or uses a fixed code for other exception types. Otherwise an
        /// original COMException is returned unchanged and any other exception is wrapped in
        /// HardwareInitializationException.
        /// </summary>
        protected Exception ProcessCreateException(Exception ex)
        {
            var cex = ex as COMException;
            LogManager.RootLogger.LogAppend(new LoggingEvent(LogLevel.Fatal, ex.Message));
            LogManager.RootLogger.LogAppend(new LoggingEvent(LogLevel.Fatal, ex.StackTrace));
            if (mShowStackTrace)
            {
                try
                {
                    // Flushed so the fatal entries are written out before the exception is
                    // returned. Errors from the flush are ignored.
                    LogManager.RootLogger.Flush();
                }
                catch { }
                var hr = cex == null ? -2147205119 : cex.ErrorCode;
                return new COMException(String.Format("{0}\n{1}", ex.Message, ex.StackTrace), hr);
            }
            return cex ?? new HardwareInitializationException(ex.Message, ex);
        }

        /// <summary>
        /// InitializeFactory must run first, because the map is used here without a null check.
        /// Keys that already exist keep their value, even an empty one.
        /// </summary>
        protected void SetOptionDefault(string key, string defaultValue)
        {
            if (!mOptionMap.ContainsKey(key))
                mOptionMap[key] = defaultValue;
        }

        protected string GetOption(string key, string defaultValue)
        {
            if ((mOptionMap != null) && mOptionMap.ContainsKey(key))
                return mOptionMap[key];
            return defaultValue;
        }

        protected bool GetBooleanOption(string key, bool defaultValue)
        {
            if ((mOptionMap != null) && mOptionMap.ContainsKey(key))
                return Support.ParseBoolean(mOptionMap[key], defaultValue);
            return defaultValue;
        }

        protected double GetNumericOption(string key, double defaultValue)
        {
            double value;
            // Double.TryParse uses the current culture. A value that does not parse falls back to
            // the default, the same as a missing key.
            if ((mOptionMap != null) && mOptionMap.ContainsKey(key) && Double.TryParse(mOptionMap[key], out value))
                return value;
            return defaultValue;
        }

        /// <summary>
        /// If pid is a defined value of ModuleNameDeviceID, returns that member's name with
        /// underscores turned into spaces; otherwise returns the supplied name.
        /// </summary>
        protected static string GetModelName(int pid, string name)
        {
            if (Enum.IsDefined(typeof(ModuleNameDeviceID), pid))
                return ((ModuleNameDeviceID)Enum.ToObject(typeof(ModuleNameDeviceID), pid)).ToString().Replace('_', ' ');
            return name;
        }

        /// <summary>
        /// Returns backplanes keyed by chassis number. Simulated mode gives a single mock backplane
        /// under key 1. Otherwise the map is empty if the default VISA resource manager cannot be
        /// opened or no resource matches.
        /// </summary>
        protected Dictionary<int, IBackplane> CreateChassisBackplanes(bool simulated)
        {
            var chassisDictionary = new Dictionary<int, IBackplane>();

            if (simulated)
            {
                ISession isession = new MockSession();
                chassisDictionary.Add(1, new MockBackplane(isession));
                return chassisDictionary;
            }

            var addresses = new List<string>();

            int sesn;
            if (AgVisa32.viOpenDefaultRM(out sesn) == Ag_VISA.VI_SUCCESS)
            {
                // List of all backplanes
                int resourcen;
                int resourceCount;
                var resourceDesc = new StringBuilder(256);

                // viFindRsrc puts the first match in resourceDesc and the total in resourceCount,
                // so the loop below fetches the remaining count minus one entries with viFindNext.
                // With three backplanes, i takes the values 1 and 2.
                if (AgVisa32.viFindRsrc(sesn, "?*BACKPLANE", out resourcen, out resourceCount, resourceDesc) == Ag_VISA.VI_SUCCESS)
                {
                    try
                    {
                        if (!string.IsNullOrEmpty(resourceDesc.ToString()))
                            addresses.Add(resourceDesc.ToString());

                        for (var i = 1; i < resourceCount; i++)
                        {
                            resourceDesc = new StringBuilder(256);
                            if (AgVisa32.viFindNext(resourcen, resourceDesc) == Ag_VISA.VI_SUCCESS && !string.IsNullOrEmpty(resourceDesc.ToString()))
                                addresses.Add(resourceDesc.ToString());
                        }
                    }
                    finally
                    {
                        // The find list is closed even if reading it throws; the resource manager
                        // session is closed after that.
                        AgVisa32.viClose(resourcen);
                    }
                }

                AgVisa32.viClose(sesn);
            }

            // The cast drops any fractional part of the timeout.
            var timeout = (int)GetNumericOption("Timeout", DEFAULT_TIMEOUT_MS);
            foreach (var valueAddress in addresses)
            {
                var session = new VisaSession();
                session.Open(valueAddress, timeout, false, false);       // for backplane addresses skip ID query and reset 
                // Open sits outside the try, so its exceptions reach the caller. Failures while
                // building the backplane close the session and skip that address; this includes
                // Dictionary.Add throwing when a second backplane reports a chassis number already
                // in the map.
                try
                {
                    var chassisBackplane = new KtBackplane(session);
                    chassisDictionary.Add(chassisBackplane.Chassis, chassisBackplane);
                }
                catch (Exception)
                {
                    session.Close();
                }
            }

            return chassisDictionary;
        }

        /// <summary>
        /// Uses an integer attribute read from the session as the chassis key. When no backplane
        /// has that key, the caller gets a new mock backplane that no other caller shares.
        /// </summary>
        protected static IBackplane FindBackplane(Dictionary<int, IBackplane> backplanes, ISession session)
        {
            int logicalAddress;
            session.GetSessionAttribute(1073676806, out logicalAddress);
            // default to a mock backplane if all else fails
            return backplanes.ContainsKey(logicalAddress) ? backplanes[logicalAddress] : new MockBackplane(new MockSession());
        }

        protected virtual ISession CreateVisaSession()
        {
            return CreateVisaSession(null, null);
        }

        /// <summary>
        /// Without a VisaSocketServerName option, returns a local VisaSession carrying the slot and
        /// trigger-bus callbacks. With that option set, returns a blocking, line-feed-terminated
        /// socket session to that host, and the callbacks are not used. VisaSocketServerPort
        /// defaults to 5035, and int.Parse throws if it is not a whole number.
        /// </summary>
        protected virtual ISession CreateVisaSession(VisaSession.SlotNumberDelegate slotDelegate, VisaSession.TriggerBusNumberDelegate trigBusNumberDelegate)
        {
            var tmp = GetOption("VisaSocketServerName", "");
            if (string.IsNullOrEmpty(tmp))
                return new VisaSession { SlotNumberMethod = slotDelegate, TriggerBusNumberMethod = trigBusNumberDelegate };
            var port = int.Parse(GetOption("VisaSocketServerPort", "5035"));
            return new VisaSocketSession(AddressSpace.Blocking, (short)TerminationTypeCharacter.LineFeed, tmp, port, true);
        }
    }
}
