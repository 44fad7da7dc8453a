/*
 * Converts a VRAResult, or a cell's ResultPoint, into display values for WPF bindings: a brush
 * color, a thickness, or a one-character symbol. The target type chooses the mapping. Anything
 * that is not a result gives UnsetValue, so the binding falls back to its default.
 */
using Common.Interfaces.Enums;
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;

namespace Modules.VROAModule.ViewModels
{
    public class VRAResultConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A ResultPoint is reduced to its result, so the same converter works for cells and
            // for bare results.
            if (value is LoggingCellViewModel.ResultPoint resultPoint)
                value = resultPoint.Result;

            if (value is not VRAResult)
                return DependencyProperty.UnsetValue;

            // A result without a listed color returns a null brush.
            if (targetType == typeof(Brush))
            {
                Brush brush = null;
                if (value is VRAResult result)
                {
                    switch (result)
                    {
                        case VRAResult.Undefined:
                            brush = new SolidColorBrush(Colors.Blue);
                            break;

                        case VRAResult.Conditioning:
                            brush = new SolidColorBrush(Colors.DarkSlateGray);
                            break;

                        case VRAResult.Present:
                            brush = new SolidColorBrush(Colors.DarkGreen);
                            break;

                        case VRAResult.Absent:
                            brush = new SolidColorBrush(Colors.DarkRed);
                            break;

                        case VRAResult.Uncertain:
                            brush = new SolidColorBrush(Colors.Navy);
                            break;

                        case VRAResult.Placeholder:
                            brush = new SolidColorBrush(Colors.Black);
                            break;
                    }
                }
                // A frozen brush cannot be changed, and WPF can share it between threads.
                brush?.Freeze();
                return brush;
            }

            // The Undefined result gets no border, and the other listed results get a thin
            // right-hand border. An unlisted result falls through to UnsetValue.
            if (targetType == typeof(Thickness))
            {
                if (value is VRAResult)
                {
                    switch ((VRAResult)value)
                    {
                        case VRAResult.Undefined:
                            return new Thickness(0);

                        case VRAResult.Conditioning:
                        case VRAResult.Present:
                        case VRAResult.Absent:
                        case VRAResult.Uncertain:
                        case VRAResult.Placeholder:
                            return new Thickness(0, 0, 0.5, 0);
                    }
                }
            }

            // Placeholder and any other result not listed here are shown as an empty string.
            if (targetType == typeof(string))
            {
                if (value is VRAResult)
                {
                    switch ((VRAResult)value)
                    {
                        case VRAResult.Undefined:
                            return "·";

                        case VRAResult.Conditioning:
                            return "C";

                        case VRAResult.Present:
                            return "Y";

                        case VRAResult.Absent:
                            return "X";

                        case VRAResult.Uncertain:
                            return "?";
                    }
                }
                return string.Empty;
            }
            return DependencyProperty.UnsetValue;
        }

        /// <summary>
        /// The conversion only goes one way; bindings cannot write a symbol or color back into a
        /// result.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
