/*
 * Probe state monitors view with no behaviour beyond DataContext assignment, which the context
 * constructor does before InitializeComponent runs.
 */
namespace Modules.RemModule.Views.RemCommon
{
	using System.Windows;
	using System.Windows.Controls;

	/// <summary>
	/// Interaction logic for ProbeStateMonitorsView.xaml
	/// </summary>
	public partial class ProbeStateMonitorsView : UserControl
	{
		public ProbeStateMonitorsView()
		{
			InitializeComponent();
		}

		public ProbeStateMonitorsView(object context)
		{
			DataContext = context;
			InitializeComponent();
		}
	}
}
