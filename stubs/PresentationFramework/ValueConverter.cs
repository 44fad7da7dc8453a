// Stand-in for WPF's IValueConverter under Mono, for the unit tests only (see Application.cs): a
// converter that a view model keeps or sets up loads only when the interface exists. Nothing binds
// through it here.
using System.Globalization;

namespace System.Windows.Data
{
    public interface IValueConverter
    {
        object Convert(object value, Type targetType, object parameter, CultureInfo culture);

        object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture);
    }
}
