using System;
using System.ComponentModel;
using System.Globalization;

namespace LogicSim
{
    /// <summary>
    /// Converts as <typeparamref name="T"/> does, and offers as standard values the list named by
    /// the property's StandardValueListAttribute.
    /// </summary>
    internal class StandardValueProvider<T> : TypeConverter where T : TypeConverter, new()
    {
        private T _converter = new T();

        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
        {
            return _converter.CanConvertFrom(context, sourceType);
        }

        public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
        {
            return _converter.CanConvertTo(context, destinationType);
        }

        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            return _converter.ConvertFrom(context, culture, value);
        }

        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
        {
            return _converter.ConvertTo(context, culture, value, destinationType);
        }

        public override StandardValuesCollection GetStandardValues(ITypeDescriptorContext context)
        {
            return new StandardValuesCollection(GetValueList(context).Values);
        }

        /// <summary>
        /// When the list is not exclusive, values outside it may be typed in.
        /// </summary>
        public override bool GetStandardValuesExclusive(ITypeDescriptorContext context)
        {
            return GetValueList(context).Exclusive;
        }

        public override bool GetStandardValuesSupported(ITypeDescriptorContext context)
        {
            return GetValueList(context) != null;
        }

        /// <summary>
        /// The list named on the property being converted, or null when it names none.
        /// </summary>
        private static IValueListSource GetValueList(ITypeDescriptorContext context)
        {
            if (context == null || context.PropertyDescriptor == null)
                return null;
            StandardValueListAttribute list = (StandardValueListAttribute)context.PropertyDescriptor.Attributes[typeof(StandardValueListAttribute)];
            if (list == null)
                return null;
            return (IValueListSource)Activator.CreateInstance(list.Type);
        }
    }
}
