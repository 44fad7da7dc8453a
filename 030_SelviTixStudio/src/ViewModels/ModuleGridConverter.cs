/*
 * A XAML converter, usable inline as a markup extension, that shrinks integer widths for module
 * grid layout.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Markup;

namespace SelviTix.Studio.ViewModels
{
    public class ModuleGridConverter : MarkupExtension, IValueConverter
    {
        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (targetType != typeof(int))
            {
                return value;
            }

            int width;

            if (value is int)
            {
                width = (int)value;
            }
            else
            {
                return value;
            }

            // Widths below 3 pass through unchanged.
            if (width < 3)
            {
                return width;
            }

            // Integer division: 25 gives 3 + 2 = 5, 9 gives 3, and 3 also gives 3.
            return 3 + width / 10;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        #endregion

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return this;
        }
    }
}
