using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Runtime.Serialization.Formatters.Binary;
using System.Security;
using System.Text;
using System.Text.RegularExpressions;

using Keysight.ModularInstruments.Core.License;
using Keysight.ModularInstruments.Core.Utility;
using Keysight.ModularInstruments.Core.Utility.Log;

namespace Keysight.ModularInstruments.Core.Secure
{
    /// <summary>
    ///   Instrument settings that require privileged access such as serial number and calibration date. These settings are typically not 
    ///   modifiable by the end-user.
    /// </summary>
    /// <remarks>
    ///   This design must consider interaction with both managed and unmanaged code. 
    ///     (1) State is fully maintained in the managed space. The XML serializer allows easy import/export to unmanaged space.
    ///     (2) Access specifiers (e.g. public, private, etc) have no meaning to an unmanaged client; they may still be useful for managed clients.
    /// </remarks>
    public class SecureSettings : ISecureSettings
    {
#region Factory
        /// <summary>
        ///   Creates a settings instance used to maintain nonvolatile settings state.
        /// </summary>
        /// <param name="writer">A delegate method where the serialized state is passed for storage (board or file system).</param>
        /// <param name="modelName">A model name used to guide customer settings creation.</param>
        /// <param name="licenseProxy">A proxy for a license client.</param>
        public SecureSettings(NonvolatileWrite writer, string modelName, ILicenseProxy licenseProxy)
        {
            mNonvolatileWrite = writer;
            mModelName = modelName;
            mLicenseProxy = licenseProxy;
            // ForceDefaults writes into mValues, so the object must exist first. This constructor
            // keeps the initial mUniqueId, which ForceDefaults stores in the pending settings.
            mValues = new PersistedValues();
            ForceDefaults();
        }
        /// <summary>
        ///   Initializes an instance of this type using the ISecureSettings interface. Intended to be used top-down, for instance, with an FPGA module.
        ///   That is, a hardware instances first creates one of these objects and passes the reference to its driver.
        ///   The driver will prepare for calibraiton, etc., but will defer actual writing to nonvolatile memory to the termination of the 
        ///   calibration (restart required) process where it will pull the nonvolatile state from this object and persist it.
        /// </summary>
        /// <param name="serialNumber">A serial number to use when initializing an instance for a clean simulated device.</param>
        /// <param name="modelName">A model name used to guide usage and identification.</param>
        /// <param name="licenseProxy">A proxy for a license client.</param>
        public SecureSettings(string serialNumber, string modelName, ILicenseProxy licenseProxy) : this(serialNumber, modelName, licenseProxy, true) { }
        /// <summary>
        ///   Initializes an instance of this type using the ISecureSettings interface. Intended to be used top-down, for instance, with an FPGA module.
        ///   That is, a hardware instances first creates one of these objects and passes the reference to its driver.
        ///   The driver will prepare for calibraiton, etc., but will defer actual writing to nonvolatile memory to the termination of the 
        ///   calibration (restart required) process where it will pull the nonvolatile state from this object and persist it.
        /// </summary>
        /// <param name="serialNumber">A serial number to use when initializing an instance for a clean simulated device.</param>
        /// <param name="modelName">A model name used to guide usage and identification.</param>
        /// <param name="licenseProxy">A proxy for a license client.</param>
        /// <param name="useDefaultHardwareOptions">Flag that determines whether instance should be configured with standard option settings.</param>
        public SecureSettings(string serialNumber, string modelName, ILicenseProxy licenseProxy, bool useDefaultHardwareOptions)
        {
            mModelName = modelName;
            mLicenseProxy = licenseProxy;
            // ModelName must be set first, because ConfigureForSimulation derives the serial and
            // manufacturing numbers from its digits. No writer is set here, so Write still updates
            // the instance but hands the bytes to nobody.
            ConfigureForSimulation(serialNumber, useDefaultHardwareOptions);
        }
        /// <summary>
        ///   Creates a settings instance used to maintain nonvolatile settings state.
        /// </summary>
        /// <param name="state">Serialized settings state.</param>
        /// <param name="uniqueId">Unique (per-project) devide ID (secret).</param>
        /// <param name="writer">A delegate method where the serialized state is passed for storage (board or file system).</param>
        /// <param name="modelName">A model name used to guide customer settings creation.</param>
        /// <param name="licenseProxy">A proxy for a license client.</param>
        [Obsolete("Please use signature: SecureSettings( byte[], byte[], ... )")]
        public SecureSettings(byte[] state, ulong uniqueId, NonvolatileWrite writer, string modelName, ILicenseProxy licenseProxy)
            : this(state, null, uniqueId, writer, modelName, licenseProxy, false)
        { }

        /// <summary>
        ///   Creates a settings instance used to maintain nonvolatile settings state.
        /// </summary>
        /// <param name="state">Serialized settings state.</param>
        /// <param name="uniqueId">Unique (per-project) devide ID (secret).</param>
        /// <param name="writer">A delegate method where the serialized state is passed for storage (board or file system).</param>
        /// <param name="modelName">A model name used to guide customer settings creation.</param>
        /// <param name="licenseProxy">A proxy for a license client.</param>
        /// <param name="apogeeCompatible">Compatibility mode that checks signatures computed by buggy APOGEE tools (June 2007 - January 2008)</param>
        [Obsolete("Please use signature: SecureSettings( byte[], byte[], ... )")]
        public SecureSettings(byte[] state, ulong uniqueId, NonvolatileWrite writer, string modelName, ILicenseProxy licenseProxy, bool apogeeCompatible)
            : this(state, null, uniqueId, writer, modelName, licenseProxy, apogeeCompatible)
        { }

        /// <summary>
        ///   Creates a settings instance used to maintain nonvolatile settings state.
        /// </summary> 
        /// <param name="state">Serialized settings state.</param>
        /// <param name="stateBackup">Serialized backup (old/existing) settings state.</param>
        /// <param name="uniqueId">Unique (per-project) devide ID (secret).</param>
        /// <param name="writer">A delegate method where the serialized state is passed for storage (board or file system).</param>
        /// <param name="modelName">A model name used to guide customer settings creation.</param>
        /// <param name="licenseProxy">A proxy for a license client.</param>
        public SecureSettings(byte[] state, byte[] stateBackup, ulong uniqueId, NonvolatileWrite writer, string modelName, ILicenseProxy licenseProxy)
            : this(state, stateBackup, uniqueId, writer, modelName, licenseProxy, false)
        { }

        /// <summary>
        ///   Creates a settings instance used to maintain nonvolatile settings state.
        /// </summary>
        /// <param name="state">Serialized settings state.</param>
        /// <param name="stateBackup">Serialized backup (old/existing) settings state.</param>
        /// <param name="uniqueId">Unique (per-project) devide ID (secret).</param>
        /// <param name="writer">A delegate method where the serialized state is passed for storage (board or file system).</param>
        /// <param name="modelName">A model name used to guide customer settings creation.</param>
        /// <param name="licenseProxy">A proxy for a license client.</param>
        /// <param name="apogeeCompatible">Compatibility mode that checks signatures computed by buggy APOGEE tools (June 2007 - January 2008)</param>
        public SecureSettings(byte[] state, byte[] stateBackup, ulong uniqueId, NonvolatileWrite writer, string modelName, ILicenseProxy licenseProxy, bool apogeeCompatible)
        {
            // mUniqueId, mModelName and mApogeeCompatible must be set before UnpackState runs. It
            // checks the id, logs with the model name and passes the flag's effect into Validate.
            mApogeeCompatible = apogeeCompatible;
            mUniqueId = uniqueId;
            mNonvolatileWrite = writer;
            mModelName = modelName;
            mLicenseProxy = licenseProxy;
            // Writes use the managed format unless a caller turns this on, even when the state
            // just read was in the unmanaged format.
            UseTrussCppSerialization = false;

            // The backup is read only when the primary state fails. If the backup fails too, the
            // instance keeps the defaults forced by the failed read and IsValid stays false.
            if (!UnpackState(state))
            {
                if (stateBackup != null)
                {
                    UnpackState(stateBackup);
                }
            }
        }

        /// <summary>
        ///   Gets and sets whether written state is serialized in the unmanaged (C++) format.
        /// </summary>
        public bool UseTrussCppSerialization { get; set; }
        #endregion

        #region Unpacking
        bool UnpackState(byte[] state)
        {
            try
            {
                // Under Powershell, we do not have direct access the assemblies referenced in the data
                // we are about to deserialize; register as an assembly resolver for the operation.
                AppDomain.CurrentDomain.AssemblyResolve += Support.ResolveAssembly;

                // A zero unique id fails every state, including the backup the constructor tries
                // next.
                if (UniqueId == 0)
                {
                    throw new Exception("Invalid 'unique id' (0)");
                }

                // Null and empty state are treated alike: defaults are forced, IsValid is false,
                // and false is returned so the constructor falls back to the backup state.
                if ((state == null) || (state.Length == 0))
                {
                    mLogger.LogAppend(new LoggingEvent(LogLevel.Error, "Serialized settings state is empty - forcing defaults."));
                    mValues = new PersistedValues();
                    ForceDefaults();
                    return false;
                }
                // Four input forms are accepted, tried in this order: unmanaged format after
                // descrambling; managed GZip after descrambling; managed GZip as passed in;
                // managed uncompressed as passed in.
                bool isTrussCppBased = false;

                // We must be able to handle state that is serialized in one of two ways:

                // Managed side typically submits state that has been GZip compressed and serialized (BinaryFormat)
                // On the unmanaged side, the inherent binary serialization schema is lost and so direct serialization results are utilized instead.
                // This unmanaged serialization mechanism does not compress the store or otherwise alter the data other than byte ordering (Big-Endian/Little-Endian).
                Scramble(state);
                try
                {
                    // Any exception here is taken to mean the state is not in the unmanaged
                    // format, and the managed readers below get their turn. Only a successful read
                    // here sets isTrussCppBased, which later makes Validate require the values
                    // signature as well.
                    mValues = UnmanagedPersistedValues.Deserialize(state, true);
                    isTrussCppBased = true;
                }
                // Anticipated exception thrown if state (Big Endian) is not created by the unmanaged library; this Wrong Endian... follow-on code handles the failure.
                catch
                {
                    mValues = null;
                }
                // Otherwise we conjecture that it is managed state...
                if (mValues == null)
                {
                    MemoryStream stream = new MemoryStream(state);
                    BinaryFormatter serializer = new BinaryFormatter() { Binder = new CoreSerializationBinder() };
                    try
                    {
                        // ReadByte throws for input that is not GZip data, which moves on to the
                        // next attempt. A cast failure on the deserialized object does the same.
                        GZipStream gzipStream = new GZipStream(stream, CompressionMode.Decompress);
                        // If a byte can be read from the GZip stream, rewind the underlying stream and
                        // create a new GZip stream from which the state is then deserialized.
                        if (gzipStream.ReadByte() != -1)
                        {
                            stream.Seek(0, SeekOrigin.Begin);
                            gzipStream = new GZipStream(stream, CompressionMode.Decompress);
                        }
                        mValues = (PersistedValues)serializer.Deserialize(gzipStream);
                    }
                    catch (Exception exception)
                    {
                        mLogger.LogAppend(new LoggingEvent(LogLevel.Debug, string.Format("{0}: Deserialize Attempt #1: {1}", mModelName, exception.Message)));
                        try
                        {
                            // Scrambling again undoes the descramble above, so this second attempt
                            // reads the bytes exactly as they were passed in, still as GZip.
                            Scramble(state);
                            stream = new MemoryStream(state);
                            GZipStream gzipStream = new GZipStream(stream, CompressionMode.Decompress);
                            if (gzipStream.ReadByte() != -1)
                            {
                                stream.Seek(0, SeekOrigin.Begin);
                                gzipStream = new GZipStream(stream, CompressionMode.Decompress);
                            }
                            mValues = (PersistedValues)serializer.Deserialize(gzipStream);
                        }
                        catch (Exception ex)
                        {
                            mLogger.LogAppend(new LoggingEvent(LogLevel.Debug, string.Format("{0}: Deserialize Attempt #2: {1}", mModelName, ex.Message)));
                            // This is the last attempt: the original bytes go uncompressed
                            // straight into BinaryFormatter. The stream wraps the array as
                            // restored by the second attempt. An exception here reaches the outer
                            // catch, which forces defaults.
                            stream.Seek(0, SeekOrigin.Begin);
                            mValues = (PersistedValues)serializer.Deserialize(stream);
                        }
                    }
                }

                // Verify UniqueId:
                if (mValues.mAuthorizedSettings.ContainsKey(UNIQUE_ID_KEY))
                {
                    object value = mValues.mAuthorizedSettings[UNIQUE_ID_KEY];
                    if (!(value is ulong) || (((ulong)value) != mUniqueId))
                    {
                        throw new Exception(String.Format("Invalid unique id ({0}), expected {1}", mUniqueId, value));
                    }
                }

                // Clear must come before ForceValidHardwareOptions, which only edits the pending
                // copy.
                Clear();                                    // Pending <- Current:

                // Validate checks mValues exactly as read, before the hardware option clean-up
                // below touches anything.
                Validate(isTrussCppBased);

                if (!IsValid)
                {
                    throw new Exception(String.Format("Invalid nonvolatile settings. Signatures: {0}, {1}", mValues.mSignature, ComputeSignature()));
                }

                ForceValidHardwareOptions();

                // For old firmwares that always do writes at startup, due to a bug.
                // Restore the hardware options to their state read from NVM.
                if (mPendingAuthorizedSettings.ContainsKey(HARDWARE_OPTIONS_KEY))
                {
                    // After ForceValidHardwareOptions, pending may lack duplicate option bits.
                    // Copying the pending value into current makes both equal, so GetChanges does
                    // not report the Hardware key and a write straight after startup is not seen
                    // as a hardware option change.
                    mValues.mAuthorizedSettings[HARDWARE_OPTIONS_KEY] = mPendingAuthorizedSettings[HARDWARE_OPTIONS_KEY];
                }

                return true;
            }
            catch (Exception exception)
            {
                // Any failure above, including the unique id and signature checks, leaves a
                // default, invalid instance. The caller learns of it only through the false result
                // and IsValid.
                mLogger.LogAppend(new LoggingEvent(LogLevel.Error, string.Format("{0}: Deserialization failed - forcing defaults. {1}", mModelName, exception.Message)));
                mValues = new PersistedValues();
                ForceDefaults();
                return false;
            }
            finally
            {
                // The resolver is removed on every path, so it serves only the deserialization
                // inside this method.
                AppDomain.CurrentDomain.AssemblyResolve -= Support.ResolveAssembly;
            }
        }
        #endregion

