/*
 * Formats numbers in a compact thousands or millions style. Both the static Convert and the
 * binding Convert leave values below the divisor unscaled. Larger values are divided, keep up to
 * one decimal, and get a "k" or "m" suffix unless suppressed.
 */
using System;
using System.Globalization;
using System.Windows.Markup;
using System.Windows.Data;

namespace Seldavex.MvvmTools.Converters
{
    public class KiloValueConverter : MarkupExtension, IValueConverter
    {
        public double Divisor { get; set; } = 1000d;
        public bool NoSuffix { get; set; }
        private string Suffix => Divisor >= 1000000 ? "m" : "k";
        public static string Convert(double value, double divisor = 1000, bool noSuffix = false)
        {
            // With divisor 1000, 999 gives "999" and 1500 gives "1.5k". With divisor 1,000,000,
            // 2,000,000 gives "2m".
            string formatString = value < divisor ? "{0:0}" : "{0:0.#}" + (noSuffix ? string.Empty : divisor >= 1000000 ? "m" : "k");
            if (value < divisor)
                return string.Format(formatString, value);
            else return string.Format(formatString, value / divisor);
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            double? doubleValue = null;
            // Strings are parsed in the current culture and throw InvalidCastException if
            // unreadable. Null becomes 0.
            if (value is string s)
            {
                if (!double.TryParse(s, out double newDouble))
                    throw new InvalidCastException();
                else doubleValue = newDouble;
            }
            else doubleValue = value is int ? (int)value : value != null ? System.Convert.ToDouble(value, CultureInfo.InvariantCulture) : 0;
            string strParam = parameter as string;
            // A string parameter replaces the format but not the scaling: 2500 with "{0:0.00}K"
            // gives "2.50K". Any non-string parameter is ignored.
            if (parameter == null || !(parameter is string))
                strParam = doubleValue < Divisor ? "{0:0}" : "{0:0.#}" + (NoSuffix ? string.Empty : Suffix);
            if (doubleValue < Divisor)
                return string.Format(strParam, doubleValue);
            else return string.Format(strParam, doubleValue / Divisor);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return this;
        }
    }
}
