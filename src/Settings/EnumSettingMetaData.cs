using System;
using System.Collections.Generic;

namespace Keysight.ModularInstruments.Core.Settings
{
    /// <summary>
    /// Metadata for an enum setting: a default, the set of allowed values, and the id reported when
    /// the setting changes.
    /// </summary>
    public class EnumSettingMetaData : ISettingsMetaData
    {
        /// <summary>
        /// creates a new EnumSettingMetaData object
        /// </summary>
        /// <param name="DefaultValue">default value</param>
        /// <param name="ValidEnums">Array of valid enums for this setting</param>
        /// <param name="changeEventId">custom change event Id</param>
        public EnumSettingMetaData(Enum DefaultValue, Enum[] ValidEnums, object changeEventId)
        {
            this.Default = DefaultValue;
            this.AvailableSet = new System.Collections.Generic.List<object>(ValidEnums);
            this.ChangeEventId = changeEventId;
        }

        /// <summary>
        /// creates a new EnumSettingMetaData object
        /// </summary>
        /// <param name="DefaultValue">default value</param>
        /// <param name="enumType">enum type that defines the valid values for this setting</param>
        /// <param name="changeEventId">custom change event Id</param>
        public EnumSettingMetaData(Enum DefaultValue, Type enumType, object changeEventId)
        {
            this.Default = DefaultValue;
            this.AvailableSet = new List<object>();
            // Adds one boxed entry per enum name, in the order Enum.GetValues gives. Aliased names
            // therefore add the same value more than once. Throws ArgumentException if enumType is
            // not an enum.
            foreach (var item in Enum.GetValues(enumType))
            {
                this.AvailableSet.Add(item);
            }
            this.ChangeEventId = changeEventId;
        }

        /// <summary>
        /// Gets the default value
        /// </summary>
        public object Default { get; private set; }
 
        /// <summary>
        /// Gets the list of valid enums.
        /// </summary>
        public List<object> AvailableSet { get; private set; }

        /// <summary>
        /// Enumerations has no Limits.
        /// </summary>
        public object Limits
        {
            // Always null. Allowed values come only from AvailableSet.
            get { return null; }
        }

        /// <summary>
        /// Gets the change event id to be used in Settings.HandleSettingsChanged method
        /// </summary>
        public object ChangeEventId { get; private set; }
    }
}