        #region Simulation
        /// <summary>
        ///   Forces the instance to be configured for a simulation instance (hardcoded values that are valid).
        ///   For instance, with an FPGA module instance, the wrapper class should call this method to override the
        ///   default configuration from OpenFPGA/ModuleConfig.xml file.
        /// </summary>
        /// <param name="requestedSerialNumber">A serial number to use when initializing an instance for a clean simulated device.</param>
        internal void ConfigureForSimulation(string requestedSerialNumber)
        {
            ConfigureForSimulation(requestedSerialNumber, true);
        }

        /// <summary>
        ///   Forces the instance to be configured for a simulation instance (hardcoded values that are valid).
        ///   For instance, with an FPGA module instance, the wrapper class should call this method to override the
        ///   default configuration from OpenFPGA/ModuleConfig.xml file.
        /// </summary>
        /// <param name="requestedSerialNumber">A serial number to use when initializing an instance for a clean simulated device.</param>
        /// <param name="useDefaultHardwareOptions">Flag that determines whether instance should be configured with standard option settings.</param>
        internal void ConfigureForSimulation(string requestedSerialNumber, bool useDefaultHardwareOptions)
        {
            // Only the digits of the model name are kept. For a model name "AB1234C" this gives
            // "1234", serial number "US00001234" and manufacturing number "0000001234". PadLeft
            // never truncates, so a name with more than 8 digits gives a serial longer than 10
            // characters. A null ModelName makes Regex.Replace throw.
            string instrument = Regex.Replace(this.ModelName, "[^0-9]", string.Empty);

            string serialNumber = string.IsNullOrEmpty(requestedSerialNumber) ? "US" + instrument.PadLeft(8, '0') : requestedSerialNumber;
            string manufacturingNumber = instrument.PadLeft(10, '0');

            mValues = new PersistedValues();
            
            mValues.mAuthorizedSettings = new Dictionary<string, object>();
            mValues.mPublicSettings = new Dictionary<string, object>();
            // Settable thru soft panel
            mValues.mAuthorizedSettings[UNIQUE_ID_KEY] = mUniqueId;
            mValues.mAuthorizedSettings[MANUFACTURING_NUMBER_KEY] = manufacturingNumber;
            mValues.mAuthorizedSettings[SERIAL_NUMBER_KEY] = serialNumber;
            mValues.mAuthorizedSettings[OPTION_099_KEY] = false;
            // For backward compatibility (modules that don't set the checkbox use 20-bit mask) for
            // modules that use 20-bit mask, DefaultHardwareOption = BaseHardwareOption = 0L
            mValues.mAuthorizedSettings[HARDWARE_OPTIONS_KEY] = useDefaultHardwareOptions ? this.DefaultHardwareOptions : BaseHardwareOptions;
            
            mValues.mVersion = NONVOLATILE_SETTINGS_VERSION;
            // A simulated instance starts at write count 1; a defaulted one starts at 0.
            mValues.mWriteCount = 1;

            // Apply sim overrides for authorized settings
            if (mAuthorizedSimulationSettings != null)
            {
                // Simulation settings only add keys that are not yet set. They cannot replace the
                // unique id, numbers, option 099 or hardware options set above.
                foreach (KeyValuePair<string, object> authorizedSetting in mAuthorizedSimulationSettings)
                {
                    if (!mValues.mAuthorizedSettings.ContainsKey(authorizedSetting.Key))
                    {
                        mValues.mAuthorizedSettings.Add(authorizedSetting.Key, authorizedSetting.Value);
                    }
                }
            }

            // Apply sim overrides for public settings
            if (mPublicSimulationSettings != null)
            {
                foreach (KeyValuePair<string, object> publicSetting in mPublicSimulationSettings)
                {
                    if (!mValues.mPublicSettings.ContainsKey(publicSetting.Key))
                    {
                        mValues.mPublicSettings.Add(publicSetting.Key, publicSetting.Value);
                    }
                }
            }

            Clear();

            // The signature is left empty and the instance is marked valid without calling
            // Validate.
            mValues.mSignature = string.Empty;

            mIsValid = true;
        }
        #endregion

        /// <summary>
        ///   Gets whether the settings are valid.
        /// </summary>
        public bool IsValid { get { return mIsValid; } }
        /// <summary>
        ///   Unique instrument ID (closed project). Maintain this ID securely (See CPP source for example)!
        /// </summary>
        public ulong UniqueId { get { return mUniqueId; } }
        /// <summary>
        ///   Instrument design name.
        /// </summary>
        public string ModelName { get { return mModelName; } }
        /// <summary>
        ///   Indicates whether writes are disallowed; set when hardware options have been downgraded.
        /// </summary>
        public bool ReadOnly { get; protected set; }

        /// <summary>
        ///   Adjust the instance's HW options downward by clearing/toggling internal firmware write-ability (RO: SecureSettings.HardwareOptions).
        ///   Clears internal pending options that would allow the HW state to be updated/persisted.
        /// </summary>
        /// <param name="value">Option code string (e.g. 0xAEF1).</param>
        public void DowngradeOptions(string value)
        {
            try
            {
                // Tokens are separated by '|' or '/', and a leading '~' marks a toggled downgrade.
                // Names with mask 0, and any token whose processing throws (including through the
                // base OptionMask), are skipped silently.
                if (!string.IsNullOrEmpty(value))
                {
                    char[] separators = { '|', '/', };
                    string[] tokens = value.Split(separators, StringSplitOptions.RemoveEmptyEntries);
                    foreach (string target in tokens)
                    {
                        try
                        {
                            bool desiredToggled = false;
                            string option;
                            if (target[0] == '~')
                            {
                                desiredToggled = true;
                                option = target.Substring(1);
                            }
                            else
                            {
                                option = target;
                            }
                            long mask = OptionMask(option);
                            if (mask == 0)
                            {
                                continue;
                            }

                            bool optionSelected = false;
                            // Check whether the only duplicate of the option being cleared exists.
                            // e.g.Target mask is 0x40, and if only one 0x40 or 0x41 option is already present then selecting the target option
                            // should not cause the current option to be deselected.
                            if (((DuplicateOptionsMask(mask) | mask) & BaseHardwareOptions) == 0)
                            {
                                long originalMask = DuplicateOptionsMask(mask) | mask;
                                long maskToBeExtended = originalMask;
                                // The loop visits all 64 bits; shifting past the sign bit gives 0
                                // and ends it. It adds every option that lists any bit of
                                // originalMask as a duplicate.
                                for (long bit = 1; bit != 0; bit <<= 1)
                                {
                                    if ((originalMask & DuplicateOptionsMask(bit)) != 0)
                                    {
                                        maskToBeExtended |= bit;
                                    }
                                }
                                // Plain removal happens only when no other option lists this one
                                // as a duplicate, or when '~' asks to clear the whole group.
                                if (desiredToggled || maskToBeExtended == mask)
                                {
                                    mask = maskToBeExtended;
                                    optionSelected = true;
                                }
                            }

                            if (optionSelected)
                            {
                                if ((HardwareOptions & mask) != 0)
                                {
                                    long originalOptions = HardwareOptions;
                                    // Mask off the option
                                    mValues.mAuthorizedSettings[HARDWARE_OPTIONS_KEY] = HardwareOptions & ~mask;
                                    // Re-initialize with the mask off
                                    PendingHardwareOptions = HardwareOptions;
                                    // The check above found a set bit in mask, so clearing it
                                    // always changes the options and this sets ReadOnly to true.
                                    // Pending follows the new options, so Seed and GetChanges see
                                    // no hardware change.
                                    ReadOnly = !(originalOptions == HardwareOptions);
                                }
                                continue;
                            }

                            // Nothing is done when no current option has this mask as a duplicate.
                            if ((DuplicateOptionsMask(HardwareOptions) & mask) == 0)
                            {
                                continue;
                            }

                            // Since we couldn't achieve a full downgrade, let's get one with next exisitng lowest!
                            for (long bit = 1; bit != 0; bit <<= 1)
                            {
                                // The lowest set bit whose removal leaves no remaining option
                                // covering mask is replaced by mask. Only one bit is swapped per
                                // token.
                                if ((HardwareOptions & bit) != 0)
                                {
                                    // Do not produce optiosn if no duplicate exists.
                                    if ((DuplicateOptionsMask(HardwareOptions & ~bit) & mask) == 0)
                                    {
                                        mValues.mAuthorizedSettings[HARDWARE_OPTIONS_KEY] = HardwareOptions & ~bit | mask;
                                        PendingHardwareOptions = HardwareOptions;
                                        ReadOnly = true;
                                        break;
                                    }
                                }
                            }

                        }
                        catch
                        { }
                    }
                }
            }
            catch
            { }
        }

        /// <summary>
        ///   Effectively clears the settings.
        /// </summary>
        public void ForceDefaults()
        {
            // This leaves the instance invalid, with empty current settings and a write count of
            // 0. Pending holds only the unique id. mValues must already exist.
            mValues.mAuthorizedSettings = new Dictionary<string, object>();
            mValues.mPublicSettings = new Dictionary<string, object>();
            mPendingAuthorizedSettings = new Dictionary<string, object>();
            mPendingPublicSettings = new Dictionary<string, object>();
            mIsValid = false;
            mValues.mWriteCount = 0;
            mValues.mVersion = NONVOLATILE_SETTINGS_VERSION;
            mValues.mSignature = string.Empty;
            mPendingAuthorizedSettings[UNIQUE_ID_KEY] = mUniqueId;
        }

        /// <summary>
        ///   Clears mutually exclusive options (e.g. when speed and package can't coexist.
        /// </summary>
        protected virtual void ForceValidHardwareOptions()
        {
            if (mPendingAuthorizedSettings.ContainsKey(HARDWARE_OPTIONS_KEY))
            {
                // The cast requires the pending value to be a boxed long; any other type throws.
                // Bits that are duplicates of another set bit are removed. With a
                // DuplicateOptionsMask mapping 0x02 to 0x01, options 0x03 become 0x02.
                long hardwareOptions = (long)mPendingAuthorizedSettings[HARDWARE_OPTIONS_KEY];
                long options = hardwareOptions & ~DuplicateOptionsMask(hardwareOptions);
                if (hardwareOptions != options)
                {
                    mPendingAuthorizedSettings[HARDWARE_OPTIONS_KEY] = options;
                }
            }
        }

