/*
 * Produces a bool, a Visibility or another target type from an equality test in a binding. Convert
 * compares the bound value with Value or with the binding parameter. The Not subclasses invert the
 * test by setting m_condition to false in their constructor. ProvideValue returns the instance, so
 * the converter can be written inline in XAML.
 */
using System;
using System.Globalization;
using System.Text;
using System.Windows;
using System.Windows.Data;
using System.Windows.Markup;

namespace Seldavex.MvvmTools.Converters
{
    public class EnumBoolConverter : MarkupExtension, IValueConverter
    {
        protected bool m_condition = true;
        protected Visibility m_invisibility = Visibility.Collapsed;
        public Visibility? HiddenVisibility { get; set; }
        public object Value { get; set; }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Either Value or parameter can make the result positive. With Value = A, input A
            // gives true here, and input B gives true only in the Not variant, because Equals is
            // false, which matches m_condition.
            bool positiveConvert = (Value != null && Equals(Value, value) == m_condition) || (parameter != null && Equals(parameter, value) == m_condition);
            if (targetType == typeof(bool) || targetType == typeof(bool?)) return positiveConvert;
            else if (targetType == typeof(Visibility))
                return positiveConvert ? Visibility.Visible : HiddenVisibility ?? Visibility.Collapsed;
            return BoolConverter.Convert(positiveConvert, targetType, null, true, null);
        }
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The inverted variants refuse ConvertBack.
            if (!m_condition)
                throw new NotImplementedException();

            // Returns the parameter (or Value) only when the incoming value is true, so only the
            // checked control writes back to the source.
            if (value is bool b && b)
                return parameter ?? Value;
            return Binding.DoNothing;
        }
        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return this;
        }
    }
    public class EnumBoolNotConverter : EnumBoolConverter
    {
        public EnumBoolNotConverter() { m_condition = false; }
    }
    public class InvertedEnumBoolConverter : EnumBoolNotConverter { }
}
