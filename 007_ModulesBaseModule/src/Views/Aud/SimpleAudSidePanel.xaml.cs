/*
 * Side panel view that loads its XAML; the second constructor sets the given context as
 * DataContext before InitializeComponent runs.
 */
using System.Windows.Controls;
using Common.SuiteTools;
using Modules.BaseModule.ViewModels.Common;

namespace Modules.BaseModule.Views.Aud
{
	/// <summary>
	/// Interaction logic for SimpleAudSidePanel.xaml
	/// </summary>
	public partial class SimpleAudSidePanel : UserControl
	{
		public SimpleAudSidePanel()
		{
			InitializeComponent();
		}

		public SimpleAudSidePanel(object context)
		{
			DataContext = context; 
			InitializeComponent();
		}
	}
}
