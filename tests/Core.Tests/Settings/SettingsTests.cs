/*
 * Tests the settings framework a driver builds on. A SettingsBase subclass records each changed
 * property as a flag, and Apply validates before clearing those flags. PropertyAccessors save,
 * check and recall a state property by property. Limits and metadata check and coerce values. The
 * nested Channel stands for a driver's settings object and is used by the first two tests.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Keysight.ModularInstruments.Core;
using Keysight.ModularInstruments.Core.Module.Capability;
using Keysight.ModularInstruments.Core.Settings;
using Keysight.ModularInstruments.Core.Utility;
using Xunit;

namespace Core.Tests.Settings
{
    public class SettingsTests
    {
        /// <summary>
        /// Change flags, one bit per property, passed to SetIfPropertyChanged; the last test also
        /// uses them as a plain enum for metadata.
        /// </summary>
        [Flags]
        private enum Changed : uint
        {
            Gain = 0x1,
            Mode = 0x2,
        }

        /// <summary>
        /// A settings object as a driver writes one: setters record changes, and setting Mode
        /// resets Gain, so Gain must be recalled after Mode.
        /// </summary>
        private class Channel : SettingsBase
        {
            private double mGain;
            private int mMode;

            public Channel()
            {
                ErrorLog = new ErrorLog("channel");
            }

            public double Gain
            {
                get { return mGain; }
                set { SetIfPropertyChanged(ref mGain, value, Changed.Gain); }
            }

            public int Mode
            {
                get { return mMode; }
                set
                {
                    SetIfPropertyChanged(ref mMode, value, Changed.Mode);
                    // Goes through the Gain setter, so when Gain was not already zero its reset is
                    // recorded like any other change.
                    Gain = 0.0;
                }
            }

            /// <summary>
            /// Switch for Validate: false makes Apply throw, as the second test uses.
            /// </summary>
            public bool Valid = true;

            public string Label { get; set; }

            public override void Validate()
            {
                if (!Valid)
                {
                    ErrorLog.ThrowException(new ValidateFailedException("invalid"));
                }
            }

            public PropertyAccessors<Channel> Accessors()
            {
                var accessors = new PropertyAccessors<Channel>(this, "Channel");
                // Gain's priority differs from Mode's, so recall sets Gain after Mode has reset
                // it, as the recalled 1.5 shows. Only Mode is changeable in a scenario, which is
                // what CheckState in List context tests against.
                accessors.Add(1, "Gain", x => x.Gain, (x, y) => x.Gain = y, PropertyAccessPriority.Higher, PropertyAccessPermission.None);
                accessors.Add(2, "Mode", x => x.Mode, (x, y) => x.Mode = y, PropertyAccessPriority.Normal, PropertyAccessPermission.ChangeableInScenario);
                accessors.Add(3, "Label", x => x.Label, (x, y) => x.Label = y, PropertyAccessPriority.Normal, PropertyAccessPermission.None);
                return accessors;
            }
        }

        [Fact]
        public void StateIsSavedCheckedAndRecalled()
        {
            var channel = new Channel { Mode = 2 };
            channel.Gain = 1.5;
            var accessors = channel.Accessors();
            ISettingsMomento saved;
            // The saved state is Mode 2, Gain 1.5 and Label null.
            accessors.SaveState(out saved);

            // Label stays null, so only Gain's change is reported.
            channel.Mode = 3;
            var errors = new List<COMException>();
            // Setting Mode to 3 also zeroed Gain, so Gain differs from the saved 1.5. Mode differs
            // too, but it may change in a scenario, so it adds no error.
            accessors.CheckState(saved, Context.List, errors);
            var error = Assert.Single(errors);
            Assert.IsType<ListException>(error);
            Assert.Equal("'Gain' is not allowed to change in the List.", error.Message);

            errors.Clear();
            // In Context.Unknown the same differences give no errors.
            accessors.CheckState(saved, Context.Unknown, errors);
            Assert.Empty(errors);

            // Mode goes back to 2, which zeroes Gain again, and Gain's later recall restores 1.5.
            accessors.RecallState(saved);
            Assert.Equal(2, channel.Mode);
            Assert.Equal(1.5, channel.Gain);
        }

        [Fact]
        public void ChangesStayPendingUntilAnApplyThatValidates()
        {
            var channel = new Channel();
            // Setting a property to the value it already holds records no change.
            channel.Gain = 0.0;
            Assert.False(channel.AnyPropertyChangePending);

            channel.Gain = 2.0;
            Assert.True(channel.AnyPropertyChangePending);

            channel.Valid = false;
            // A failing Validate leaves the change pending, so the later successful Apply still
            // sees it and clears it.
            Assert.Throws<ValidateFailedException>(() => channel.Apply());
            Assert.True(channel.AnyPropertyChangePending);

            channel.Valid = true;
            channel.Apply();
            Assert.False(channel.AnyPropertyChangePending);
        }

        [Fact]
        public void LimitsRejectOutOfRangeValuesWithTheirMessage()
        {
            var threshold = new PropertyLimits<double>(-3.5, 3.5, Units.Volts);
            threshold.CheckValidity(3.5, "Threshold", new ErrorLog("t"));
            var rejected = Assert.Throws<InvalidParameterException>(() => threshold.CheckValidity(4.0, "Threshold", new ErrorLog("t")));
            // The message gives the name, the value with its unit and the range; 3.5 itself
            // passes, so the upper end is inclusive.
            Assert.Equal("Threshold (4 V) out of range (-3.5..3.5 V)", rejected.Message);

            var holdOff = new PropertyLimits<double>(0.0, true, Units.Seconds);
            Assert.True(holdOff.IsValid(1.0E6));
            Assert.False(holdOff.IsValid(double.NaN));

            var count = CapabilityProperty<int>.Create("Count", 1, 10);
            Assert.Equal(7, count.Coerce("7"));
            // Given a fallback, an out-of-range string coerces to it instead of throwing.
            Assert.Equal(5, count.Coerce("11", 5));
            rejected = Assert.Throws<InvalidParameterException>(() => count.Coerce("11"));
            Assert.Equal("Count (11) out of range (1..10)", rejected.Message);

            var mode = new EnumSettingMetaData(Changed.Gain, new Enum[] { Changed.Gain, Changed.Mode }, null);
            // AvailableSet gives the listed values back in their order, as objects.
            Assert.Equal(new object[] { Changed.Gain, Changed.Mode }, mode.AvailableSet);
        }
    }
}