        /// <summary>
        ///   By default does nothing. Apogee instruments support hardware options with similar meaning (such as 160/208 MHz).
        ///   Likewise, for such instruments, an old hardware option could be active, but the spec changes to support 
        ///   else 'upgraded' options as published via the current hardware option producer(s).
        ///   This method allows the 'spec consumer' to alias/return the duplicate/old option as being active, which preserves backward compatibility
        ///   between hardware/spec releases.
        /// </summary>
        /// <returns></returns>
        protected virtual long DuplicateOptionsMask(long options)
        {
            // The base returns 0, meaning no option has duplicates. That makes
            // ForceValidHardwareOptions, and the duplicate branches of DowngradeOptions and
            // VerifyHardwareOptionLicenses, have no effect.
            return 0;
        }

        /// <summary>
        ///   Verify the signature indicates the integrity of the state; note that effective state is ASCII string descriptive.
        /// </summary>
        /// <returns>True if the signature indicates the integrity of the state.</returns>
        /// <remarks>
        ///   This mechanism is not designed as a secure mechanism but merely as a sanity check.
        /// </remarks>
        public bool Validate() { return Validate(false); }
        /// <summary>
        ///   Verify the signature indicates the integrity of the state; note that effective state is ASCII string descriptive.
        /// </summary>
        /// <param name="isValueSignatureRequired">Flag that indicates whether the unmanaged specific value only siganture should be validated.</param>
        /// <returns>True if the signature indicates the integrity of the state.</returns>
        /// <remarks>
        ///   This mechanism is not designed as a secure mechanism but merely as a sanity check.
        /// </remarks>
        public bool Validate(bool isValueSignatureRequired)
        {
            // Qualify that the signature matches the persistable state.
            bool result = ComputeSignature(true).Equals(mValues.mSignature);
            // Three signature forms are tried in order, and any match is accepted: the
            // ToArray-based MD5; the GetBuffer-based MD5, only when mApogeeCompatible is set; and
            // the SHA-256 form.
            if (!result && mApogeeCompatible)
            {
                result = ComputeSignature(false).Equals(mValues.mSignature);
            }
            // Use 256 algorithm as last resort.
            if (!result)
            {
                result = ComputeSignature256().Equals(mValues.mSignature);
            }

            // Additional Option for Unmanaged code
            if (result & isValueSignatureRequired)
            {
                // For state read in the unmanaged format, the values signature stored under
                // AUTHORIZED_VALUES_SIGNATURE_KEY must also match, compared ignoring case.
                result = mValues.mAuthorizedSettings.ContainsKey(AUTHORIZED_VALUES_SIGNATURE_KEY) &&
                    mValues.mAuthorizedSettings[AUTHORIZED_VALUES_SIGNATURE_KEY].ToString().Equals(ComputeValuesSignature(), StringComparison.InvariantCultureIgnoreCase);
            }

            // Validate also sets IsValid. Calling it on a simulation instance, whose signature is
            // empty, replaces the true value ConfigureForSimulation set.
            mIsValid = result;

            return mIsValid;
        }
        /// <summary>
        ///   The number of times the instance has been used to write from managed to unmanaged code, that is, the number of times the lifetime
        ///   of the nonvolatile memory state has been set to the 'current' state.
        /// </summary>
        public long WriteCount { get { return mValues.mWriteCount; } }
        /// <summary>
        ///   Gets the version of the instance (not currently used).
        /// </summary>
        public string Version { get { return mValues.mVersion; } }
        /// <summary>
        ///   Gets the 'base' seed used in writing to unmanaged code.  A caller may base a one time key on this value based
        ///   on anticipation of the operation being performed.  The seed is defined by merging pending and current authorized settings, that is
        ///   the seed describes what the settings will look like after a 'write' to to unmanaged code occurs.  This is important because after deciding
        ///   the write type/effect the caller must harvest the expected seed from the instance, compute an authorization string, pass the Type/Authorization
        ///   to be written to unmanaged code and complete the intent.
        /// </summary>
        public string Seed
        {
            get
            {
                // Reading Seed edits the pending hardware options through
                // ForceValidHardwareOptions. The seed covers every pending authorized setting but
                // no public setting. It must therefore be read after all pending authorized
                // changes, because any later change makes an authorization computed from it fail
                // in Write.
                ForceValidHardwareOptions();
                return ComputeSignature(GetPendingAuthorizedSettings());
            }
        }
        /// <summary>
        ///   Clears pending changes.
        /// </summary>
        public void Clear()
        {
            // Pending starts as a copy of current. Only the two cal lists are copied one level
            // deeper; all other values are shared references. The unique id is added when missing,
            // so pending always holds it.
            mPendingAuthorizedSettings = new Dictionary<string, object>(mValues.mAuthorizedSettings);
            mPendingPublicSettings = new Dictionary<string, object>(mValues.mPublicSettings);

            if (mPendingAuthorizedSettings.ContainsKey(CAL_ADJUSTMENT_KEY))
            {
                mPendingAuthorizedSettings[CAL_ADJUSTMENT_KEY] = new List<string>((List<string>)mPendingAuthorizedSettings[CAL_ADJUSTMENT_KEY]);
            }
            if (mPendingAuthorizedSettings.ContainsKey(CAL_VERIFICATION_KEY))
            {
                mPendingAuthorizedSettings[CAL_VERIFICATION_KEY] = new List<string>((List<string>)mPendingAuthorizedSettings[CAL_VERIFICATION_KEY]);
            }
            if (!mPendingAuthorizedSettings.ContainsKey(UNIQUE_ID_KEY))
            {
                mPendingAuthorizedSettings[UNIQUE_ID_KEY] = mUniqueId;
            }
        }
        /// <summary>
        ///   Requests a write from managed to unmanaged space.
        /// </summary>
        /// <param name="type">The nature/access of the write operation.</param>
        /// <param name="authorization">A string representing a hash based on the seed.</param>
        public void Write(SecureWriteType type, string authorization)
        {
            // Fails if settings are flagged as "Read Only"
            if (ReadOnly)
            {
                // ReadOnly is set by DowngradeOptions. While it is set, every call here is refused
                // before any state changes.
                throw new InternalApplicationException("Settings are marked 'Read Only'");
            }

            try
            {
                byte[] data = ToBytes(type, authorization);
                // With no writer, the data is still built, so the instance state changes as
                // described in ToBytes but nothing is stored.
                if (mNonvolatileWrite != null)
                {
                    mNonvolatileWrite(data);
                }
            }
            catch (System.Runtime.InteropServices.COMException)
            {
                // Rethrow COM exception for client to process and interpret.
                throw;
            }
            catch (Exception exception)
            {
                // Only the message survives; the original exception type and stack trace are not
                // passed on.
                throw new InternalApplicationException(exception.Message);
            }
        }
        /// <summary>
        ///   Gets the AssetNumber setting.
        /// </summary>
        public string AssetNumber { get { return mValues.mPublicSettings.ContainsKey(ASSET_NUMBER_KEY) ? mValues.mPublicSettings[ASSET_NUMBER_KEY] as string : string.Empty; } }
        /// <summary>
        ///   Gets and sets the pending AssetNumber setting.
        /// </summary>
        public string PendingAssetNumber
        {
            get { return mPendingPublicSettings.ContainsKey(ASSET_NUMBER_KEY) ? mPendingPublicSettings[ASSET_NUMBER_KEY] as string : AssetNumber; }
            set
            {
                // Setters change only the pending settings; nothing reaches current until Write. A
                // null value fails on Length.
                if (value.Length > 1024)
                {
                    throw new InvalidParameterException("AssetNumber must be <= 1024 characters");
                }
                mPendingPublicSettings[ASSET_NUMBER_KEY] = value;
            }
        }
        /// <summary>
        ///   Gets the SystemIdentification setting.
        /// </summary>
        public string SystemIdentification { get { return mValues.mPublicSettings.ContainsKey(SYSTEM_IDENTIFICATION_KEY) ? mValues.mPublicSettings[SYSTEM_IDENTIFICATION_KEY] as string : string.Empty; } }
        /// <summary>
        ///   Gets and sets the pending SystemIdentification setting.
        /// </summary>
        public string PendingSystemIdentification
        {
            get { return mPendingPublicSettings.ContainsKey(SYSTEM_IDENTIFICATION_KEY) ? mPendingPublicSettings[SYSTEM_IDENTIFICATION_KEY] as string : SystemIdentification; }
            set
            {
                if (value.Length > 32)
                {
                    throw new InvalidParameterException("SystemIdentification must be <= 32 characters");
                }
                mPendingPublicSettings[SYSTEM_IDENTIFICATION_KEY] = value;
            }
        }
        /// <summary>
        ///   Gets the pass phrase.  Nonempty pass phrases are required for any write to unmanaged code that restricts access (clours settings and requires setting unique Id)
        /// </summary>
        public string Passphrase { get { return mValues.mPublicSettings.ContainsKey(PASSPHRASE_KEY) ? mValues.mPublicSettings[PASSPHRASE_KEY] as string : string.Empty; } }
        /// <summary>
        ///   Gets and sets the pending pass phrase.  Nonempty pass phrases are required for any write to unmanaged code that restricts access (clours settings and requires setting unique Id)
        /// </summary>
        public string PendingPassphrase
        {
            get { return mPendingPublicSettings.ContainsKey(PASSPHRASE_KEY) ? mPendingPublicSettings[PASSPHRASE_KEY] as string : Passphrase; }
            set
            {
                if (value.Length > 32)
                {
                    throw new InvalidParameterException("Passphrase must be <= 32 characters");
                }
                mPendingPublicSettings[PASSPHRASE_KEY] = value;
            }
        }
        /// <summary>
        ///   Gets the ModuleCalInterval setting.
        /// </summary>
        public int ModuleCalInterval { get { return mValues.mPublicSettings.ContainsKey(MODULE_CAL_INTERVAL_KEY) ? (int)mValues.mPublicSettings[MODULE_CAL_INTERVAL_KEY] : 365; } }
        /// <summary>
        ///   Gets and sets the pending ModuleCalInterval setting.
        /// </summary>
        public int PendingModuleCalInterval
        {
            // The cast needs a boxed int; a value stored as another numeric type throws
            // InvalidCastException. With nothing stored, the interval is 365.
            get { return mPendingPublicSettings.ContainsKey(MODULE_CAL_INTERVAL_KEY) ? (int)mPendingPublicSettings[MODULE_CAL_INTERVAL_KEY] : ModuleCalInterval; }
            set
            {
                if ((value < 1) || (value > 10000))
                {
                    throw new InvalidParameterException(String.Format("ModuleCalInterval ({0}) out of range ({1}-{2})", value, 1, 10000));
                }
                mPendingPublicSettings[MODULE_CAL_INTERVAL_KEY] = value;
            }
        }
        /// <summary>
        ///   Gets the InstrumentCalInterval setting.
        /// </summary>
        public int InstrumentCalInterval { get { return mValues.mPublicSettings.ContainsKey(INSTRUMENT_CAL_INTERVAL_KEY) ? (int)mValues.mPublicSettings[INSTRUMENT_CAL_INTERVAL_KEY] : 365; } }
        /// <summary>
        ///   Gets and sets the pending InstrumentCalInterval setting.
        /// </summary>
        public int PendingInstrumentCalInterval
        {
            get { return mPendingPublicSettings.ContainsKey(INSTRUMENT_CAL_INTERVAL_KEY) ? (int)mPendingPublicSettings[INSTRUMENT_CAL_INTERVAL_KEY] : InstrumentCalInterval; }
            set
            {
                if ((value < 1) || (value > 10000))
                {
                    throw new InvalidParameterException(String.Format("InstrumentCalInterval ({0}) out of range ({1}-{2})", value, 1, 10000));
                }
                mPendingPublicSettings[INSTRUMENT_CAL_INTERVAL_KEY] = value;
            }
        }
        /// <summary>
        ///   Gets the CalDueReminder setting.
        /// </summary>
        public int CalDueReminder { get { return mValues.mPublicSettings.ContainsKey(CAL_DUE_REMINDER) ? (int)mValues.mPublicSettings[CAL_DUE_REMINDER] : 30; } }
        /// <summary>
        ///   Gets and sets the pending CalDueReminder setting.
        /// </summary>
        public int PendingCalDueReminder
        {
            get { return mPendingPublicSettings.ContainsKey(CAL_DUE_REMINDER) ? (int)mPendingPublicSettings[CAL_DUE_REMINDER] : CalDueReminder; }
            set
            {
                if ((value < 0) || (value > 1000))
                {
                    throw new InvalidParameterException(string.Format("CalDueReminder ({0}) out of range ({1}-{2})", value, 0, 1000));
                }
                mPendingPublicSettings[CAL_DUE_REMINDER] = value;
            }
        }
        /// <summary>
        ///   Gets the EnablePeriodicCal setting.
        /// </summary>
        public bool EnablePeriodicCal { get { return mValues.mPublicSettings.ContainsKey(ENABLE_PERIODIC_CAL_KEY) ? Convert.ToBoolean(mValues.mPublicSettings[ENABLE_PERIODIC_CAL_KEY]) : false; } }
        /// <summary>
        ///   Gets and sets the pending EnablePeriodicCal setting.
        /// </summary>
        public bool PendingEnablePeriodicCal
        {
            // This getter casts to bool and throws for a stored value of any other type, while
            // EnablePeriodicCal uses Convert.ToBoolean.
            get { return mPendingPublicSettings.ContainsKey(ENABLE_PERIODIC_CAL_KEY) ? (bool)mPendingPublicSettings[ENABLE_PERIODIC_CAL_KEY] : EnablePeriodicCal; }
            set { mPendingPublicSettings[ENABLE_PERIODIC_CAL_KEY] = value; }
        }
        /// <summary>
        ///   Gets the EnableModuleCalWarnings setting.
        /// </summary>
        public bool EnableModuleCalWarnings { get { return mValues.mPublicSettings.ContainsKey(ENABLE_MODULE_CAL_WARNING_KEY) ? Convert.ToBoolean(mValues.mPublicSettings[ENABLE_MODULE_CAL_WARNING_KEY]) : false; } }
        /// <summary>
        ///   Gets and sets the pending EnableModuleCalWarnings setting.
        /// </summary>
        public bool PendingEnableModuleCalWarnings
        {
            get { return mPendingPublicSettings.ContainsKey(ENABLE_MODULE_CAL_WARNING_KEY) ? (bool)mPendingPublicSettings[ENABLE_MODULE_CAL_WARNING_KEY] : EnableModuleCalWarnings; }
            set { mPendingPublicSettings[ENABLE_MODULE_CAL_WARNING_KEY] = value; }
        }
        /// <summary>
        ///   Gets the EnableInstrumentCalWarnings setting.
        /// </summary>
        public bool EnableInstrumentCalWarnings { get { return mValues.mPublicSettings.ContainsKey(ENABLE_INSTRUMENT_CAL_WARNING_KEY) ? Convert.ToBoolean(mValues.mPublicSettings[ENABLE_INSTRUMENT_CAL_WARNING_KEY]) : false; } }
        /// <summary>
        ///   Gets and sets the pending EnableInstrumentCalWarnings setting.
        /// </summary>
        public bool PendingEnableInstrumentCalWarnings
        {
            get { return mPendingPublicSettings.ContainsKey(ENABLE_INSTRUMENT_CAL_WARNING_KEY) ? (bool)mPendingPublicSettings[ENABLE_INSTRUMENT_CAL_WARNING_KEY] : EnableInstrumentCalWarnings; }
            set { mPendingPublicSettings[ENABLE_INSTRUMENT_CAL_WARNING_KEY] = value; }
        }
        /// <summary>
        ///   Gets the ManufactureIdentification setting that describes the time of first calibraiton (at a factory).  This setting's value does not change upon hardware upgrade.
        /// </summary>
        public string ManufacturingNumber { get { return mValues.mAuthorizedSettings.ContainsKey(MANUFACTURING_NUMBER_KEY) ? mValues.mAuthorizedSettings[MANUFACTURING_NUMBER_KEY] as string : "1234567890"; } }
        /// <summary>
        ///   Gets and sets the pending ManufactureIdentification setting that describes the time of first calibraiton (at a factory).  This setting's value does not change upon hardware upgrade.
        /// </summary>
        public string PendingManufacturingNumber
        {
            get { return mPendingAuthorizedSettings.ContainsKey(MANUFACTURING_NUMBER_KEY) ? mPendingAuthorizedSettings[MANUFACTURING_NUMBER_KEY] as string : ManufacturingNumber; }
            set
            {
                // The pattern requires a digit, then an uppercase letter or digit, then eight
                // digits, e.g. "1A23456789". The anchored pattern already enforces the length of
                // 10.
                if ((10 != value.Length) || (false == Regex.IsMatch(value, "^[0-9][A-Z0-9][0-9]{8}$")))
                {
                    throw new InvalidParameterException("ManufacturingNumber must be 10 characters. The second character may be uppercase alphanumeric. Other characters must be numeric.");
                }
                mPendingAuthorizedSettings[MANUFACTURING_NUMBER_KEY] = value;
            }
        }
        /// <summary>
        ///   Gets the Serial number setting.  This setting is changed by a manufacturing process that additionally requires a "write" or "upgrade license".
        /// </summary>
        public string SerialNumber { get { return mValues.mAuthorizedSettings.ContainsKey(SERIAL_NUMBER_KEY) ? mValues.mAuthorizedSettings[SERIAL_NUMBER_KEY] as string : "SN00000000"; } }
        /// <summary>
        ///   Gets and sets the pending Serial number setting.  This setting is changed by a manufacturing process that additionally requires a "write" or "upgrade license".
        /// </summary>
        public string PendingSerialNumber
        {
            get { return mPendingAuthorizedSettings.ContainsKey(SERIAL_NUMBER_KEY) ? mPendingAuthorizedSettings[SERIAL_NUMBER_KEY] as string : SerialNumber; }
            set
            {
                string serialNumber = value;
                // A serial must be two uppercase letters followed by eight digits, e.g.
                // "US00001234", unless it equals the current or pending manufacturing number at
                // the time it is set.
                if ((false == Regex.IsMatch(serialNumber, "^[A-Z]{2}[0-9]{8}$")) && (serialNumber != ManufacturingNumber) && (serialNumber != PendingManufacturingNumber))
                {
                    throw new InvalidParameterException("SerialNumber must be 2 uppercase alphanumeric characters followed by 8 numeric digits");
                }
                mPendingAuthorizedSettings[SERIAL_NUMBER_KEY] = value;
            }
        }
        /// <summary>
        ///   Gets the hardware options of the instance.  
        /// </summary>
        /// <remarks>
        ///   Similarly to BaseHardwareOptions, DefaultHardwareOptions is typically not an instance property (disallow options no longer in the spec) but 
        ///   it is possible to also get the base and predefined/default options for meta uses.
        /// </remarks>
        protected virtual long BaseHardwareOptions { get { return 0; } }
        /// <summary>
        ///   Gets the hardware options of the instance.  
        /// </summary>
        /// <remarks>
        ///   Similarly to BaseHardwareOptions, DefaultHardwareOptions is typically not an instance property (disallow options no longer in the spec) but 
        ///   it is possible to also get the base and predefined/default options for meta uses.
        /// </remarks>
        protected virtual long DefaultHardwareOptions { get { return 0; } }
        /// <summary>
        ///   Gets the hardware options of the instance.  
        /// </summary>
        public long HardwareOptions
        {
            get
            {
                return mValues.mAuthorizedSettings.ContainsKey(HARDWARE_OPTIONS_KEY) ? (long)mValues.mAuthorizedSettings[HARDWARE_OPTIONS_KEY] : BaseHardwareOptions;
            }
        }
        /// <summary>
        ///   Gets and sets the pending hardware options of the instance.  This hardware option mechanism acts as a replacement for serial number editing and typically/roughly
        ///   corresponds to a change in manufacturing state.  
        /// </summary>
        public long PendingHardwareOptions
        {
            get { return mPendingAuthorizedSettings.ContainsKey(HARDWARE_OPTIONS_KEY) ? (long)mPendingAuthorizedSettings[HARDWARE_OPTIONS_KEY] : HardwareOptions; }
            // -1 selects DefaultHardwareOptions, so a value with all 64 bits set cannot be stored
            // through this setter.
            set { mPendingAuthorizedSettings[HARDWARE_OPTIONS_KEY] = value == -1 ? DefaultHardwareOptions : value; }
        }
        /// <summary>
        ///   Convenience pending method to enable an option.
        /// </summary>
        /// <param name="name">The name of the option as described by the instance.</param>
        public void AddOption(string name)
        {
            // OptionMask must be overridden, because the base version throws. A mask of 0 leaves
            // the options unchanged.
            PendingHardwareOptions |= OptionMask(name);
        }
        /// <summary>
        ///   Convenience pending method to remove an option.
        /// </summary>
        /// <param name="name">The name of the option as described by the instance.</param>
        public void RemoveOption(string name)
        {
            PendingHardwareOptions &= ~OptionMask(name);
        }
        /// <summary>
        ///   Gets the option 099 of the instance.  
        /// </summary>
        public bool Option099 { get { return mValues.mAuthorizedSettings.ContainsKey(OPTION_099_KEY) ? Convert.ToBoolean(mValues.mAuthorizedSettings[OPTION_099_KEY]) : false; } }
        /// <summary>
        ///   Gets and sets the pending option 099.  This Option Number was desinged for factory (manufacturing) use only
        /// </summary>
        public bool PendingOption099
        {
            get { return mPendingAuthorizedSettings.ContainsKey(OPTION_099_KEY) ? (bool)mPendingAuthorizedSettings[OPTION_099_KEY] : Option099; }
            set { mPendingAuthorizedSettings[OPTION_099_KEY] = value; }
        }

