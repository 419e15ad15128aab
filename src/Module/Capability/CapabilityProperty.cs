/*
 * Describes one instrument capability setting of type T: its name, value-type code, visibility,
 * optional range and units. It also converts text to T. The two Create factories map T to a
 * PropertyValueType: the ranged one accepts numeric types only, while the unranged one also
 * accepts bool and string, and any other type throws ApplicationException. ToString emits the
 * property's XML child elements, which CapabilityGroup wraps in a Property element. The Coerce
 * methods parse a string and check the result against Range when one is set.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Keysight.ModularInstruments.Core.Utility;
using Keysight.ModularInstruments.Utility;

namespace Keysight.ModularInstruments.Core.Module.Capability
{
    public class CapabilityProperty<T> where T : IComparable
    {
        /// <summary>
        /// Used by the ranged factory. New properties start Internal and mutable, with DisplayName
        /// equal to Name and empty Units.
        /// </summary>
        private CapabilityProperty(string name, PropertyValueType pvt, T min, T max)
        {
            this.Name = name;
            this.DisplayName = name;
            this.ValueType = pvt;
            this.Visibility = VisibilityType.Internal;
            this.Mutable = true;
            this.Range = new PropertyLimits<T>(min, max);
            this.Units = string.Empty;
        }

        /// <summary>
        /// Leaves Range null, so Coerce accepts any value that converts and ToString writes no
        /// Range element.
        /// </summary>
        private CapabilityProperty(string name, PropertyValueType pvt)
        {
            this.Name = name;
            this.DisplayName = name;
            this.ValueType = pvt;
            this.Visibility = VisibilityType.Internal;
            this.Mutable = true;
            this.Units = string.Empty;
        }

        /// <summary>
        /// Example: Create&lt;int&gt;("Gain", 0, 10) gives PvtInt32 with limits 0 and 10. bool and
        /// string have no case here, so asking for them with limits throws.
        /// </summary>
        public static CapabilityProperty<T> Create(string name, T min, T max)
        {
            if (typeof(T) == typeof(byte))
            {
                return new CapabilityProperty<T>(name, PropertyValueType.PvtByte, min, max);
            }
            if (typeof(T) == typeof(short))
            {
                return new CapabilityProperty<T>(name, PropertyValueType.PvtInt16, min, max);
            }
            if (typeof(T) == typeof(int))
            {
                return new CapabilityProperty<T>(name, PropertyValueType.PvtInt32, min, max);
            }
            if (typeof(T) == typeof(long))
            {
                return new CapabilityProperty<T>(name, PropertyValueType.PvtInt64, min, max);
            }
            if (typeof(T) == typeof(float))
            {
                return new CapabilityProperty<T>(name, PropertyValueType.PvtSingle, min, max);
            }
            if (typeof(T) == typeof(double))
            {
                return new CapabilityProperty<T>(name, PropertyValueType.PvtDouble, min, max);
            }

            throw new ApplicationException("Unhandled ranged property capability type " + typeof(T));
        }

        // For creating property of discrete possible values.
        public static CapabilityProperty<T> Create(string name)
        {
            // Unlike the ranged factory, this one also accepts bool and string.
            if (typeof(T) == typeof(bool))
            {
                return new CapabilityProperty<T>(name, PropertyValueType.PvtBoolean);
            }

            if (typeof(T) == typeof(string))
            {
                return new CapabilityProperty<T>(name, PropertyValueType.PvtString);
            }

            if (typeof(T) == typeof(byte))
            {
                return new CapabilityProperty<T>(name, PropertyValueType.PvtByte);
            }
            if (typeof(T) == typeof(short))
            {
                return new CapabilityProperty<T>(name, PropertyValueType.PvtInt16);
            }
            if (typeof(T) == typeof(int))
            {
                return new CapabilityProperty<T>(name, PropertyValueType.PvtInt32);
            }
            if (typeof(T) == typeof(long))
            {
                return new CapabilityProperty<T>(name, PropertyValueType.PvtInt64);
            }
            if (typeof(T) == typeof(float))
            {
                return new CapabilityProperty<T>(name, PropertyValueType.PvtSingle);
            }
            if (typeof(T) == typeof(double))
            {
                return new CapabilityProperty<T>(name, PropertyValueType.PvtDouble);
            }

            throw new ApplicationException("Unhandled ranged property capability type " + typeof(T));
        }

        public string Name { get; private set; }
        public string DisplayName { get; set; }
        public PropertyValueType ValueType { get; private set; }
        public bool Mutable { get; set; }
        public VisibilityType Visibility { get; set; }
        public IPropertyLimits<T> Range { get; private set; }
        public string Units { get; set; }
        /// <summary>
        /// Written only inside the Range element, so it does not appear for properties without a
        /// range. It defaults to 0.
        /// </summary>
        public double Resolution { get; set; }
        /// <summary>
        /// When set, each item is written as a Name element inside ItemList. When null, no ItemList
        /// is written.
        /// </summary>
        public List<string> ItemList { get; set; }

        /// <summary>
        /// Builds a fragment of sibling elements with no root, in a fixed order: Name, DisplayName,
        /// optional Units, ValueType, Mutable, Visibility, optional Range and optional ItemList.
        /// Values are appended as given, without XML escaping.
        /// </summary>
        public override string ToString()
        {
            var sb = new StringBuilder();
            WriteNameValueElement(sb, "Name", this.Name);
            WriteNameValueElement(sb, "DisplayName", this.DisplayName);
            if (this.Units != string.Empty)
            {
                WriteNameValueElement(sb, "Units", this.Units);
            }
            WriteNameValueElement(sb, "ValueType", Description.GetAttribute(this.ValueType));
            // Written as "True" or "False".
            WriteNameValueElement(sb, "Mutable", this.Mutable ? bool.TrueString : bool.FalseString);
            WriteNameValueElement(sb, "Visibility", Description.GetAttribute(this.Visibility));
            if (null != this.Range)
            {
                // string.Format renders Min, Max and Resolution using the current culture.
                sb.Append(string.Format("<Range Min=\"{0}\" Max=\"{1}\" Res=\"{2}\"/>", this.Range.Minimum, this.Range.Maximum, this.Resolution));
            }
            if (this.ItemList != null)
            {
                sb.Append("<ItemList> ");
                foreach (var item in this.ItemList)
                {
                    WriteNameValueElement(sb, "Name", item);
                }
                sb.Append("</ItemList> ");
            }
            return sb.ToString();
        }

        private void WriteNameValueElement(StringBuilder buffer, string eleName, string value)
        {
            buffer.Append(string.Format("<{0}>", eleName)).Append(value).Append(string.Format("</{0}>", eleName));
        }

        /// <summary>
        /// Lenient form: an out-of-range value yields defaultValue; when Range is null any value
        /// that converts is returned. Conversion failures still throw from Convert.ChangeType, for example
        /// FormatException.
        /// </summary>
        public T Coerce(string value, T defaultValue)
        {
            // bool skips ChangeType on the text and goes through Support.ParseBoolean, with the
            // default converted to bool first.
            if (typeof(T) == typeof(bool))
            {
                var defOfT = (bool)Convert.ChangeType(defaultValue, typeof(bool));
                return (T)Convert.ChangeType(Support.ParseBoolean(value, defOfT), typeof(bool));
            }
            // Convert.ChangeType parses using the current culture. Example: for an int property
            // whose Range rejects 12, Coerce("12", 5) returns 5, while Coerce("12") throws.
            var val = (T)Convert.ChangeType(value, typeof(T));
            if (null == this.Range || this.Range.IsValid(val))
            {
                return val;
            }

            return defaultValue;
        }

        // Return the coerced attribute value.
        public T Coerce(string value)
        {
            // Strict form: bool text goes through Support.ParseBoolean without a fallback value.
            if (typeof(T) == typeof(bool))
            {
                return (T)Convert.ChangeType(Support.ParseBoolean(value), typeof(bool));
            }
            var val = (T)Convert.ChangeType(value, typeof(T));
            if (null == this.Range)
            {
                return val;
            }

            if (this.Range.IsValid(val))
            {
                return val;
            }
            // An out-of-range value throws InvalidParameterException with the Range's message,
            // naming the property by DisplayName.
            throw new InvalidParameterException(this.Range.RangeValidationErrorMessage(val, DisplayName));
        }
    } /*CapabilityProperty*/
}
