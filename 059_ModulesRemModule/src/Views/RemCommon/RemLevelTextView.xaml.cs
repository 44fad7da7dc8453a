/*
 * Only wires up DataContext; the context constructor assigns it before InitializeComponent, so the
 * XAML bindings resolve against it.
 */
namespace Modules.RemModule.Views.RemCommon
{
	using System.Windows.Controls;
	using RemCommon;

	/// <summary>
	/// View showing Measured Level text
	/// </summary>
	public partial class RemLevelTextView : UserControl
	{
		public RemLevelTextView()
		{
			InitializeComponent();
		}

		public RemLevelTextView(object context)
		{
			DataContext = context;
			InitializeComponent();
		}
	}
}
