/*
 * Converts enum values to and from strings by their EnumDisplayNameAttribute names. ConvertFrom
 * scans the enum's members for a display name equal to the string; ConvertTo looks up the
 * attribute on the value's member. Either falls back to the base EnumConverter when no attribute
 * matches.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Reflection;

namespace LogicSim
{
    /// <summary>
    /// Shows and accepts the EnumDisplayNameAttribute name of an enum member that has one, and
    /// the plain member name otherwise.
    /// </summary>
    internal class EnumConverterEx : EnumConverter
    {
        public EnumConverterEx(Type type)
            : base(type)
        {
        }

        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            if (value is string)
            {
                // The public static fields of an enum type are its members, so the first one whose
                // display name matches wins.
                foreach (FieldInfo field in EnumType.GetFields(BindingFlags.Public | BindingFlags.Static))
                {
                    EnumDisplayNameAttribute name = GetDisplayName(field);
                    if (name != null && name.Value == (string)value)
                        return field.GetValue(null);
                }
            }
            // Non-strings and strings matching no display name go to the base converter, which
            // parses member names.
            return base.ConvertFrom(context, culture, value);
        }

        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
        {
            if (destinationType == typeof(string) && value != null && value.GetType() == EnumType)
            {
                string member = Enum.GetName(EnumType, value);
                // Enum.GetName gives null for a value with no named member, such as a flag
                // combination; the base converter then formats it.
                if (member != null)
                {
                    EnumDisplayNameAttribute name = GetDisplayName(EnumType.GetField(member));
                    if (name != null)
                        return name.Value;
                }
            }
            return base.ConvertTo(context, culture, value, destinationType);
        }

        private static EnumDisplayNameAttribute GetDisplayName(FieldInfo field)
        {
            // Null when the member has no such attribute.
            return (EnumDisplayNameAttribute)Attribute.GetCustomAttribute(field, typeof(EnumDisplayNameAttribute));
        }
    }
}
