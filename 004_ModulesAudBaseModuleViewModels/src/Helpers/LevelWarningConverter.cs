/*
 * A WPF converter that turns a numeric value into a warning flag against the shared WarningLevel.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace Modules.AudModule.Helpers
{
    /// <summary>
    /// True when a presentation level reaches the high-level warning limit.
    /// </summary>
    public class LevelWarningConverter : IValueConverter
    {
        /// <summary>
        /// Static, so one limit serves every converter instance and binding; while unset it is 0,
        /// so every non-negative level warns.
        /// </summary>
        public static double WarningLevel { get; set; }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value != null && System.Convert.ToDouble(value, culture) >= WarningLevel;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Only one-way bindings are supported.
            throw new NotSupportedException();
        }
    }
}