        /// <summary>
        ///   Gets the VerificationInformation setting's stored list (10 entries).
        /// </summary>
        List<string> VerificationInformationList { get { return mValues.mAuthorizedSettings.ContainsKey(CAL_VERIFICATION_KEY) ? (List<string>)mValues.mAuthorizedSettings[CAL_VERIFICATION_KEY] : new List<string>(); } }
        /// <summary>
        ///   Gets the VerificationInformation setting's stored value (reprenting the entire, currently stored list--up to 10.
        /// </summary>
        public string VerificationInformation
        {
            get
            {
                // Entries are joined with '\n' without a trailing newline, and an empty list
                // yields "".
                List<string> list = VerificationInformationList;
                StringBuilder builder = new StringBuilder();
                foreach (string entry in list)
                {
                    builder.Append(entry).Append('\n');
                }
                if (builder.Length > 0)
                {
                    builder.Length -= 1;
                }
                return builder.ToString();
            }
        }

        /// <summary>
        ///   Gets the VerificationInformation setting's pending list (10 entries).
        /// </summary>
        List<string> PendingVerificationInformationList
        {
            get
            {
                // Clear already copies the list when current has one. Otherwise this creates the
                // pending list on first use, as a copy, so edits never reach the current list.
                if (mPendingAuthorizedSettings.ContainsKey(CAL_VERIFICATION_KEY))
                {
                    return ((List<string>)mPendingAuthorizedSettings[CAL_VERIFICATION_KEY]);
                }
                else
                {
                    List<string> list = new List<string>(VerificationInformationList);
                    mPendingAuthorizedSettings[CAL_VERIFICATION_KEY] = list;
                    return list;
                }
            }
        }

        public void AddPendingVerificationInformation(string value)
        {
            // Verify that new entry is legal
            if (string.IsNullOrEmpty(value) || (value.Length > 256))
            {
                throw new InvalidParameterException("Validation entry must be <= 256 characters");
            }
            if (!IsValidDateFormat(value))
            {
                throw new InvalidParameterException("Validation entry must begin with a DateTime");
            }
            // We'll manipulate the "pending list" in place so that we can accumulate/make multiple changes before writing out; 
            // first get the pending (as may be already altered list)...
            List<string> verificationList = PendingVerificationInformationList;
            // Then validate that the addition is legal/acceptable.
            if (verificationList.Count >= 10)
            {
                throw new InvalidParameterException("Maximum (10) validation entries exceeded");
            }
            // FYI; The cal ID is a long-form 'blueprint' produced (hashed) by CAL/CHECK; it unique for all measurement domains (all routes and all channels).
            // Therefore we should never encounter an identical id -- whereby we can never update/replace a cal record/entry.
            string calId = ExtractCalId(value);
            foreach (string entry in verificationList)
            {
                // ExtractCalId returns everything after the qualifying comma, so an entry counts
                // as a duplicate when it ends with that whole tail. For "<date>,0123abcdef,x" the
                // Cal ID is "0123abcdef,x".
                if (entry.EndsWith(calId))
                {
                    throw new InvalidParameterException(string.Format("Duplicate Cal ID, '{0}', in validation list", calId));
                }
            }
            // Finally add the new entry.
            verificationList.Add(value);
        }

