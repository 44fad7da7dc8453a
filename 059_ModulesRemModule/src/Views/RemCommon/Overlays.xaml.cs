/*
 * Overlay control; the second constructor assigns DataContext before InitializeComponent, so
 * bindings start against the supplied context.
 */
namespace Modules.RemModule.Views.RemCommon
{
	using System.Windows;
	using System.Windows.Controls;
	using ViewModels.RemCommon;

	public partial class Overlays : UserControl
	{
		public Overlays()
		{
			InitializeComponent();
		}

		public Overlays(object context)
		{
			DataContext = context;
			InitializeComponent();
		}
	}
}
