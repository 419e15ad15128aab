using System;
using System.Globalization;
using System.Reflection;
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
        /// otherwise the maximum. The open side reports the type's own extreme value (its
        /// MinValue or MaxValue field), or the default of T if it has none.
        /// </summary>
        public PropertyLimits(T limit, bool isMinimum, Units units)
        {
            mHasMinimum = isMinimum;
            mHasMaximum = !isMinimum;
            Minimum = isMinimum ? limit : TypeExtreme("MinValue");
            Maximum = isMinimum ? TypeExtreme("MaxValue") : limit;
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
        /// Gets whether val, converted to T, lies within the limits. A value that cannot be
        /// converted is not valid. NaN is below every minimum, so it fails a lower bound.
        /// </summary>
        public bool IsValid(object val)
        {
            T value;
            try
            {
                value = (val is T) ? (T)val : (T)Convert.ChangeType(val, typeof(T), CultureInfo.InvariantCulture);
            }
            catch (Exception)
            {
                return false;
            }
            if (value == null)
            {
                return false;
            }
            if (mHasMinimum && value.CompareTo(Minimum) < 0)
            {
                return false;
            }
            if (mHasMaximum && value.CompareTo(Maximum) > 0)
            {
                return false;
            }
            return true;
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
        /// Reports a value outside the limits as an InvalidParameterException through errorLog,
        /// or throws it directly when there is no error log. Returns normally for a valid value.
        /// </summary>
        /// <param name="value">The value to check.</param>
        /// <param name="name">The property name used in the message.</param>
        /// <param name="errorLog">The error log to report through.</param>
        public void CheckValidity(T value, string name, IErrorLog errorLog)
        {
            if (IsValid(value))
            {
                return;
            }
            InvalidParameterException exception = new InvalidParameterException(RangeValidationErrorMessage(value, name));
            if (errorLog == null)
            {
                throw exception;
            }
            errorLog.ThrowException(exception);
        }

        private static string UnitSuffix(Units units)
        {
            switch (units)
            {
                case Units.Seconds:
                    return " s";
                case Units.Volts:
                    return " V";
                default:
                    return string.Empty;
            }
        }

        private static T TypeExtreme(string fieldName)
        {
            FieldInfo field = typeof(T).GetField(fieldName, BindingFlags.Public | BindingFlags.Static);
            if (field != null && field.FieldType == typeof(T))
            {
                return (T)field.GetValue(null);
            }
            return default(T);
        }
    }
}