        public void DeletePendingVerificationInformation(string value)
        {
            List<string> verificationList = PendingVerificationInformationList;
            // List.Remove deletes only the first equal entry, so duplicated entries are removed
            // one call at a time.
            if (!verificationList.Contains(value))
            {
                throw new InvalidParameterException("Invalid verification entry, not deleted");
            }
            verificationList.Remove(value);
        }

        /// <summary>
        /// Gets the adjustment entity list.
        /// </summary>
        List<string> AdjustmentInformationList { get { return mValues.mAuthorizedSettings.ContainsKey(CAL_ADJUSTMENT_KEY) ? (List<string>)mValues.mAuthorizedSettings[CAL_ADJUSTMENT_KEY] : new List<string>(); } }
        /// <summary>
        ///   Gets the AdjustmentInformation setting's stored value (reprenting the entire, currently stored list--up to 10.
        /// </summary>
        public string AdjustmentInformation
        {
            get
            {
                List<string> list = AdjustmentInformationList;
                StringBuilder builder = new StringBuilder();
                foreach (string entry in list)
                {
                    builder.Append(entry).Append('\n');
                }
                if (builder.Length > 0)
                {
                    builder.Length -= 1;
                }
                return builder.ToString();
            }
        }

        /// <summary>
        ///   Gets the AdjustmentInformation setting's pending list (10 entries).
        /// </summary>
        List<string> PendingAdjustmentInformationList
        {
            get
            {
                if (mPendingAuthorizedSettings.ContainsKey(CAL_ADJUSTMENT_KEY))
                {
                    return ((List<string>)mPendingAuthorizedSettings[CAL_ADJUSTMENT_KEY]);
                }
                else
                {
                    List<string> list = new List<string>(AdjustmentInformationList);
                    mPendingAuthorizedSettings[CAL_ADJUSTMENT_KEY] = list;
                    return list;
                }
            }
        }
        public void AddPendingAdjustmentInformation(string value)
        {
            // Verify that new entry is legal
            if (string.IsNullOrEmpty(value) || (value.Length > 256))
            {
                throw new InvalidParameterException("Adjustment entry must be <= 256 characters");
            }
            // Allow for entry begining with a date
            if (!IsValidDateFormat(value))
            {
                throw new InvalidParameterException("Adjustment entry must begin with a DateTime");
            }

            // We'll manipulate the "pending list" in place so that we can accumulate/make multiple changes before writing out; 
            // first get the pending (as may be already altered list)...
            List<string> adjustList = PendingAdjustmentInformationList;
            // Then validate that the addition is legal/acceptable.
            if (adjustList.Count >= 10)
            {
                throw new InvalidParameterException("Maximum (10) adjustment entries exceeded");
            }
            // Duplicate check is intentionally dropped -- duplicate adjustment are allowed to be written to NVM (1.1.96 and up)
            adjustList.Add(value);
        }

        public void DeletePendingAdjustmentInformation(string value)
        {
            List<string> adjustList = PendingAdjustmentInformationList;
            // Adjustment entries may repeat, so a duplicated entry is removed one call at a time.
            if (!adjustList.Contains(value))
            {
                throw new InvalidParameterException("Invalid adjustment entry, not deleted");
            }
            adjustList.Remove(value);
        }

        /// <summary>
        ///   Gets the ModuleAdjustDate setting.
        /// </summary>
        public string ModuleAdjustDate { get { return FormatDate(mValues.mAuthorizedSettings.ContainsKey(MODULE_ADJUST_DATE_KEY) ? mValues.mAuthorizedSettings[MODULE_ADJUST_DATE_KEY] : new DateTime()); } }
        /// <summary>
        ///   Gets and sets the pending ModuleAdjustDate setting.
        /// </summary>
        public string PendingModuleAdjustDate
        {
            get { return mPendingAuthorizedSettings.ContainsKey(MODULE_ADJUST_DATE_KEY) ? FormatDate(mPendingAuthorizedSettings[MODULE_ADJUST_DATE_KEY]) : ModuleAdjustDate; }
            set { mPendingAuthorizedSettings[MODULE_ADJUST_DATE_KEY] = ParseDate(value); }
        }
        /// <summary>
        ///   Gets the ModuleVerifyDate setting.
        /// </summary>
        public string ModuleVerifyDate { get { return FormatDate(mValues.mAuthorizedSettings.ContainsKey(MODULE_VERIFY_DATE_KEY) ? mValues.mAuthorizedSettings[MODULE_VERIFY_DATE_KEY] : new DateTime()); } }
        /// <summary>
        ///   Gets and sets the pending ModuleVerifyDate setting.
        /// </summary>
        public string PendingModuleVerifyDate
        {
            get { return mPendingAuthorizedSettings.ContainsKey(MODULE_VERIFY_DATE_KEY) ? FormatDate(mPendingAuthorizedSettings[MODULE_VERIFY_DATE_KEY]) : ModuleVerifyDate; }
            set { mPendingAuthorizedSettings[MODULE_VERIFY_DATE_KEY] = ParseDate(value); }
        }
        /// <summary>
        ///   Returns a descriptive string to include a name for ecah available (set) option.
        /// </summary>
        public string OptionSummary
        {
            get
            {
                StringBuilder builder = new StringBuilder();
                // "099" comes first, then option names in ascending bit order, comma separated.
                // With the base OptionName, which throws, only "099" can appear.
                if (Option099)
                {
                    builder.Append("099");
                }
                for (long mask = 1; mask != 0; mask <<= 1)
                {
                    if ((mask & HardwareOptions) != 0)
                    {
                        try
                        {
                            string name = this.OptionName(mask);
                            if (!string.IsNullOrEmpty(name))
                            {
                                if (builder.Length > 0)
                                {
                                    builder.Append(',');
                                }
                                builder.Append(name);
                            }
                        }
                        catch (Exception) { }
                    }
                }
                return builder.ToString();
            }
        }

        /// <summary>
        /// Determines whether any of the specified hardware options are set.
        /// </summary>
        /// <param name="mask">The hardware options to be tested.</param>
        /// <returns></returns>
        public bool HasOption(long mask)
        {
            // True when any bit of mask is set, not only when all are.
            return (HardwareOptions & mask) != 0;
        }

        /// <summary>
        /// Gets the name of the option.
        /// </summary>
        /// <param name="mask">The hardware option matching the name.</param>
        /// <remarks>This method is not intended for direct use but rather as a utility for derivations to forcibly generate concatenated hardware options (summary)</remarks>
        /// <returns>Name fo the option(s) matching the specified mask.</returns>
        public virtual string OptionName(long mask)
        {
            throw new InternalApplicationException("OptionName must be overridden");
        }
        /// <summary>
        /// Gets the hardware option corresponding to the name.
        /// </summary>
        /// <param name="name">The hardware option name.</param>
        /// <remarks>This method is not intended for direct use but rather as a utility for derivations to use with AddOption and RemoveOption utilitites.</remarks>
        /// <returns>Hardware option corresponding to the name specified</returns>
        public virtual long OptionMask(string name)
        {
            throw new InternalApplicationException("OptionMask must be overridden");
        }
        /// <summary>
        /// Verifies whether the capability is supported by the current configuration or can be supported after upgrade.
        /// </summary>
        /// <param name="optionName">An option name string that must be converted to a mask.</param>
        /// <returns></returns>
        public bool VerifyCapability(string optionName)
        {
            // Use DuplicateOptionsMask(HardwareOptions) to account for the duplicate options mask being supported (e.g. 0x40 being present when 0x41
            // is being verified).
            return ((HardwareOptions | DuplicateOptionsMask(HardwareOptions)) & OptionMask(optionName)) != 0;
        }

        /// <summary>
        ///   Verifies that the authorization/write type is legal with respect the natture of writes.
        ///   such as the pass phrase, Id, etc.
        /// </summary>
        /// <param name="type">The nature/access of the write operation.</param>
        /// <returns></returns>
        private string ComputeAuthorization(SecureWriteType type)
        {
            string seed = Seed;
            return ComputeAuthorization(type, seed);
        }

        /// <summary>
        ///   Verifies that the authorization/write type is legal with respect the natture of writes.
        ///   such as the pass phrase, Id, etc.
        /// </summary>
        /// <param name="type">The nature/access of the write operation.</param>
        /// <param name="seed">The "base" seed for authorization computation.</param>
        /// <returns></returns>
        internal static string ComputeAuthorization(SecureWriteType type, string seed)
        {
            string suffix;

            // Each restricted write type hashes the seed with its own suffix, so an authorization
            // computed for one type is rejected for another.
            switch (type)
            {
                case SecureWriteType.CALIBRATION:
                    suffix = Sequence(862381540, 261);
                    break;

                case SecureWriteType.CALIBRATION_UPGRADE:
                    suffix = Sequence(786630246, 136);
                    break;

                case SecureWriteType.COMPONENT_LEVEL:
                    suffix = Sequence(319449070, 151);
                    break;

                case SecureWriteType.RESTRICTED:
                    suffix = Sequence(907937246, 227);
                    break;

                case SecureWriteType.OVERWRITE_SERIAL_NUMBER:
                    suffix = Sequence(2658268, 207);
                    break;

                case SecureWriteType.UNRESTRICTED:
                    // An empty result tells VerifyAuthorization that no authorization is needed.
                    return string.Empty;

                default:
                    throw new InvalidParameterException(String.Format("Unrecognized write type: {0}", type));
            }

            // The authorization is the MD5 hex string of the ASCII bytes of the seed followed by
            // the suffix.
            return ComputeSignature(Encoding.ASCII.GetBytes(seed + suffix));
        }

