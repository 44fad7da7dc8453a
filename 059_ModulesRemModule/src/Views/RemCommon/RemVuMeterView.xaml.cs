/*
 * RemVuMeterView holds no logic; its context constructor sets DataContext ahead of
 * InitializeComponent, so bindings start with that context.
 */
namespace Modules.RemModule.Views.RemCommon
{
	using System.Windows;
	using System.Windows.Controls;

	/// <summary>
	/// Interaction logic for RemVuMeterView.xaml
	/// </summary>
	public partial class RemVuMeterView : UserControl
	{
		public RemVuMeterView()
		{
			InitializeComponent();
		}
		public RemVuMeterView(object context)
		{
			DataContext = context;
			InitializeComponent();
		}
	}
}
