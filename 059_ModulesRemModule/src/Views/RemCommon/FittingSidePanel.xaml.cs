/*
 * Side panel that opens TargetMessagePopup while the FittingSidePanelViewModel's
 * TargetCalculatorMessage holds text and closes it when the message is null or empty. On each
 * DataContext change it moves its PropertyChanged subscription from the old view model to the new
 * one. A click on the panel or the popup closes the popup.
 */
namespace Modules.RemModule.Views.RemCommon
{
	using System.ComponentModel;
	using System.Threading.Tasks;
	using System.Windows;
	using System.Windows.Controls;
	using ViewModels.RemCommon;
	using Seldavex.MvvmTools.Helpers.Implementations;

	public partial class FittingSidePanel : UserControl
	{
		#region -  Constructors  -

		public FittingSidePanel()
		{
			// Attached before DataContext is assigned, so a context passed to the second
			// constructor is subscribed as well.
			DataContextChanged += OnDataContextChanged;
			InitializeComponent();
			TargetMessagePopup.MouseDown += (s, e) => TargetMessagePopup.IsOpen = false;
			MouseDown += (s, e) => TargetMessagePopup.IsOpen = false;
		}

		public FittingSidePanel(object context)
		{
			DataContextChanged += OnDataContextChanged;
			DataContext = context;
			InitializeComponent();
			TargetMessagePopup.MouseDown += (s, e) => TargetMessagePopup.IsOpen = false;
			MouseDown += (s, e) => TargetMessagePopup.IsOpen = false;
		}

		#endregion

		private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			// Detaching the old view model stops its later message changes from driving this
			// panel's popup.
			if (e.OldValue is FittingSidePanelViewModel oldVm)
			{
				oldVm.PropertyChanged -= OnFittingSidePanelViewModelPropertyChanged;
			}
			if (e.NewValue is FittingSidePanelViewModel newVm)
			{
				newVm.PropertyChanged += OnFittingSidePanelViewModelPropertyChanged;
			}
		}

		private void OnFittingSidePanelViewModelPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			// Use Dispatcher because the Popup will throw a security exception if it
			// doesn't exist yet.
			if (e.PropertyName == nameof(FittingSidePanelViewModel.TargetCalculatorMessage) &&
				DataContext is FittingSidePanelViewModel vm)
			{
				// The update runs from a worker thread and is marshalled back to the UI thread
				// through Dispatcher.Invoke, so the popup is only touched on its own thread.
				Task.Run(() =>
				{
					return Dispatcher.Invoke(() =>
					{
						return TargetMessagePopup.IsOpen = !string.IsNullOrEmpty(vm.TargetCalculatorMessage);
					});
				});
			}
		}
	}
}
