/*
 * Turns a bool binding into Visibility through BoolConverter.Convert, which always gets Visibility
 * as the target type whatever the binding asks for, and turns Visible back into a bool.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace Seldavex.MvvmTools.Converters
{
    /// <summary>
    /// True gives Visible and anything else Collapsed; inversed, the other way round.
    /// </summary>
    public class VisibilityConverter : IValueConverter
    {
        private readonly bool m_inversed;

        public VisibilityConverter(bool inversed = false)
        {
            m_inversed = inversed;
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A null or non-bool value counts as false; inversed passes false as the condition, so
            // false gives Visible.
            return BoolConverter.Convert(value is bool b && b, typeof(Visibility), parameter, !m_inversed, culture);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Only Visible counts as shown, so Hidden and Collapsed both give false (true when
            // inversed).
            return (value is Visibility visibility && visibility == Visibility.Visible) != m_inversed;
        }
    }
}
