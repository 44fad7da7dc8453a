/*
 * Code-behind for the base module control. The context constructor sets DataContext before
 * InitializeComponent, so markup bindings resolve against that context from the start.
 */
using System.Windows;
using System.Windows.Controls;
using Seldavex.MvvmTools.Interfaces;
using Modules.BaseModule.ViewModels;

namespace Modules.BaseModule.Views
{
    public partial class BaseModuleView : UserControl
    {
        public BaseModuleView()
        {
            InitializeComponent();
        }
        public BaseModuleView(object context)
        {
            DataContext = context;
            InitializeComponent();
        }
    }
}