        /// <summary>
        /// Gets the list of changes in the pending authorized settings (names).
        /// </summary>
        /// <returns>A list of names of auhorized settings that have changed, i.e., different from the last time they were writt.n.</returns>
        List<string> GetChanges()
        {
            // Only pending keys are examined, so a key present only in current is never reported.
            // Cal lists count as unchanged when they have the same number of entries and each
            // current entry appears in pending, whatever the order. Other values use Equals on the
            // boxed objects, so a boxed int and a boxed long holding the same number count as
            // changed.
            List<string> changes = new List<string>();
            foreach (string name in mPendingAuthorizedSettings.Keys)
            {
                if (mValues.mAuthorizedSettings.ContainsKey(name))
                {
                    object given = mValues.mAuthorizedSettings[name];
                    object pending = mPendingAuthorizedSettings[name];
                    if (given is List<string> && pending is List<string>)
                    {
                        // Here we're using the same instances, so could not simply use: given.Equals(pending);
                        List<string> givenList = (List<string>)given;
                        List<string> pendingList = (List<string>)pending;
                        if (givenList.Count == pendingList.Count)
                        {
                            foreach (string entry in givenList)
                            {
                                if (!pendingList.Contains(entry))
                                {
                                    changes.Add(name);
                                    break;
                                }
                            }
                        }
                        else
                        {
                            changes.Add(name);
                        }
                    }
                    else if ((given == null))
                    {
                        if (pending != null)
                        {
                            changes.Add(name);
                        }
                    }
                    else if (!given.Equals(pending))
                    {
                        changes.Add(name);
                    }
                }
                else
                {
                    changes.Add(name);
                }
            }
            return changes;
        }
        /// <summary>
        ///   Verifies that, with respect to the pending (desired) changes, the type is valid (including pass phrase restriction).
        /// </summary>
        /// <param name="type">The nature/access of the write operation.</param>
        void VerifyChangeScope(SecureWriteType type)
        {
            // Find all set and changed (pending names that both exist in the current set and contain the current/pending value)....
            List<string> changes = GetChanges();
            // We sign for unique id (can't be changed) and for the signature itself, so we should discount.
            changes.Remove(UNIQUE_ID_KEY);
            changes.Remove(AUTHORIZED_VALUES_SIGNATURE_KEY);

            switch (type)
            {
                // The manufacturing number must not change.
                case SecureWriteType.COMPONENT_LEVEL:
                    // For COMPONENT_LEVEL, every other authorized setting may change, including
                    // serial number and hardware options, with no license check.
                    if (changes.Contains(MANUFACTURING_NUMBER_KEY))
                    {
                        throw new InvalidParameterException("Unauthorized changes to nonvolatile settings");
                    }
                    break;
                // Only the serial number may change.
                case SecureWriteType.RESTRICTED:
                    changes.Remove(SERIAL_NUMBER_KEY);
                    if (changes.Count > 0)
                    {
                        throw new InvalidParameterException("Unauthorized changes to nonvolatile settings");
                    }
                    break;
                // Serial number and hardware options may change with the proper licenses.
                case SecureWriteType.OVERWRITE_SERIAL_NUMBER:
                    // Cant allow serial number change without proper license
                    if (changes.Contains(SERIAL_NUMBER_KEY))
                    {
                        // License checks run only for keys that actually changed. Each key is
                        // removed after passing, so the count check below sees only the rest.
                        VerifyCoreExchangeLicense();
                        changes.Remove(SERIAL_NUMBER_KEY);
                    }
                    // Cant allow Hardware options change without proper license
                    if (changes.Contains(HARDWARE_OPTIONS_KEY))
                    {
                        VerifyHardwareOptionLicenses();
                        changes.Remove(HARDWARE_OPTIONS_KEY);
                    }
                    if (changes.Count > 0)
                    {
                        throw new InvalidParameterException("Unauthorized changes to nonvolatile settings");
                    }
                    break;
                // No authorized setting may change.
                case SecureWriteType.UNRESTRICTED:
                    if (changes.Count > 0)
                    {
                        throw new InvalidParameterException("Unauthorized changes to nonvolatile settings");
                    }
                    break;
                // Authorizes all changes (no writeable restrictions)....
                case SecureWriteType.CALIBRATION:
                case SecureWriteType.CALIBRATION_UPGRADE:
                    break;
                default:
                    throw new InvalidParameterException(String.Format("Unrecognized write type: {0}", type));
            }
        }
        /// <summary>
        ///   Verifies that, with respect to the pending (desired) changes, the new serial number is authorized for the pending hardware options.
        /// </summary>
        protected virtual void VerifyHardwareOptionLicenses()
        {
            // Only bits being added need licenses; removing an option needs none. Each added bit
            // needs a license named ModelName + "_" + OptionName(bit), checked against the current
            // serial number, not the pending one. For each duplicate of the added bit that the
            // current options do not already cover, a license for that duplicate is required
            // first.
            long currentOptions = HardwareOptions;
            long requestedOptions = PendingHardwareOptions;
            for (long mask = 1; mask != 0; mask <<= 1)
            {
                // Determine features that are getting added ( 0-1 )
                if ((mask & requestedOptions) != 0 && (mask & currentOptions) == 0)
                {
                    // Requested feature
                    string modelOption = this.ModelName + "_" + this.OptionName(mask);

                    // Determine features that need to be downgraded ( 1-1-0 )
                    // Prerequisite check, e.g. 85GHz license can not be bought without the presence of 67GHz, similar is 200Gbps and 125GBps 
                    long duplicateOptions = DuplicateOptionsMask(mask);
                    for (long tempMask = 1; tempMask != 0; tempMask <<= 1)
                    {
                        if ((tempMask & duplicateOptions) != 0)
                        {
                            string temp = this.OptionName(tempMask);
                            if (!VerifyCapability(temp))
                            {
                                string modelOptionTemp = this.ModelName + "_" + temp;
                                if (!mLicenseProxy.Validate(modelOptionTemp, NONVOLATILE_SETTINGS_VERSION, this.SerialNumber))
                                {
                                    throw new InvalidParameterException(String.Format("Unauthorized changes to nonvolatile settings - pre-requisite license {0} required for {1} upgrade.", modelOptionTemp, modelOption));
                                }
                            }
                        }
                    }

                    // Check for Licenses
                    if (!mLicenseProxy.Validate(modelOption, NONVOLATILE_SETTINGS_VERSION, this.SerialNumber))
                    {
                        throw new InvalidParameterException(String.Format("Unauthorized changes to nonvolatile settings - license required for {0} upgrade.", modelOption));
                    }
                }
            }
        }
        /// <summary>
        ///   Verifies that, with respect to the pending (desired) changes, the new serial number is authorized with respect to the manufacturing model.
        /// </summary>
        void VerifyCoreExchangeLicense()
        {
            // A module whose serial number equals its manufacturing number is treated as a
            // replacement. Its license is checked with the current serial; otherwise the license
            // is checked with the manufacturing number. Both cases pass the pending serial. This
            // method is called only when the serial number is among the changes, so the pending
            // serial key exists.
            if (IsReplacementModule())
            {
                // Circumvent pass phrase restriction for module level exchange
                string key = this.ModelName + "_MFIDWRTSN";
                if (!mLicenseProxy.Validate(key, NONVOLATILE_SETTINGS_VERSION, this.mPendingAuthorizedSettings[SERIAL_NUMBER_KEY].ToString(), SerialNumber))
                {
                    throw new InvalidParameterException(String.Format("Unauthorized changes to nonvolatile settings - license required for {0} core replacement.", key));
                }
            }
            else // Not Module level exchange
            {
                // Pass phrase check is already done, use security licenses
                string key = this.ModelName + "_SNWRTSN";
                if (!mLicenseProxy.Validate(key, NONVOLATILE_SETTINGS_VERSION, this.mPendingAuthorizedSettings[SERIAL_NUMBER_KEY].ToString(), ManufacturingNumber))
                {
                    throw new InvalidParameterException(String.Format("Unauthorized changes to nonvolatile settings - license required for serial number overwrite. {0}", key));
                }
            }
        }
        bool IsReplacementModule()
        {
            // PendingSerialNumber accepts the manufacturing number as a serial, which lets an
            // instance reach this state.
            return this.SerialNumber.Equals(this.ManufacturingNumber);
        }
        /// <summary>
        ///   Corrects for (disallowed) changes in state that exceeds authorization.
        /// </summary>
        /// <param name="type"></param>
        private void ForceRequiredChanges(SecureWriteType type)
        {
            List<string> changes = GetChanges();

            // Following case happens when we are overwriting serial number, in that case we need to make sure that Hardware Options
            // are also reinitialized (SerialNumber setting might have changed it
            if (type == SecureWriteType.OVERWRITE_SERIAL_NUMBER && changes.Contains(SERIAL_NUMBER_KEY))
            {
                // In this class BaseHardwareOptions is 0, so every option is cleared unless a
                // derived class says otherwise.
                PendingHardwareOptions = BaseHardwareOptions;
            }
        }
        /// <summary>
        ///   Checks/validates the pass phrases for changes that must simultaneously update/change option and/or public settings.
        /// </summary>
        /// <param name="type">The nature/access of the write operation.</param>
        /// <param name="authorization">The pass phrase for instances that have preconfigured a pass phrase that restricts access and clears settings.</param>
        protected virtual void VerifyPassphrase(SecureWriteType type, string authorization)
        {
            // This applies only to UNRESTRICTED writes, and only when a passphrase is stored and
            // the authorization string differs from it. Even then the write is refused only if the
            // passphrase or one of the cal settings listed below changes. Asset number and system
            // identification changes pass without the passphrase. For UNRESTRICTED, this is the
            // only check the authorization string gets.
            if (type == SecureWriteType.UNRESTRICTED && !string.IsNullOrEmpty(Passphrase) && !Passphrase.Equals(authorization))
            {
                // This allows passphrase only searching wizards (sloppily using 'unrestricted') to find phrases.
                // We can do a better job of scoping unrestrained writes.
                if (PendingPassphrase != Passphrase ||
                    PendingEnableInstrumentCalWarnings != EnableInstrumentCalWarnings ||
                    PendingEnableModuleCalWarnings != EnableModuleCalWarnings ||
                    PendingEnablePeriodicCal != EnablePeriodicCal ||
                    PendingModuleCalInterval != ModuleCalInterval ||
                    PendingInstrumentCalInterval != InstrumentCalInterval ||
                    PendingCalDueReminder != CalDueReminder)
                {
                    throw new InvalidParameterException("Invalid passphrase");
                }
            }
        }
        /// <summary>
        ///   Verifies that the authorization/write type is legal with respect the natture of writes.
        ///   such as the pass phrase, Id, etc.
        /// </summary>
        /// <param name="type">The nature/access of the write operation.</param>
        /// <param name="authorization">A string representing a hash based on the seed.</param>
        private void VerifyAuthorization(SecureWriteType type, string authorization)
        {
            string computedSignature = ComputeAuthorization(type);
            // An empty computed value, which only UNRESTRICTED produces, accepts any
            // authorization. ComputeAuthorization reads Seed, which edits the pending hardware
            // options.
            if (!string.IsNullOrEmpty(computedSignature) && !computedSignature.Equals(authorization))
            {
                throw new InvalidParameterException("Invalid authorization");
            }
        }
        /// <summary>
        ///   Computes a signature based on the current persisted data.
        /// </summary>
        private string ComputeSignature() { return this.ComputeSignature(true); }
        /// <summary>
        ///   Computes a signature based on the current persisted data.
        /// </summary>
        /// <param name="useNewAlgorithm">Algorithm to use to compute checksum ( 0: new (APOGEE compatible), 1: old.</param>
        private string ComputeSignature(bool useNewAlgorithm)
        {
            // Using class attributes anticipates being line oriented.
            // Pending -> Signature
            string signature = Sequence(368946227, 417);
            // mValues is round-tripped through BinaryFormatter, and the copy's fields are then
            // serialized one at a time in a fixed order, followed by the constant string.
            // mSignature is not included, so the signature never covers itself. Changing the
            // order, the set of fields or the constant makes every stored signature stop matching.
            BinaryFormatter serializer = new BinaryFormatter() { Binder = new CoreSerializationBinder() };
            PersistedValues pending;

            // Pending -> Pending
            using (MemoryStream stream = new MemoryStream())
            {
                serializer.Serialize(stream, mValues);
                using (MemoryStream newStream = new MemoryStream(stream.ToArray()))
                {
                    pending = (PersistedValues)serializer.Deserialize(newStream);
                }
            }
            /// Pending -> Stream
            using (MemoryStream stream = new MemoryStream())
            {
                // Backwards compatible (matches old signature that considered each persistence field separately
                serializer.Serialize(stream, pending.mVersion);
                serializer.Serialize(stream, pending.mWriteCount);
                serializer.Serialize(stream, pending.mAuthorizedSettings);
                serializer.Serialize(stream, pending.mPublicSettings);
                serializer.Serialize(stream, signature);
                byte[] data;
                //This bit of logic helps maintain backwards compatibility and still be resilient to differences between .NET version
                if (useNewAlgorithm)
                {
                    // ToArray returns only the written bytes. The GetBuffer form below returns the
                    // whole internal buffer, including unused capacity past the written length, so
                    // the two forms hash different byte counts for the same values.
                    data = stream.ToArray();
                }
                else
                {
                    // ALERT: using GetBuffer() is not long term safe; refactor for a better solution but allowing all previous signatures to still be valid...
                    data = stream.GetBuffer();
                }
                byte[] src = Encoding.ASCII.GetBytes("mscorlib, Version=");
                byte[] post = Encoding.ASCII.GetBytes(", Culture=neutral, PublicKeyToken=b77a5c561934e089");
                byte[] target = Encoding.ASCII.GetBytes("mscorlib, Version=2.0.0.0, Culture=neutral, PublicKeyToken=b77a5c561934e089");
                List<byte> filtered = new List<byte>();
                for (int i = 0; i < data.Length; i++)
                {
                    if (IsMatch(data, i, src))
                    {
                        int j = i + src.Length;
                        while (j < data.Length && data[j] != ',') ++j;
                        if (IsMatch(data, j, post))
                        {
                            filtered.AddRange(target);
                            // This jumps past the replaced name; the loop's ++i then lands on the
                            // first byte after it.
                            i = j + post.Length - 1;
                            continue;
                        }
                    }
                    // Bytes outside a full match, including a partial match whose tail differs,
                    // are copied unchanged.
                    filtered.Add(data[i]);
                }
                return ComputeSignature(filtered.ToArray());
            }
        }

