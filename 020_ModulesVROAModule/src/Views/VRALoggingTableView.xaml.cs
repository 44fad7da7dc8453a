/*
 * Code-behind for the logging table, whose cell context menus open only over a column with results
 * and delete the last point of that column.
 */
using Localization;
using Modules.VROAModule.ViewModels;
using System.Windows;
using System.Windows.Controls;

namespace Modules.VROAModule.Views
{
    /// <summary>
    /// Interaction logic for LoggingTableView.xaml
    /// </summary>
    public partial class VRALoggingTableView : UserControl
    {
        public VRALoggingTableView()
        {
            InitializeComponent();
        }

        public VRALoggingTableView(object context)
        {
            DataContext = context;
            InitializeComponent();
        }

        private void OnCellContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            VRALoggingViewModel viewModel = DataContext as VRALoggingViewModel;
            if (viewModel == null || viewModel.IsPrinting)
            {
                e.Handled = true;
                return;
            }

            // The column is read from the DataContext of the element that raised the event; a
            // missing column or one without results suppresses the menu, as printing does.
            LoggingColumnViewModel columnModel = (e.Source as FrameworkElement)?.DataContext as LoggingColumnViewModel;
            if (columnModel == null || !columnModel.HasResults)
            {
                e.Handled = true;
            }
        }

        private void OnDeleteLastClick(object sender, RoutedEventArgs e)
        {
            // The column comes from the sender's own DataContext, so the delete acts on whichever
            // column the clicked element is bound to.
            LoggingColumnViewModel viewModel = (sender as FrameworkElement)?.DataContext as LoggingColumnViewModel;
            if (viewModel == null)
            {
                e.Handled = true;
                return;
            }

            viewModel.DeleteLastPoint();
        }
    }
}
