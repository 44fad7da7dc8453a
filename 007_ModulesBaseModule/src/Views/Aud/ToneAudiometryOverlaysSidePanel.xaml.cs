/*
 * Overlays side panel view; one constructor sets the given context as DataContext before loading
 * the XAML, the other only loads it.
 */
using System.Windows.Controls;

namespace Modules.BaseModule.Views.Aud
{
	/// <summary>
	/// Interaction logic for ToneAudiometryOverlaysSidePanel.xaml
	/// </summary>
	public partial class ToneAudiometryOverlaysSidePanel : UserControl
	{
		public ToneAudiometryOverlaysSidePanel(object context)
		{
			DataContext = context;
			InitializeComponent();
		}
		
		public ToneAudiometryOverlaysSidePanel()
		{
			InitializeComponent();
		}
	}
}
