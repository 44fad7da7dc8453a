/*
 * Lets the mouse wheel step a numeric text box up or down. The wheel handlers differ only in step
 * size, 0.1 or 1, and share one helper.
 */
using Common.Localization.Properties;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Cores.AudCalibration.Views
{
  /// <summary>
  /// Interaction logic for CalibrateEqualizerView.xaml
  /// </summary>
  public partial class CalibrateEqualizerView : UserControl
  {
    public CalibrateEqualizerView()
    {
      InitializeComponent();
    }

    public CalibrateEqualizerView(object context)
    {
      DataContext = context;
      InitializeComponent();
    }

    /// <summary>
    /// Each wheel event moves exactly one step, whatever the size of Delta, and text that does not
    /// parse is left as it is. With step 0.1, "2.3" scrolled down becomes "2.2", formatted with up
    /// to two decimals; step 1 writes whole numbers.
    /// </summary>
    void OnTextBoxMouseWheel(object sender, System.Windows.Input.MouseWheelEventArgs e, double delta)
    {
      var textbox = sender as TextBox;
      if (textbox == null)
        return;

      var sign = e.Delta > 0 ? 1 : -1;
      double value;
      if (double.TryParse(textbox.Text, out value))
      {
        value += sign * delta;
        textbox.Text = value.ToString(delta < 1 ? "0.##" : "0");
      }
    }

    internal void OnTextBoxMouseWheel1dB(object sender, MouseWheelEventArgs e)
    {
      OnTextBoxMouseWheel(sender, e, 1);
    }

    internal void OnTextBoxMouseWheel(object sender, MouseWheelEventArgs e)
    {
      OnTextBoxMouseWheel(sender, e, 0.1);
    }

    internal void OnTextBoxOrderMouseWheel(object sender, MouseWheelEventArgs e)
    {
      OnTextBoxMouseWheel(sender, e, 1);
    }
  }
}
