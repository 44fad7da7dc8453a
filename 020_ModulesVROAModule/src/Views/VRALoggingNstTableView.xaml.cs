/*
 * Code-behind for the NST/QC log table that guards its cell context menu and forwards a
 * delete-last command to the shared logging view model.
 */
using Localization;
using Modules.VROAModule.ViewModels;
using System.Windows;
using System.Windows.Controls;

namespace Modules.VROAModule.Views
{
    /// <summary>
    /// Displays NST/QC log entries into control
    /// </summary>
    public partial class VRALoggingNstTableView : UserControl
    {
        public VRALoggingNstTableView()
        {
            InitializeComponent();
        }

        public VRALoggingNstTableView(object context)
        {
            DataContext = context;
            InitializeComponent();
        }

        private void OnCellContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            VRALoggingViewModel viewModel = DataContext as VRALoggingViewModel;
            // Marking the opening event handled keeps the menu closed when no logging view model
            // is bound or a print is running.
            if (viewModel == null || viewModel.IsPrinting)
            {
                e.Handled = true;
            }
        }

        private void OnDeleteLastClick(object sender, RoutedEventArgs e)
        {
            VRALoggingViewModel viewModel = DataContext as VRALoggingViewModel;
            if (viewModel == null)
            {
                e.Handled = true;
                return;
            }
            // The delete acts on the view model itself; no column is taken from the sender.
            viewModel.DeleteLastNstPoint();
        }
    }
}
