/*
 * Equalizer graph view. It supplies the horizontal grid levels and, with Ctrl held, uses the mouse
 * wheel to zoom the graph's symmetric Y range or to shift the curve vertically.
 */
using Seldavex.MvvmTools.Helpers.Implementations;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Cores.AudCalibration.Views
{
  /// <summary>
  /// Interaction logic for EqualizerView.xaml
  /// </summary>
  public partial class EqualizerView : UserControl
  {
    public EqualizerView()
    {
      UpdateHorizonlalGridlines();
      InitializeComponent();
      PreviewMouseWheel += OnPreviewMouseWheel;
    }

    public EqualizerView(object context)
    {
      DataContext = context;
      UpdateHorizonlalGridlines();
      InitializeComponent();
      PreviewMouseWheel += OnPreviewMouseWheel;
    }

    public List<double> HorizontalGridLevels { get; private set; }
    /// <summary>
    /// Produces 0, -5, 5, -10, 10, -15, 15, -20, 20; it is built before InitializeComponent so the
    /// list already exists when the XAML loads.
    /// </summary>
    private void UpdateHorizonlalGridlines()
    {
      var list = new List<double>();
      list.Add(0);
      for(int i = 5; i < 25; i += 5)
      {
        list.Add(-i);
        list.Add(i);
      }
      HorizontalGridLevels = list;
    }

    private void OnPreviewMouseWheel(object sender, MouseWheelEventArgs e)
    {
      if (!KeyboardHelper.IsCtrlDown)
        return;

      e.Handled = true;
      if(KeyboardHelper.IsAltShiftDown)
      {
        var newMax = eqGraph.MaxY;
        // One 120-unit notch changes the limit by 5, so MaxY 20 becomes 25, giving -25..25;
        // results outside 10..45 are ignored.
        newMax += 5 * (e.Delta / 120d);
        if (newMax > 45 || newMax < 10)
          return;

        eqGraph.MinY = -newMax;
        eqGraph.MaxY = newMax;
      }
      else
      {
        // Holding the 0 key resets the curve offset; otherwise each notch shifts it by 1.
        if(KeyboardHelper.IsKeyDown(Key.D0))
          eqCurve.ScreenOffsetY = 0;
        else
          eqCurve.ScreenOffsetY += 1 * (e.Delta / 120d);
      }
    }
  }
}
