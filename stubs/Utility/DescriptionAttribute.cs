// Stand-in for the Utility description attribute (outside assembly, not available here).
using System;

namespace Keysight.ModularInstruments.Utility
{
    /// <summary>
    /// Attaches a display text to an enum member or other element; read back by
    /// <see cref="Description.GetAttribute"/> and matched by <see cref="Description.FindByDescription"/>.
    /// </summary>
    [AttributeUsage(AttributeTargets.All)]
    public class DescriptionAttribute : Attribute
    {
        /// <summary>
        /// Stores the description text.
        /// </summary>
        public DescriptionAttribute(string description)
        {
            Description = description;
        }

        /// <summary>
        /// The description text.
        /// </summary>
        public string Description { get; private set; }
    }
}
