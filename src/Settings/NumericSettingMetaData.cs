using System;
using System.Collections.Generic;

namespace Keysight.ModularInstruments.Core.Settings
{
    /// <typeparam name="T">property type</typeparam>
    public class NumericSettingMetaData<T> : ISettingsMetaData
        where T : IComparable
    {
        /// <summary>
        /// Creates a numeric setting meta data object
        /// </summary>
        /// <param name="DefaultValue">default value</param>
        /// <param name="limits">defines the value limits</param>
        /// <param name="changeEventId">custom change event Id</param>
        public NumericSettingMetaData(double DefaultValue, IPropertyLimits<T> limits, object changeEventId)
        {
            // The default is always stored as a boxed double, whatever T is. Callers reading
            // Default get a double even when T is int.
            this.Default = DefaultValue;
            this.Limits = limits;
            this.ChangeEventId = changeEventId;
        }

        /// <summary>
        /// Gets the default value
        /// </summary>
        public object Default { get; private set; }

        /// <summary>
        /// Numeric properties only have a <see cref="Limits"/> but no available set, so this method always returns null
        /// </summary>
        public List<object> AvailableSet
        {
            // Always null. Allowed values come only from Limits.
            get { return null; }
        }

        /// <summary>
        /// Gets the limit
        /// </summary>
        public object Limits { get; private set; }

        /// <summary>
        /// Gets the change event id to be used in Settings.HandleSettingsChanged method
        /// </summary>
        public object ChangeEventId { get; private set; }

        /// <summary>
        /// type safe access to Limit
        /// </summary>
        public IPropertyLimits<T> LimitsT
        {
            // Null only when no limits were given, because the constructor stores an
            // IPropertyLimits<T>.
            get { return Limits as IPropertyLimits<T>; }
        }
    }
}
