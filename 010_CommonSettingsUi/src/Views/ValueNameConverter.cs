using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows.Data;
using Seldavex.MvvmTools.Converters;

namespace Common.SettingsUi.Views
{
    /// <summary>
    /// The shown text of an available value: its name in the setting's AvailableValueNames (the
    /// second value), else its localized enum name or its text.
    /// </summary>
    public class ValueNameConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            object value = values[0];
            if (value != null && values.Length > 1 && values[1] is IDictionary<object, string> names && names.TryGetValue(value, out string name))
                return name;
            return value.Convert();
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
