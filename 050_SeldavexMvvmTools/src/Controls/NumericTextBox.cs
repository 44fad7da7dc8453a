/*
 * Filters key presses before the TextBox handles them, letting through digits from the main row or
 * number pad, both period keys and a few editing and navigation keys; every other key is marked
 * handled and ignored.
 */
using System.Windows.Input;
using System.Windows.Controls;

namespace Seldavex.MvvmTools.Controls;

/// <summary>
/// Allows the TextBox input to only be numeric (0-9)
/// </summary>
public class NumericTextBox : TextBox
{
    public NumericTextBox()
    {
        PreviewKeyDown += NumericTextBox_PreviewKeyDown;
    }

    private void NumericTextBox_PreviewKeyDown(object sender, KeyEventArgs e)
    {
        // When Shift is the only modifier, a main-row digit is swallowed; other modifier
        // combinations, such as Ctrl+Shift, fall through to the check below.
        if (e.KeyboardDevice.Modifiers == ModifierKeys.Shift)
            if (e.Key == Key.D0 ||
                e.Key == Key.D1 ||
                e.Key == Key.D2 ||
                e.Key == Key.D3 ||
                e.Key == Key.D4 ||
                e.Key == Key.D5 ||
                e.Key == Key.D6 ||
                e.Key == Key.D7 ||
                e.Key == Key.D8 ||
                e.Key == Key.D9)
            {
                e.Handled = true;
                return;
            }


        // Allowed keys return without setting Handled, so the TextBox processes them as usual;
        // Space, Return and Escape are among them.
        if (e.Key == Key.D0 ||
            e.Key == Key.D1 ||
            e.Key == Key.D2 ||
            e.Key == Key.D3 ||
            e.Key == Key.D4 ||
            e.Key == Key.D5 ||
            e.Key == Key.D6 ||
            e.Key == Key.D7 ||
            e.Key == Key.D8 ||
            e.Key == Key.D9 ||
            e.Key == Key.Back ||
            e.Key == Key.Return ||
            e.Key == Key.Escape ||
            e.Key == Key.Space ||
            e.Key == Key.Delete ||
            e.Key == Key.Home ||
            e.Key == Key.End ||
            e.Key == Key.Tab ||
            e.Key == Key.OemPeriod ||
            e.Key == Key.Decimal ||
            e.Key == Key.NumPad0 ||
            e.Key == Key.NumPad1 ||
            e.Key == Key.NumPad2 ||
            e.Key == Key.NumPad3 ||
            e.Key == Key.NumPad4 ||
            e.Key == Key.NumPad5 ||
            e.Key == Key.NumPad6 ||
            e.Key == Key.NumPad7 ||
            e.Key == Key.NumPad8 ||
            e.Key == Key.NumPad9)
            return;
        // Everything else, such as letters, minus or the arrow keys, is marked handled so the
        // TextBox never sees it.
        e.Handled = true;
    }
}
