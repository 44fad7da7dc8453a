/*
 * Signal view whose context menu is suppressed either by the NoSetupMenu property or when its
 * RemSignalsViewModel DataContext has no SetupCommand.
 */
namespace Modules.RemModule.Views.RemCommon
{
	using System.Windows;
	using System.Windows.Controls;
	using ViewModels.RemCommon;

	/// <summary>
	/// Interaction logic for RemSignalView.xaml
	/// </summary>
	public partial class RemSignalView : UserControl
	{
		private static readonly DependencyProperty NoSetupMenuProperty =
			DependencyProperty.Register("NoSetupMenu", typeof(bool), typeof(RemSignalView));

		public bool NoSetupMenu
		{
			get => (bool)GetValue(NoSetupMenuProperty);
			set => SetValue(NoSetupMenuProperty, value);
		}

		public RemSignalView()
		{
			InitializeComponent();
			ContextMenuOpening +=
				(s, e) =>
				{
					// Marking the event handled stops the menu from opening; a DataContext of any
					// other type can only suppress it through NoSetupMenu.
					if (NoSetupMenu || (DataContext is RemSignalsViewModel remSignalVm &&
					                    remSignalVm.SetupCommand == null))
					{
						e.Handled = true;
					}
				};
		}
	}
}