        private string ComputeSignature256()
        {
            string signature = Sequence(368946227, 417);

            // The copy shares the settings dictionaries but has an empty signature, so this hash
            // never covers the stored signature either.
            try
            {
                // 1) Copy PersistedValues, not including signature field
                PersistedValues pv = new PersistedValues()
                {
                    mVersion = mValues.mVersion,
                    mWriteCount = mValues.mWriteCount,
                    mAuthorizedSettings = mValues.mAuthorizedSettings,
                    mPublicSettings = mValues.mPublicSettings,
                    mSignature = string.Empty,
                };

                // 2) serialize data
                const bool isUnmanaged = false;
                byte[] data = UnmanagedPersistedValues.Serialize(pv, isUnmanaged);

                // 2.5) hack the version of serialization so that the unmanaged code can handle the data
                bool replaced = false;
                // ASCII decoding yields one character per byte, so the string index is also the
                // byte offset in data. The hash below is computed over the bytes after the two
                // version digits are overwritten.
                int index = Encoding.ASCII.GetString(data).IndexOf("22 serialization::archive ", StringComparison.InvariantCulture);
                if (index >= 0)
                {
                    int versionIndex = index + "22 serialization::archive ".Length;
                    // At least one byte must follow the two version digits.
                    if (data.Length > versionIndex + 2)
                    {
                        // Version is always 2 digits
                        data[versionIndex] = (byte)"14"[0];
                        data[versionIndex + 1] = (byte)"14"[1];
                        replaced = true;
                    }
                }
                if (!replaced)
                {
                    // Without the header this method returns fixed text instead of a hash, and
                    // Validate compares that text against the stored signature like any other.
                    return "Serialization header not recognized";
                }

                // 3) append signature string
                // -3a) get bounds
                int newSize = data.Length;
                byte[] signatureBytes = Encoding.ASCII.GetBytes(signature);
                // -3b) re-dim our serialization buffer
                Array.Resize(ref data, newSize + signatureBytes.Length);
                // -3c) append our signature. (C11 wouldn't be so convoluted)
                Array.Copy(signatureBytes, 0, data, newSize, signatureBytes.Length);

                // 4) compute SHA256
                return Support.ComputeSignature(Support.ComputeDigestAlgorithms.SHA256, data);
            }
            catch
            {
                // Any failure yields the text "invalid" rather than an exception.
                return "invalid";
            }
        }

        private string ComputeValuesSignature()
        {
            try
            {
                // Only values are hashed, in sorted key order; the key names are not. List.Sort on
                // strings uses the current culture's comparison. Only the types listed below
                // contribute bytes, so a bool, a DateTime or a null value adds nothing. Numbers go
                // through BitConverter and so use the machine's byte order. Strings are encoded as
                // ASCII, which turns non-ASCII characters into '?'.
                List<string> keys = new List<string>(mValues.mAuthorizedSettings.Keys);
                // Sort the settings by name to make order predictable
                keys.Sort();

                List<byte> bytesToSign = new List<byte>();
                foreach (string key in keys)
                {
                    // The values signature itself is left out, matched ignoring case.
                    if (!key.Equals(AUTHORIZED_VALUES_SIGNATURE_KEY, StringComparison.InvariantCultureIgnoreCase))
                    {
                        object value = mValues.mAuthorizedSettings[key];
                        if (value is byte)
                            bytesToSign.Add((byte)value);
                        else if (value is Int32)
                            bytesToSign.AddRange(BitConverter.GetBytes((Int32)value));
                        else if (value is UInt32)
                            bytesToSign.AddRange(BitConverter.GetBytes((UInt32)value));
                        else if (value is Int64)
                            bytesToSign.AddRange(BitConverter.GetBytes((Int64)value));
                        else if (value is UInt64)
                            bytesToSign.AddRange(BitConverter.GetBytes((UInt64)value));
                        else if (value is float)
                            bytesToSign.AddRange(BitConverter.GetBytes((float)value));
                        else if (value is double)
                            bytesToSign.AddRange(BitConverter.GetBytes((double)value));
                        else if (value is string)
                            bytesToSign.AddRange(Encoding.ASCII.GetBytes(value.ToString()));
                        else if (value is List<string>)
                        {
                            foreach (string item in (List<string>)value)
                            {
                                bytesToSign.AddRange(Encoding.ASCII.GetBytes(item));
                            }
                        }
                    }
                }

                // we only need minor protection against external mods (outside of .NET Framework) and so don't need a super strong signature
                bytesToSign.AddRange(Encoding.ASCII.GetBytes(Sequence(396268614, 152)));

                // Get the hash
                return Support.ComputeSignature(Support.ComputeDigestAlgorithms.SHA256, bytesToSign.ToArray());
            }
            catch
            {
                // Any failure yields the text "invalid".
                return "invalid";
            }

        }

        /// <summary>
        /// Bytes are compared as chars, ignoring case. A pattern that would run past the end of
        /// data never matches.
        /// </summary>
        static bool IsMatch(byte[] data, int offset, byte[] pattern)
        {
            for (int i = 0; i < pattern.Length; ++i)
            {
                if (offset + i >= data.Length) return false;
                if (Char.ToLower((char)data[offset + i]) != Char.ToLower((char)pattern[i])) return false;
            }
            return true;
        }
        /// <summary>
        ///   Prior to overwriting serial number, the pending changes must be retained.
        /// </summary>
        /// <returns></returns>
        byte[] GetPendingAuthorizedSettings()
        {
            // The seed depends on the exact BinaryFormatter bytes of the pending dictionary,
            // including the boxed type of each value.
            MemoryStream stream = new MemoryStream();
            BinaryFormatter serializer = new BinaryFormatter();
            serializer.Serialize(stream, mPendingAuthorizedSettings);
            byte[] data = stream.ToArray();
            stream.Close();
            return data;
        }
        /// <summary>
        ///   Computes an MD5 hash for the data array.
        /// </summary>
        /// <param name="data">Data over which to compute signature.</param>
        /// <returns>An MD5 signature/hex string.</returns>
        static string ComputeSignature(byte[] data)
        {
            return Support.ComputeSignature(Support.ComputeDigestAlgorithms.MD5, data);
        }

        /// <summary>
        ///   Creates suffix array.
        /// </summary>
        /// <param name="seed">Seed to use in sequence.</param>
        /// <param name="count">Sequence iteration count.</param>
        /// <returns>Sequence as string.</returns>
        static string Sequence(int seed, int count)
        {
            // Each step doubles the key and adds the parity of four of its bits, with int overflow
            // wrapping. The result is the decimal text of the final key and may start with '-'.
            // The same seed and count always give the same string, which every signature and
            // authorization below relies on.
            int key = seed;
            for (int i = 0; i < count; ++i)
            {
                int xor = 0;
                if ((key & 0x80000000) != 0) xor ^= 1;
                if ((key & 0x0040) != 0) xor ^= 1;
                if ((key & 0x0020) != 0) xor ^= 1;
                if ((key & 0x0002) != 0) xor ^= 1;
                key += key + xor;
            }
            return key.ToString(CultureInfo.InvariantCulture);
        }
        /// <summary>
        ///   Verifies the write type (authorization and nature of change), returing the data to write.
        /// </summary>
        /// <param name="type">The nature/access of the write operation.</param>
        /// <param name="authorization">The pass phrase for instances that have preconfigured a pass phrase that restricts access and clears settings.</param>
        /// <returns>The data (array) to write.</returns>
        /// <remarks>Other out/managed event handlers use this mechanism. The unmanaged code typically must receive versions serialized in its preferred format.</remarks>
        private byte[] ToBytes(SecureWriteType type, string authorization)
        {
            // All checks run against the pending settings as the caller left them. The seed used
            // by VerifyAuthorization is taken before ForceRequiredChanges, so the hardware option
            // reset that ForceRequiredChanges may make is not part of what was authorized.
            VerifyChangeScope(type);

            VerifyAuthorization(type, authorization);

            VerifyPassphrase(type, authorization);

            // For OVERWRITE_SERIAL_NUMBER with a changed serial, this replaces the pending
            // hardware options with the base options after their licenses were checked.
            ForceRequiredChanges(type);

            // From here on the instance is committed. Current settings, version, values signature,
            // write count and validity change even if the writer called by Write then throws.
            mValues.mAuthorizedSettings = mPendingAuthorizedSettings;
            mValues.mPublicSettings = mPendingPublicSettings;
            // Clear gives pending its own dictionaries and cal lists again. Without it, pending
            // edits after a write would alter the current settings directly.
            Clear();   // Not necessary, but publically consistent.

            // Version and write count are updated before the signatures below, so those signatures
            // cover the new values.
            mValues.mVersion = NONVOLATILE_SETTINGS_VERSION;
            // The values signature is stored after Clear, so the pending copy keeps the previous
            // value. VerifyChangeScope discounts this key, so that difference is never seen as an
            // unauthorized change.
            mValues.mAuthorizedSettings[AUTHORIZED_VALUES_SIGNATURE_KEY] = ComputeValuesSignature();
            mValues.mWriteCount++;
            mIsValid = true;

            byte[] data;

            if (UseTrussCppSerialization)
            {
                // Only the _new_ signature method (aligned with truss) should be used, if the "old" managed method is used, unmanaged client (most likely Tool) would fail
                mValues.mSignature = ComputeSignature256();
                data = UnmanagedPersistedValues.Serialize(mValues, true);
            }
            else
            {
                // The MD5 signature is computed over mValues, then the whole object is written
                // with BinaryFormatter and compressed with GZip. UnpackState reads this form with
                // its first managed attempt, after descrambling.
                mValues.mSignature = ComputeSignature();

                MemoryStream stream = new MemoryStream();
                BinaryFormatter serializer = new BinaryFormatter();
                serializer.Serialize(stream, mValues);
                stream.Flush();
                stream.Close();
                data = stream.ToArray();

                // Create on top of memory stream
                stream = new MemoryStream();
                GZipStream compressionStream = new GZipStream(stream, CompressionMode.Compress);
                // write bytes serialized using serialized binary formatter into Gzip compression stream
                compressionStream.Write(data, 0, data.Length);
                compressionStream.Flush();
                stream.Flush();
                // Closing the GZip stream writes its final block. ToArray on the closed
                // MemoryStream still returns all the bytes written.
                compressionStream.Close();
                data = stream.ToArray();
                // send compressed data to client.
            }

            // Both formats are scrambled, and UnpackState descrambles before trying either reader.
            Scramble(data);
            return data;
        }
        /// <summary>
        ///   Scrambles nonvolatile data to make it difficult to reverse engineer (e.g. write calibration data to hardware, change serial number in order to use the hardware -- giving away hardware).
        /// </summary>
        /// <param name="data">The data to modify inplace.</param>
        static void Scramble(byte[] data)
        {
            // Each byte is XORed with the low byte of a key that is doubled and fed one parity bit
            // per step. All four feedback bits lie in the low eight bits, so int overflow in the
            // upper bits never changes the output. The key stream depends only on the byte index,
            // so calling Scramble twice on the same array restores the original bytes. The array
            // is changed in place.
            int key = 123;
            for (int i = 0; i < data.Length; ++i)
            {
                int xor = 0;
                if ((key & 0x80) != 0) xor ^= 1;
                if ((key & 0x08) != 0) xor ^= 1;
                if ((key & 0x04) != 0) xor ^= 1;
                if ((key & 0x02) != 0) xor ^= 1;
                key += key + xor;
                data[i] ^= (byte)key;
            }
        }

        /// <summary>
        /// Extracts the Cal ID from the given validation string.
        /// </summary>
        /// <param name="value">Validation entry string.</param>
        /// <returns>CAL ID extracted from the validation entry string.</returns>
        static string ExtractCalId(string value)
        {
            int index = 0;
            // The search starts at index 1, so a comma in the first position is never used. The
            // pattern is not anchored, and each later remainder is part of the first one. So the
            // result is everything after the first comma, provided that text contains ten hex
            // digits followed by a comma somewhere. Throws when it does not.
            while ((index = value.IndexOf(',', index + 1)) >= 0)
            {
                string portion = value.Substring(index + 1);
                if (Regex.IsMatch(portion, "[a-f0-9]{10},.*", RegexOptions.IgnoreCase))
                {
                    return portion;
                }
            }
            throw new InvalidParameterException("Validation entry must contain a 'Cal ID'");
        }
        /// <summary>
        /// Determines whether a date string follows one of the accepted formats or not.
        /// </summary>
        /// <param name="value">string representation of a date</param>
        /// <returns>true if the value is a valid date string, false otherwise.</returns>
        static bool IsValidDateFormat(string value)
        {
            DateTime parsedDate;
            try
            {
                char[] comma = { ',' };
                // Only the text before the first comma is parsed: first with DATETIME_FORMATS,
                // then with the invariant culture, then with the current culture. A value made
                // only of commas gives no segments; the resulting index error is caught and
                // reported as false.
                string[] segments = value.Split(comma, StringSplitOptions.RemoveEmptyEntries);
                return DateTime.TryParseExact(segments[0], DATETIME_FORMATS, null, DateTimeStyles.AllowWhiteSpaces, out parsedDate) ||
                    DateTime.TryParse(segments[0], CultureInfo.InvariantCulture, DateTimeStyles.AssumeLocal, out parsedDate) ||
                    DateTime.TryParse(segments[0], out parsedDate);
            }
            catch { return false; }
        }

