/*
 * Reference response calibration view; DataContext is only assigned when a non-null context is
 * passed.
 */
namespace Modules.RemModule.Views.RemCommon
{
	using System.Windows;

	public partial class ReferenceResponseCalibrationView
	{
		public ReferenceResponseCalibrationView(object context = null)
		{
			if (context != null)
				DataContext = context;
			InitializeComponent();
		}
	}
}
