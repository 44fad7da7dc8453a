/*
 * Single probe state monitor with no logic of its own; the context constructor sets DataContext
 * before the XAML loads, so bindings see it from the start.
 */
namespace Modules.RemModule.Views.RemCommon
{
	using System.Windows;
	using System.Windows.Controls;

	/// <summary>
	/// Interaction logic for ProbeStateMonitorView.xaml
	/// </summary>
	public partial class ProbeStateMonitorView : UserControl
	{
		public ProbeStateMonitorView()
		{
			InitializeComponent();
		}

		public ProbeStateMonitorView(object context)
		{
			DataContext = context;
			InitializeComponent();
		}
	}
}
