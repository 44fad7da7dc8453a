using System;
using System.Globalization;
using System.Windows;

namespace Seldavex.MvvmTools.Converters
{
    public class BoolConverter
    {
        /// <summary>
        /// The value counts as positive when it equals condition; a Visibility target gets
        /// Visible or Collapsed, any other target the bool.
        /// </summary>
        public static object Convert(bool value, Type targetType, object parameter, bool condition, CultureInfo culture)
        {
            bool positive = value == condition;
            if (targetType == typeof(Visibility) || targetType == typeof(Visibility?))
            {
                return positive ? Visibility.Visible : Visibility.Collapsed;
            }
            return positive;
        }
    }
}
