/*
 * Data editor view; the context constructor sets DataContext before InitializeComponent loads the
 * XAML.
 */
using System.Windows.Controls;

namespace Modules.BaseModule.Views.Aud
{
	public partial class ToneAudiometryDataEditorView : UserControl
	{
		public ToneAudiometryDataEditorView()
		{
			InitializeComponent();
		}

		public ToneAudiometryDataEditorView(object context)
		{
			DataContext = context;
			InitializeComponent();
		}
	}
}
