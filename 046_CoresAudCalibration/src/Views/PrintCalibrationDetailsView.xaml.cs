/*
 * A print layout with no behaviour beyond construction; the view model passed to the second
 * constructor becomes its DataContext before the XAML content is created.
 */
using Common.Config.Suite;
using Common.Interfaces.Core.Aud;
using Common.Localization.Properties;
using Cores.AudCalibration.ViewModels;
using Seldavex.MvvmTools.Services;
using System.Windows;
using System.Windows.Controls;

namespace Cores.AudCalibration.Views
{
  /// <summary>
  /// Interaction logic for PrintCalibrationDetailsView.xaml
  /// </summary>
  public partial class PrintCalibrationDetailsView : UserControl
  {
    public PrintCalibrationDetailsView()
    {
      InitializeComponent();
    }

    public PrintCalibrationDetailsView(object viewModel)
    {
      DataContext = viewModel;
      InitializeComponent();
    }
  }
}
