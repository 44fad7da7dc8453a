using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Markup;
using Common.Config.Attributes;
using LG = Localization.Suite.Config;

namespace Common.Config.Helpers
{
    /// <summary>
    /// AvailableValuesConverter
    /// </summary>
    public class AvailableValuesConverter : MarkupExtension, IValueConverter
    {
        /// <summary>
        /// ProvideValue
        /// </summary>
        /// <param name="serviceProvider"></param>
        /// <returns></returns>
        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            // Returns itself, so XAML can use the converter inline without declaring it as a
            // resource.
            return this;
        }

        #region IValueConverter Members

        /// <summary>
        /// Convert
        /// </summary>
        /// <param name="value"></param>
        /// <param name="targetType"></param>
        /// <param name="parameter"></param>
        /// <param name="culture"></param>
        /// <returns></returns>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The parameter must be the property name as a string. Any other parameter, or a null
            // list, gives UnsetValue. A null value or an unknown property gives an empty list, not
            // UnsetValue.
            return !(parameter is string name) ? DependencyProperty.UnsetValue : SettingsHelper.AvailableValues(value, name) ?? DependencyProperty.UnsetValue;
        }

        /// <summary>
        /// ConvertBack
        /// </summary>
        /// <param name="value"></param>
        /// <param name="targetType"></param>
        /// <param name="parameter"></param>
        /// <param name="culture"></param>
        /// <returns></returns>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Only one-way bindings are supported. Converting back throws.
            throw new NotImplementedException();
        }
        #endregion
    }
}
