using System.Collections.Generic;

namespace Keysight.ModularInstruments.Core.Settings
{
    /// <summary>
    /// Describes one setting: its default, its allowed values or limits, and the id reported when
    /// it changes.
    /// </summary>
    public interface ISettingsMetaData
    {
        /// <summary>
        /// Gets the default value.
        /// </summary>
        object Default { get; }

        /// <summary>
        /// Gets the set of allowed values, or null when the setting is bounded by Limits instead.
        /// </summary>
        List<object> AvailableSet { get; }

        /// <summary>
        /// Gets the value limits, or null when the setting has a set of allowed values instead.
        /// </summary>
        object Limits { get; }

        /// <summary>
        /// Gets the id reported when the setting changes.
        /// </summary>
        object ChangeEventId { get; }
    }
}
