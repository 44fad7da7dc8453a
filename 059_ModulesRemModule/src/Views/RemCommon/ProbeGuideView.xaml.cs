/*
 * Probe guide view; passing null leaves DataContext untouched instead of assigning null to it.
 */
namespace Modules.RemModule.Views.RemCommon
{
	using System.Windows;
	using Seldavex.MvvmTools.Helpers;
	using ViewModels.RemCommon;

	public partial class ProbeGuideView
	{
		public ProbeGuideView(object context = null)
		{
			if (context != null) DataContext = context;
			InitializeComponent();
		}
	}
}
