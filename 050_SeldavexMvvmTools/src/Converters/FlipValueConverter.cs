/*
 * Maps a match between the bound value and the binding parameter to -1, and anything else to 1, as
 * an inline XAML converter.
 */
using System;
using System.Windows.Data;
using System.Windows.Markup;

namespace Seldavex.MvvmTools.Converters
{
    public class FlipValueConverter : MarkupExtension, IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The result is a boxed int. A null value, or one unequal to parameter, gives 1.
            // Converting back is unsupported.
            return value?.Equals(parameter) == true ? -1 : 1;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return this;
        }
    }
}
