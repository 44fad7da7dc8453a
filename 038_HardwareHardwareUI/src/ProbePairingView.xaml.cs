/*
 * Code-behind for the probe pairing view, which takes its view model as data context.
 */
using System.Windows.Controls;

namespace Hardware.HardwareUI
{
	/// <summary>
	/// Interaction logic for ProbePairingView.xaml
	/// </summary>
	public partial class ProbePairingView : UserControl
	{
		public ProbePairingView()
		{
			InitializeComponent();
		}

		public ProbePairingView(object context)
		{
			DataContext = context;
			InitializeComponent();
		}
	}
}
