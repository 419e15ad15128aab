using System;

namespace Keysight.ModularInstruments.Core
{
    /// <summary>
    /// The allowed range of a property value.
    /// </summary>
    /// <typeparam name="T">The property type.</typeparam>
    public interface IPropertyLimits<T> where T : IComparable
    {
        /// <summary>
        /// Gets the smallest allowed value.
        /// </summary>
        T Minimum { get; }

        /// <summary>
        /// Gets the largest allowed value.
        /// </summary>
        T Maximum { get; }

        /// <summary>
        /// Gets whether val, a value of T, lies within the limits.
        /// </summary>
        bool IsValid(object val);

        /// <summary>
        /// Gets the message reporting that val is out of range for the named property.
        /// </summary>
        string RangeValidationErrorMessage(object val, string displayName);
    }
}
