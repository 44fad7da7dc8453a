/*
 * Test view with two constructors: one only loads the XAML, the other first sets the given object
 * as DataContext.
 */
using Common.Interfaces.ModuleInterface;
using Modules.BaseModule.ViewModels.Common;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace Modules.BaseModule.Views.Aud
{
	public partial class SimpleAudTestView : UserControl
	{
		public SimpleAudTestView()
		{
			InitializeComponent();
		}

		public SimpleAudTestView(object context)
		{
			DataContext = context;
			InitializeComponent();
		}
	}
}
