/*
 * Opens InfoPopup from a button or from a double click on a selected list item, and closes it from
 * the popup's close button.
 */
using Seldavex.MvvmTools.Helpers.Implementations;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Cores.AudCalibration.Views
{
  /// <summary>
  /// Interaction logic for CalibrationInfoView.xaml
  /// </summary>
  public partial class CalibrationInfoView : UserControl
  {
    public CalibrationInfoView()
    {
      InitializeComponent();
    }

    public CalibrationInfoView(object context)
    {
      DataContext = context;
      InitializeComponent();
    }

    private void ShowInfo_Click(object sender, RoutedEventArgs e)
    {
      InfoPopup.IsOpen = true;
    }

    private void Popup_CloseButtonClick(object sender, RoutedEventArgs e)
    {
      InfoPopup.IsOpen = false;
    }

    /// <summary>
    /// Starts at construction time, so the first mouse-up is measured from when the view was
    /// created.
    /// </summary>
    DateTime m_lastReleaseTime = DateTime.Now;
    /// <summary>
    /// Treats two mouse-ups within the system double-click time as a double click. The timestamp is
    /// updated before any check, so every release counts, even when there is no selection.
    /// </summary>
    private void ListView_MouseUp(object sender, MouseButtonEventArgs e)
    {
      var doubleClickTime = (DateTime.Now - m_lastReleaseTime).TotalMilliseconds;
      m_lastReleaseTime = DateTime.Now;

      var listView = sender as ListView;
      if (listView == null)
        return;

      if (listView.SelectedItem != null)
        if (doubleClickTime <= NativeWindowsHelper.GetDoubleClickTime())
        {
          InfoPopup.IsOpen = true;
        }

    }
  }
}
