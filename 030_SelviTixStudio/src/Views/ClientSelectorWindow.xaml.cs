/*
 * Window that hosts the client selector; the second constructor sets the given object as
 * DataContext before InitializeComponent, so XAML bindings resolve against it from the start.
 */
using System.Windows;
using SelviTix.Studio.ViewModels;
using Common.SybeVel.Controls;

namespace SelviTix.Studio.Views
{
	/// <summary>
	/// Interaction logic for ClientSelectorWindow.xaml
	/// </summary>
	public partial class ClientSelectorWindow : StyledWindow
	{
        public ClientSelectorWindow()
        {
            InitializeComponent();
        }

        public ClientSelectorWindow(object context)
        {
            DataContext = context;
            InitializeComponent();
        }
	}
}
