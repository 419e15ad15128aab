using System;
using System.Globalization;
using Keysight.ModularInstruments.Core.Utility;

namespace Keysight.ModularInstruments.Core
{
    /// <summary>
    /// An inclusive range of allowed values, bounded on both sides or on one side only.
    /// </summary>
    /// <typeparam name="T">The property type.</typeparam>
    public class PropertyLimits<T> : IPropertyLimits<T> where T : IComparable
    {
        private readonly bool mHasMinimum;
        private readonly bool mHasMaximum;
        private readonly string mUnitSuffix;

        /// <summary>
        /// Creates limits from minimum to maximum, both inclusive, without units.
        /// </summary>
        public PropertyLimits(T minimum, T maximum)
        {
            Minimum = minimum;
            Maximum = maximum;
            mHasMinimum = true;
            mHasMaximum = true;
            mUnitSuffix = string.Empty;
        }

        /// <summary>
        /// Creates limits from minimum to maximum, both inclusive, in the given units.
        /// </summary>
        public PropertyLimits(T minimum, T maximum, Units units)
            : this(minimum, maximum)
        {
            mUnitSuffix = UnitSuffix(units);
        }

        /// <summary>
        /// Creates limits bounded on one side only: limit is the minimum when isMinimum is true,
        /// otherwise the maximum. The open side is not checked; its property keeps the default
        /// of T.
        /// </summary>
        public PropertyLimits(T limit, bool isMinimum, Units units)
        {
            mHasMinimum = isMinimum;
            mHasMaximum = !isMinimum;
            Minimum = isMinimum ? limit : default(T);
            Maximum = isMinimum ? default(T) : limit;
            mUnitSuffix = UnitSuffix(units);
        }

        /// <summary>
        /// Gets the smallest allowed value.
        /// </summary>
        public T Minimum { get; private set; }

        /// <summary>
        /// Gets the largest allowed value.
        /// </summary>
        public T Maximum { get; private set; }

        /// <summary>
        /// Gets whether val, a value of T, lies within the limits. NaN is below every minimum, so
        /// it fails a lower bound.
        /// </summary>
        public bool IsValid(object val)
        {
            T value = (T)val;
            return (!mHasMinimum || value.CompareTo(Minimum) >= 0) && (!mHasMaximum || value.CompareTo(Maximum) <= 0);
        }

        /// <summary>
        /// Gets the message reporting that val is out of range, e.g.
        /// "Threshold (4 V) out of range (-3.5..3.5 V)".
        /// </summary>
        public string RangeValidationErrorMessage(object val, string displayName)
        {
            string range;
            if (mHasMinimum && mHasMaximum)
            {
                range = string.Format(CultureInfo.InvariantCulture, "{0}..{1}{2}", Minimum, Maximum, mUnitSuffix);
            }
            else if (mHasMinimum)
            {
                range = string.Format(CultureInfo.InvariantCulture, "minimum {0}{1}", Minimum, mUnitSuffix);
            }
            else
            {
                range = string.Format(CultureInfo.InvariantCulture, "maximum {0}{1}", Maximum, mUnitSuffix);
            }
            return string.Format(CultureInfo.InvariantCulture, "{0} ({1}{2}) out of range ({3})", displayName, val, mUnitSuffix, range);
        }

        /// <summary>
        /// Reports a value outside the limits as an InvalidParameterException through errorLog.
        /// Returns normally for a valid value.
        /// </summary>
        /// <param name="value">The value to check.</param>
        /// <param name="name">The property name used in the message.</param>
        /// <param name="errorLog">The error log to report through.</param>
        public void CheckValidity(T value, string name, IErrorLog errorLog)
        {
            if (!IsValid(value))
            {
                errorLog.ThrowException(new InvalidParameterException(RangeValidationErrorMessage(value, name)));
            }
        }

        /// <summary>
        /// The suffix that follows a value in the given units.
        /// </summary>
        private static string UnitSuffix(Units units)
        {
            return units == Units.Seconds ? " s" : " V";
        }
    }
}
