using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace Seldavex.MvvmTools.Converters
{
    public class BoolConverter : IValueConverter
    {
        private readonly bool m_inverse;

        /// <summary>
        /// A bool (or Visibility) converter; with <paramref name="inverse"/> a false value is the
        /// positive one.
        /// </summary>
        public BoolConverter(bool inverse = false)
        {
            m_inverse = inverse;
        }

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

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return Convert(value is bool b && b, targetType, parameter, !m_inverse, culture);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            bool positive = value is Visibility visibility ? visibility == Visibility.Visible : value is bool b && b;
            return positive != m_inverse;
        }
    }
}
