namespace Modules.RemModule.Views.RemCommon
{
	using System.Windows.Controls;
	using System.Windows.Input;
	using Seldavex.MvvmTools.Commands;
	using ViewModels.RemCommon;

	/// <summary>
	/// Interaction logic for RemLevelView.xaml
	/// </summary>
	public partial class RemLevelView : UserControl
	{
		private ICommand m_levelContextMenuCommand;

		public RemLevelView()
		{
			// The command reads DataContext when it runs, not at construction, so it follows later
			// context changes.
			m_levelContextMenuCommand = new Command(() =>
			{
				var remVm = DataContext as BaseRemCoreTestViewModel;

				// For right clicking on signal level to provide bypass signal cal
				if (remVm != null && remVm.CanBypassSignalCalibration)
				{
					LevelContextMenuPopup.IsOpen = true;
				}
			});

			InitializeComponent();
		}

		public ICommand LevelContextMenuCommand
		{
			get => m_levelContextMenuCommand;
		}
	}
}
