/*
 * RemGraphsView has no behaviour of its own; its context constructor applies DataContext before
 * InitializeComponent parses the XAML.
 */
namespace Modules.RemModule.Views.RemCommon
{
	using System.Windows;
	using System.Windows.Controls;

	/// <summary>
	/// Interaction logic for RemGraphsView.xaml
	/// </summary>
	public partial class RemGraphsView : UserControl
	{
		public RemGraphsView()
		{
			InitializeComponent();
		}

		public RemGraphsView(object context)
		{
			DataContext = context;
			InitializeComponent();
		}
	}
}
