/*
 * Code-behind for the slider setting view; the button handler requires the DataContext to be a
 * SliderSettingViewModel and sets its Value to 1000.
 */
using System.Windows;
using System.Windows.Controls;
using Common.SettingsUi.ViewModels;

namespace Common.SettingsUi.Views
{
	public partial class SliderSettingView : Grid
	{
		public SliderSettingView()
		{
			InitializeComponent();
		}

		public SliderSettingView(object context)
		{
			DataContext = context;
			InitializeComponent();
		}

		private void ButtonBase_OnClick(object sender, RoutedEventArgs e)
        {
            ((SliderSettingViewModel)DataContext).Value = 1000;
        }
    }
}