        /// <summary>
        ///   Parses a date string into a date time (as sometimes accepted by other modules).
        /// </summary>
        /// <param name="value">string representation of a date</param>
        /// <returns>The date data type.</returns>
        public static object ParseDate(string value)
        {
            // "unknown" or empty stores null, which FormatDate shows as "". "n/a" stores a
            // DateTime with 0 ticks, which FormatDate shows as "n/a".
            if (string.IsNullOrEmpty(value) || value.Equals(DATETIME_UNKNOWN, StringComparison.InvariantCultureIgnoreCase))
            {
                return null;
            }
            if (value.Equals(DATETIME_NOT_APPLICABLE, StringComparison.InvariantCultureIgnoreCase))
            {
                return new DateTime(0);
            }
            DateTime parsedDate;
            if (!DateTime.TryParseExact(value, DATETIME_FORMATS, null, DateTimeStyles.AllowWhiteSpaces, out parsedDate) &&
                !DateTime.TryParse(value, CultureInfo.InvariantCulture, DateTimeStyles.AssumeLocal, out parsedDate))
            {
                // This is the last try, in the current culture; it throws FormatException when the
                // text is not a date.
                parsedDate = DateTime.Parse(value);
            }
            return parsedDate;
        }

        /// <summary>
        ///   Predicate that identifies a date interpretable as meaning "unknown."
        /// </summary>
        /// <param name="value">String representation of a date</param>
        /// <returns>True if the date is unknown.</returns>
        public static bool IsUnknownDate(string value)
        {
            return string.IsNullOrEmpty(value) || DATETIME_UNKNOWN.Equals(value, StringComparison.InvariantCultureIgnoreCase);
        }

        /// <summary>
        ///   Predicate that identifies a date interpretable as meaning "Not/Applicable."
        /// </summary>
        /// <param name="value">String representation of a date</param>
        /// <returns>True if the date is Not/Applicable.</returns>
        public static bool IsNotApplicableDate(string value)
        {
            return DATETIME_NOT_APPLICABLE.Equals(value, StringComparison.InvariantCultureIgnoreCase);
        }

        /// <summary>
        /// Formats a date value that might negatively effect other work.
        /// </summary>
        /// <param name="value">Date value to be formatted.</param>
        /// <returns>Formatted date string.</returns>
        protected static string FormatDate(object value)
        {
            // A long is first converted by UnmanagedSerializationLib.FromTimeT. A missing date
            // arrives as new DateTime(), whose 0 ticks format as "n/a". Other dates use the
            // current culture's default format, so the text can differ between machines.
            if (value is long)
            {
                value = UnmanagedSerializationLib.FromTimeT((long)value);
            }
            if ((value == null) || !(value is DateTime))
            {
                return string.Empty;
            }
            DateTime dt = (DateTime)value;
            if (dt.Ticks == 0)
            {
                return DATETIME_NOT_APPLICABLE;
            }
            return dt.ToString();
        }
        /// <summary>
        /// Gets the hashcode for the instance.
        /// </summary>
        /// <returns>An simple sum of some hashcodes (including that of the signature).</returns>
        /// <remarks>There is a mechanism requiring that the signature be unique among all nonvolatile settings instances (such as from one measurement domain to the next).</remarks>
        public override int GetHashCode()
        {
            return mValues.mVersion.GetHashCode() +
                mValues.mWriteCount.GetHashCode() +
                mValues.mAuthorizedSettings.GetHashCode() +
                mValues.mPublicSettings.GetHashCode() +
                mValues.mSignature.GetHashCode();
        }
        /// <summary>
        ///   Gets whether the instance is equal to another instance by examinging content.
        /// </summary>
        /// <param name="obj">The other instance.</param>
        /// <returns></returns>
        public override bool Equals(object obj)
        {
            SecureSettings instance = obj as SecureSettings;
            if (instance == null)
            {
                return false;
            }

            // The count checks, combined with the key lookups below, mean both instances must have
            // exactly the same keys. Cal lists compare ignoring order; all other values use
            // Equals.
            if (!mValues.mVersion.Equals(instance.mValues.mVersion) ||
                mValues.mWriteCount != instance.mValues.mWriteCount ||
                mValues.mAuthorizedSettings.Count != instance.mValues.mAuthorizedSettings.Count ||
                mValues.mPublicSettings.Count != instance.mValues.mPublicSettings.Count ||
                !mValues.mSignature.Equals(instance.mValues.mSignature))
            {
                return false;
            }
            foreach (string key in mValues.mAuthorizedSettings.Keys)
            {
                if (instance.mValues.mAuthorizedSettings.ContainsKey(key))
                {
                    if ((CAL_VERIFICATION_KEY.Equals(key, StringComparison.InvariantCultureIgnoreCase) ||
                        CAL_ADJUSTMENT_KEY.Equals(key, StringComparison.InvariantCultureIgnoreCase)))
                    {
                        List<string> instanceValues = mValues.mAuthorizedSettings[key] as List<string>;
                        List<string> paramValues = instance.mValues.mAuthorizedSettings[key] as List<string>;
                        if ((instanceValues == null) || (paramValues == null) || (instanceValues.Count != paramValues.Count))
                        {
                            return false;
                        }
                        foreach (string entry in instanceValues)
                        {
                            if (!paramValues.Contains(entry))
                            {
                                return false;
                            }
                        }
                    }
                    else if (!object.Equals(mValues.mAuthorizedSettings[key], instance.mValues.mAuthorizedSettings[key]))
                    {
                        return false;
                    }
                }
                else
                {
                    return false;
                }
            }
            foreach (string key in mValues.mPublicSettings.Keys)
            {
                if (instance.mValues.mPublicSettings.ContainsKey(key))
                {
                    if (!mValues.mPublicSettings[key].Equals(instance.mValues.mPublicSettings[key]))
                    {
                        return false;
                    }
                }
                else
                {
                    return false;
                }
            }
            return true;
        }
        /// <summary>
        ///   Acceptable date constructors.
        /// </summary>
        public static readonly string[] DATETIME_FORMATS = new string[] {
			"M/d/yyyy HH:mm:ss", "M/d/yyyy HH:mm", "M/d/yyyy", 
			"M-d-yyyy HH:mm:ss", "M-d-yyyy HH:mm", "M-d-yyyy"
		};
        /// <summary>
        /// Delegte pointer inteded to assign a functor to use during a write from managed to unmanaged space.
        /// </summary>
        /// <remarks>The purpose of the functor is not to persist to NV memory but merely to update an unmanaged resource or copy.  It often is a reference to unmanged methods such as a (unmanaged client) library C-like export/method.</remarks>
        /// <param name="data">Binary serialized (array) version of the settings data.</param>
        public delegate void NonvolatileWrite(byte[] data);

#region Internal implementation
        /// <summary>
        /// The persisted (current) settings state.
        /// </summary>
        protected PersistedValues mValues;
        /// <summary>
        /// Whether signatures computed by the old APOGEE tools are accepted.
        /// </summary>
        protected readonly bool mApogeeCompatible;
        /// <summary>
        /// Whether the settings are valid.
        /// </summary>
        protected bool mIsValid;
        /// <summary>
        /// Pending (not yet written) authorized settings.
        /// </summary>
        protected Dictionary<string, object> mPendingAuthorizedSettings;
        /// <summary>
        /// Pending (not yet written) public settings.
        /// </summary>
        protected Dictionary<string, object> mPendingPublicSettings;
        /// <summary>
        /// Delegate that receives the serialized state on write.
        /// </summary>
        protected readonly NonvolatileWrite mNonvolatileWrite;
        /// <summary>
        /// Proxy for the license client.
        /// </summary>
        protected readonly ILicenseProxy mLicenseProxy;
        /// <summary>
        /// Instrument model name.
        /// </summary>
        protected readonly string mModelName;
        /// <summary>
        /// Authorized settings applied when configuring for simulation.
        /// </summary>
        protected Dictionary<string, object> mAuthorizedSimulationSettings;
        /// <summary>
        /// Public settings applied when configuring for simulation.
        /// </summary>
        protected Dictionary<string, object> mPublicSimulationSettings;
        /// <summary>
        /// A unique id key that is always an authorized setting.
        /// </summary>
        protected const string UNIQUE_ID_KEY = "UniqueID";
        /// <summary>
        /// An Asset Number key that is always a public setting.
        /// </summary>
        protected const string ASSET_NUMBER_KEY = "AssetNumber";
        /// <summary>
        /// An User defined key that is always a public setting.
        /// </summary>
        protected const string SYSTEM_IDENTIFICATION_KEY = "SystemIdentification";
        /// <summary>
        /// A Pass Phrase key that is always a public setting.
        /// </summary>
        protected const string PASSPHRASE_KEY = "Passphrase";
        /// <summary>
        ///   Cal due date key (always a public setting).
        /// </summary>
        protected const string MODULE_CAL_INTERVAL_KEY = "ModuleCalInterval";
        /// <summary>
        ///   Cal due date key (always a public setting).
        /// </summary>
        protected const string INSTRUMENT_CAL_INTERVAL_KEY = "InstrumentCalInterval";
        /// <summary>
        /// Key of the public setting that toggles whether a "cannot use module" warning is triggered when the module's calibration date elapses.
        /// </summary>
        protected const string ENABLE_MODULE_CAL_WARNING_KEY = "EnableModuleCalWarnings";
        /// <summary>
        /// Key of the public setting that toggles whether a "cannot use module" warning is triggered when the module's calibration date elapses.
        /// </summary>
        protected const string ENABLE_INSTRUMENT_CAL_WARNING_KEY = "EnableInstrumentCalWarnings";
        /// <summary>
        /// Key of the public setting that toggles whether a "cannot use module" warning is triggered when the module's calibration date elapses.
        /// </summary>
        protected const string ENABLE_PERIODIC_CAL_KEY = "EnablePeriodicCal";
        /// <summary>
        /// Key of the public setting that is a reminder time span to trigger calibration as its due date elapses.
        /// </summary>
        protected const string CAL_DUE_REMINDER = "CalDueReminder";
        /// <summary>
        /// Key of the authorized setting that holds the module's manufacturing number.
        /// </summary>
        protected const string MANUFACTURING_NUMBER_KEY = "ManufacturingNumber";
        /// <summary>
        /// Key of the authorized setting that holds the module's serial number.
        /// </summary>
        protected const string SERIAL_NUMBER_KEY = "SerialNumber";
        /// <summary>
        /// Key of the authorized setting that indicates whether option 099 is on or off.
        /// </summary>
        protected const string OPTION_099_KEY = "Option099";
        /// <summary>
        /// Key of the authorized setting that holds the module's hardware options.
        /// </summary>
        protected const string HARDWARE_OPTIONS_KEY = "Hardware";
        /// <summary>
        /// Key of the authorized setting representation of the calibration information for the hardare.
        /// </summary>
        protected const string CAL_VERIFICATION_KEY = "Verification";
        /// <summary>
        /// Key of the authorized setting representation of the adjustment history for the module.
        /// </summary>
        protected const string CAL_ADJUSTMENT_KEY = "Adjustment";
        /// <summary>
        /// Key of the authorized setting that holds the date of the module's most recent 'adjust or calibrate' calibraiton.
        /// </summary>
        protected const string MODULE_ADJUST_DATE_KEY = "ModuleAdjustDate";
        /// <summary>
        /// Key of the authorized setting that holds the date of the module's most recent 'check' or part of 'calibrate' calibraiton.
        /// </summary>
        protected const string MODULE_VERIFY_DATE_KEY = "ModuleVerifyDate";
        /// <summary>
        /// Key of the Signiture setting of Authorized settings
        /// </summary>
        protected const string AUTHORIZED_VALUES_SIGNATURE_KEY = "random";
        /// <summary>
        /// Date string meaning "unknown".
        /// </summary>
        public const string DATETIME_UNKNOWN = "unknown";
        /// <summary>
        /// Date string meaning "not applicable".
        /// </summary>
        public const string DATETIME_NOT_APPLICABLE = "n/a";
        /// <summary>
        /// Version of the nonvolatile settings format.
        /// </summary>
        public const string NONVOLATILE_SETTINGS_VERSION = "1.0";

        /// <summary>
        /// Only the constructor taking serialized state replaces this value. The writer-only and
        /// simulation constructors keep it, and ForceDefaults, Clear and ConfigureForSimulation
        /// store it under UNIQUE_ID_KEY.
        /// </summary>
        protected readonly ulong mUniqueId = 0xBAD;

        /// <summary>
        ///   Logger used for diagnostics.
        /// </summary>
        protected readonly ILogger mLogger = LogManager.RootLogger;
        #endregion
    }
}
