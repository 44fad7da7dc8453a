/*
 * Markup extension that returns a font size, written inline in XAML, as a double.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Markup;

namespace Seldavex.MvvmTools.Converters
{
    public class FontSizeExtension : MarkupExtension
    {
        /// <summary>
        /// WPF's FontSizeConverter turns XAML text, including unit-suffixed sizes, into the double.
        /// </summary>
        [TypeConverter(typeof(FontSizeConverter))]
        public double Size { get; set; }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return Size;
        }
    }
}
