/*
 * Settings view with no logic of its own; the second constructor sets the data context before the
 * XAML content is built.
 */
using System.Windows;
using System.Windows.Controls;

namespace Cores.AudCalibration.Views
{
  /// <summary>
  /// Interaction logic for CalibrationSettingsView.xaml
  /// </summary>
  public partial class CalibrationSettingsView : UserControl
  {
    public CalibrationSettingsView()
    {
      InitializeComponent();
    }

    public CalibrationSettingsView(object context)
    {
      DataContext = context;
      InitializeComponent();
    }
  }
}
