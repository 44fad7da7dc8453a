using Modules.AudBaseModule.ViewModels;

namespace Modules.AudModule.Views.AudCommon
{
    /// <summary>
    /// View of the MonitorsViewModel dialog.
    /// </summary>
    public partial class MonitorView
    {
        public MonitorView(MonitorsViewModel viewModel)
        {
            InitializeComponent();
            DataContext = viewModel;
        }
    }
}
