/*
 * Exercises a module's secure settings store. An object built from no stored bytes falls back to
 * defaults. A write hands its serialized bytes to a callback. Rebuilding from those bytes under
 * the same device id restores the values. The simulation constructor fills in serial and
 * manufacturing numbers, serial-number writes are refused without a licence or valid
 * authorization, and the unmanaged serialization path refuses in this process.
 */
using System;
using Keysight.ModularInstruments.Core.License;
using Keysight.ModularInstruments.Core.Secure;
using Keysight.ModularInstruments.Core.Utility;
using Xunit;

namespace Core.Tests.Settings
{
    public class SecureSettingsTests
    {
        /// <summary>
        /// The device id the stored bytes are bound to; the first test adds one to it to show that
        /// bytes made under one id are rejected under another.
        /// </summary>
        private const ulong DeviceId = 0x5EC0DE;

        [Fact]
        public void PublicSettingWrittenUnrestrictedReadsBackFromStoredBytes()
        {
            byte[] stored = null;
            // With no stored bytes the object starts invalid with default values; the lambda
            // captures whatever Write serializes so it can be read back.
            var settings = new SecureSettings(null, null, DeviceId, data => stored = data, "M0001A", new MockLicenseProxy());
            Assert.False(settings.IsValid);
            Assert.Equal("SN00000000", settings.SerialNumber);
            Assert.Equal(365, settings.ModuleCalInterval);
            Assert.Equal(string.Empty, settings.AssetNumber);

            settings.PendingAssetNumber = "ASSET-17";
            // An unrestricted write with no authorization string is enough for a pending asset
            // number, unlike the pending serial number in the third test.
            settings.Write(SecureWriteType.UNRESTRICTED, null);
            Assert.NotNull(stored);

            var reread = new SecureSettings(stored, null, DeviceId, null, "M0001A", new MockLicenseProxy());
            Assert.True(reread.IsValid);
            Assert.Equal("ASSET-17", reread.AssetNumber);
            // One write has been made, so the count read back from the bytes is 1.
            Assert.Equal(1, reread.WriteCount);

            // Bytes stored for another device id are rejected and give the defaults.
            var otherDevice = new SecureSettings(stored, null, DeviceId + 1, null, "M0001A", new MockLicenseProxy());
            Assert.False(otherDevice.IsValid);
            Assert.Equal(string.Empty, otherDevice.AssetNumber);
        }

        [Fact]
        public void SimulationSetsSerialNumbers()
        {
            var requested = new SecureSettings("US12345678", "M0001A", new MockLicenseProxy());
            Assert.True(requested.IsValid);
            Assert.Equal("US12345678", requested.SerialNumber);
            Assert.Equal("0000000001", requested.ManufacturingNumber);

            var generated = new SecureSettings((string)null, "M0001A", new MockLicenseProxy());
            Assert.Equal("US00000001", generated.SerialNumber);
        }

        [Fact]
        public void SerialNumberChangesAreRefusedWithoutLicenceOrAuthorization()
        {
            var settings = new SecureSettings("US12345678", "M0001A", new MockLicenseProxy());
            settings.PendingSerialNumber = "US87654321";

            // None of the three refusals applies the pending serial number, as the last assert
            // checks. A wrong authorization string with RESTRICTED gives a different message from
            // the serial-number and unrestricted paths.
            Exception refused = Assert.ThrowsAny<Exception>(() => settings.Write(SecureWriteType.OVERWRITE_SERIAL_NUMBER, "guess"));
            Assert.StartsWith("Unauthorized changes", refused.Message);

            refused = Assert.ThrowsAny<Exception>(() => settings.Write(SecureWriteType.UNRESTRICTED, null));
            Assert.StartsWith("Unauthorized changes", refused.Message);

            refused = Assert.ThrowsAny<Exception>(() => settings.Write(SecureWriteType.RESTRICTED, "guess"));
            Assert.Equal("Invalid authorization", refused.Message);

            Assert.Equal("US12345678", settings.SerialNumber);
        }

        [Fact]
        public void UnmanagedSerializationRefusesWithoutTheSignedLibrary()
        {
            // The native serialization library is not loaded here (signature check), so its path refuses.
            Assert.Throws<InternalApplicationException>(() => UnmanagedPersistedValues.Serialize(new PersistedValues(), false));
        }
    }
}
