/*
 * Converts between an int and a bool by matching it against a value that GetParam derives from the
 * binding parameter. IntToBoolValueConverter is the same converter under a second name.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Markup;

namespace Seldavex.MvvmTools.Converters
{
    public partial class IntToBoolConverter : MarkupExtension, IValueConverter
    {
        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return this;
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A value that isn't an int is treated as 0.
            int intValue = value is int i ? i : 0;
            if (targetType == typeof(bool) || targetType == typeof(bool?))
            {
                int integerPrm = GetParam(parameter, true);
                return intValue == integerPrm;
            }
            // Only bool and bool? targets are supported. Any other target throws.
            throw new ArgumentException();
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            bool booleanValue = value is bool ? (bool)value : false;
            // Without a parameter, true maps back to 1 and false to 0. A non-bool input counts as
            // false.
            if (parameter != null)
            { return GetParam(parameter, booleanValue); }
            return booleanValue ? 1 : 0;
        }
    }
    public class IntToBoolValueConverter : IntToBoolConverter { }
}
