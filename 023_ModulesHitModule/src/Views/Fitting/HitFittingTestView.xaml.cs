/*
 * Code-behind for a user control; the second constructor accepts any object and makes it the data
 * context for the control's bindings.
 */
using System.Windows.Controls;

namespace Modules.HitModule.Views.Fitting
{
	/// <summary>
	/// Interaction logic for HitFittingTestView.xaml
	/// </summary>
	public partial class HitFittingTestView : UserControl
	{
		public HitFittingTestView()
		{
			InitializeComponent();
		}

		public HitFittingTestView(object context)
		{
			// The context is assigned before InitializeComponent, so the elements loaded from XAML
			// already inherit it.
			DataContext = context;
			InitializeComponent();
		}
	}
}
