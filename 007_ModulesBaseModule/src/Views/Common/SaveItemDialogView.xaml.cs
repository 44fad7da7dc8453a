/*
 * Code-behind for the save-item dialog. The context constructor sets DataContext before
 * InitializeComponent so bindings resolve against it from the start.
 */
using Seldavex.MvvmTools.Interfaces;
using Common.SuiteTools;
using Modules.BaseModule.Views.Common;
using System.Windows;
using System.Windows.Controls;


namespace Modules.BaseModule.Views.Common
{
    public partial class SaveItemDialogView : UserControl
    {
        public SaveItemDialogView()
        {
            InitializeComponent();
        }

        public SaveItemDialogView(object context)
        {
            DataContext = context;
            InitializeComponent();
        }
    }
}
