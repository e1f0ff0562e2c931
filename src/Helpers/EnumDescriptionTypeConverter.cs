/*
 * Turns enum values into strings, using the Description attribute on the matching enum field when
 * it has one and otherwise the value's name; conversions to any other type go to the standard enum
 * converter.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Reflection;
using System.Windows;

namespace AspectAlarmNotifier.Helpers
{
  public class EnumDescriptionTypeConverter : EnumConverter
  {
    public EnumDescriptionTypeConverter(Type type) : base(type)
    {
    }

    public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
    {
      if (destinationType == typeof(string))
      {
        if (value != null)
        {
          // The field is looked up by the value's name, so a value with no single named field (for
          // example an undefined (MyEnum)7, whose name is "7") finds no field and returns an empty
          // string.
          var fi = value.GetType().GetField(value.ToString());
          if (fi != null)
          {
            var attributes = (DescriptionAttribute[])fi.GetCustomAttributes(typeof(DescriptionAttribute), false);
            if (attributes.Length == 0 || string.IsNullOrEmpty(attributes[0].Description))
            {
              return value.ToString();
            }
            else
            {
              return attributes[0].Description;
            }
          }
        }
        return string.Empty;
      }
      return base.ConvertTo(context, culture, value, destinationType);
    }
  }
}
