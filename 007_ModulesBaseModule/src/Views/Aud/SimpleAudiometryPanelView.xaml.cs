/*
 * Panel view whose single constructor only loads its XAML, leaving DataContext to be inherited or
 * set from outside.
 */
using System.Windows.Controls;
using Common.SuiteTools;
using Modules.BaseModule.ViewModels.Common;
using Modules.BaseModule.ViewModels.Aud;

namespace Modules.BaseModule.Views.Aud
{
	/// <summary>
	/// Interaction logic for SimpleAudiometryPanelView.xaml
	/// </summary>
	public partial class SimpleAudiometryPanelView : UserControl
	{
		public SimpleAudiometryPanelView()
		{
			InitializeComponent();
		}
	}
}
