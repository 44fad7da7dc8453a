/*
 * Keyboard handling for the calibration screen. While a calibration runs, Left/Right adjust the
 * active signal's calibration level and Up/Down move to another signal, all through
 * CalibrationViewModel.
 */
using Common.Config.Suite;
using Cores.AudCalibration.ViewModels;
using Seldavex.MvvmTools;
using Seldavex.MvvmTools.Helpers.Implementations;
using System.Windows;
using System.Windows.Input;

namespace Cores.AudCalibration.Views
{
  /// <summary>
  /// Interaction logic for CalibrationView.xaml
  /// </summary>
  public partial class CalibrationView
  {
    public CalibrationView()
    {
      // Attached before InitializeComponent; it runs once the control is loaded, when MainGrid
      // exists, and gives it focus.
      Loaded += (s, e) => MainGrid.Focus();
      InitializeComponent();
    }

    public CalibrationView(object context)
    {
      DataContext = context;
      InitializeComponent();
    }

    private void OnPreviewKeyDown(object sender, KeyEventArgs e)
    {
      var vm = DataContext as CalibrationViewModel;
      if (vm == null)
        return;

      // Keys pass through untouched unless a calibration is running in a mode other than Undefined.
      if (!vm.IsCalibrating || vm.CalibrationMode == CalibrationMode.Undefined)
        return;

      int xOffset = 0, yOffset = 0;
      switch(e.Key)
      {
        case Key.Up:
          yOffset = -1;
          break;
        case Key.Down:
          yOffset = 1;
          break;
        case Key.Left:
          xOffset = -1;
          break;
        case Key.Right:
          xOffset = 1;
          break;
      }

      if(xOffset != 0)
      {
        // In Automatic mode the level cannot be adjusted, and the key stays unhandled.
        if (vm.CalibrationMode == Common.Config.Suite.CalibrationMode.Automatic)
          return;

        e.Handled = true;

        // Plain arrows step 0.1; with Ctrl or Shift held the step is 1.
        double sign = xOffset;
        if(!KeyboardHelper.IsCtrlDown && !KeyboardHelper.IsShiftDown)
          sign /= 10;

        var newOffset = vm.ActiveSignalCalibrationLevel + sign;
        // Levels stay within -60 to 60. From 59.95, a plain Right gives 60.05 and is dropped, but
        // the key is already marked handled.
        if (newOffset < -60 || newOffset > 60)
          return;

        vm.ActiveSignalCalibrationLevel = newOffset;
      }
      else if(yOffset != 0)
      {
        e.Handled = true;
        vm.SelectNextSignal(yOffset);
      }
    }
  }
}
