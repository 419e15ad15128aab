// Stand-in for the Utility enum description helpers (outside assembly, not available here).
using System;
using System.Reflection;

namespace Keysight.ModularInstruments.Utility
{
    /// <summary>
    /// Reads the <see cref="DescriptionAttribute"/> text of enum members and finds members by that text.
    /// </summary>
    public static class Description
    {
        /// <summary>
        /// Returns the [Description] text of the enum member, or the member's name (value.ToString())
        /// when the member has no description or the value names no single member.
        /// </summary>
        public static string GetAttribute(this Enum value)
        {
            FieldInfo field = value.GetType().GetField(value.ToString(), BindingFlags.Public | BindingFlags.Static);
            if (field != null)
            {
                var attribute = (DescriptionAttribute)Attribute.GetCustomAttribute(field, typeof(DescriptionAttribute));
                if (attribute != null)
                {
                    return attribute.Description;
                }
            }
            return value.ToString();
        }

        /// <summary>
        /// Returns the member of enumType (boxed) whose [Description] text equals description; a member
        /// without a description matches by its name. Throws ArgumentException when none matches.
        /// </summary>
        public static object FindByDescription(string description, Type enumType)
        {
            foreach (FieldInfo field in enumType.GetFields(BindingFlags.Public | BindingFlags.Static))
            {
                var attribute = (DescriptionAttribute)Attribute.GetCustomAttribute(field, typeof(DescriptionAttribute));
                string text = attribute != null ? attribute.Description : field.Name;
                if (text == description)
                {
                    return field.GetValue(null);
                }
            }
            throw new ArgumentException(string.Format("No member of {0} has the description '{1}'", enumType.Name, description));
        }
    }
}
