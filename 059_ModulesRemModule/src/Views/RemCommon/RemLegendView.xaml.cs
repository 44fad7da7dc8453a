/*
 * Legend view that chooses the left or right legend collection of a Rem test view model according
 * to StaticEarside. The lookup runs DataContext as IRemLegendViewModel, then RemTestViewModel,
 * then the side-specific collection, and it yields null when any link is missing.
 */
namespace Modules.RemModule.Views.RemCommon
{
	using System.Windows;
	using System.Windows.Controls;
	using Seldavex.MvvmTools.Collections.Interfaces;
	using Common.Interfaces.Enums;
	using ViewModels.RemCommon;
	using Common.SelviTixUiElements.Module.ViewModels.Rem;

	public partial class RemLegendView : UserControl
	{
		public RemLegendView()
		{
			InitializeComponent();
		}

		public RemLegendView(object context)
		{
			this.DataContext = context;
			InitializeComponent();
		}

		private static readonly DependencyProperty StaticEarsideProperty =
					DependencyProperty.Register("StaticEarside", typeof(Earside), typeof(RemLegendView));

		public Earside StaticEarside
		{
			get => (Earside)GetValue(StaticEarsideProperty);
			set => SetValue(StaticEarsideProperty, value);
		}

		private IRemLegendViewModel RemLegendVm => DataContext as IRemLegendViewModel;
		private BaseRemTestViewModel RemTestVm => RemLegendVm?.RemTestViewModel;

		public IObservableCollection<RemLegendViewModel> LegendViewModels
		{
			// Every Earside value other than Right selects the left collection.
			get => StaticEarside != Earside.Right ? RemTestVm?.RemLeftGraphLegendViewModels : RemTestVm?.RemRightGraphLegendViewModels;
		}
	}
}
