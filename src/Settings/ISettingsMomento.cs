using System.Collections.Generic;

namespace Keysight.ModularInstruments.Core.Settings
{
    /// <summary>
    /// A saved snapshot of one settings node: its property values keyed by accessor id, and the
    /// snapshots of its nested nodes in registration order.
    /// </summary>
    public interface ISettingsMomento
    {
        /// <summary>
        /// Gets or sets the tag of the node the snapshot was taken from.
        /// </summary>
        string Name { get; set; }

        /// <summary>
        /// Gets the saved property values, keyed by accessor id.
        /// </summary>
        IDictionary<uint, object> Properties { get; }

        /// <summary>
        /// Gets the snapshots of the nested nodes.
        /// </summary>
        ICollection<ISettingsMomento> SubNodes { get; }
    }
}
