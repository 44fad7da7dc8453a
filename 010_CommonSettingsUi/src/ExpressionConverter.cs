using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using Seldavex.MvvmTools.Converters;

namespace Common.SettingsUi
{
    /// <summary>
    /// Reads bound values as conditions joined by an expression such as "x and y" or "x or not y":
    /// x is the first value, y the second, z the third; "and" binds before "or". A bool is itself, a
    /// number is true when not 0, a missing value is false. A Visibility target gets Visible or
    /// Collapsed, any other target the bool.
    /// </summary>
    public class ExpressionConverter : IMultiValueConverter
    {
        private readonly string m_expression;

        public ExpressionConverter(string expression)
        {
            m_expression = expression;
        }

        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            bool result = false, term = true, negate = false;
            foreach (string token in m_expression.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries))
            {
                switch (token.ToLowerInvariant())
                {
                    case "and":
                        break;
                    case "or":
                        result |= term;
                        term = true;
                        break;
                    case "not":
                        negate = !negate;
                        break;
                    default:
                        int index = char.ToLowerInvariant(token[0]) - 'x';
                        term &= IsTrue(index >= 0 && index < values.Length ? values[index] : null) != negate;
                        negate = false;
                        break;
                }
            }
            return BoolConverter.Convert(result | term, targetType, parameter, true, culture);
        }

        private static bool IsTrue(object value)
        {
            if (value is bool b)
                return b;
            return value is ValueType && System.Convert.ToDouble(value, CultureInfo.InvariantCulture) != 0;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
