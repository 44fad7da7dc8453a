using System.Windows;
using Common.Interfaces.Enums;
using Common.SelviTixUiElements.Module.Views.Aud.Ablb;
using Modules.AudModule.ViewModels.Ablb;

namespace Modules.AudModule.Views.Ablb
{
    /// <summary>
    /// View of the ABLB test: the levels of both ears, the frequency steps, start, stop, store and
    /// the output, over the test's ABLB graph.
    /// </summary>
    internal partial class AblbView
    {
        private readonly AblbTestViewModel m_viewModel;

        public AblbView(AblbTestViewModel viewModel)
        {
            InitializeComponent();
            DataContext = m_viewModel = viewModel;
            Graph.Content = new AblbGraphView(viewModel.ViewModel);
        }

        private void OnStart(object sender, RoutedEventArgs e) => m_viewModel.CommandExecuter(Commands.AblbStart);

        private void OnStop(object sender, RoutedEventArgs e) => m_viewModel.CommandExecuter(Commands.AblbStop);
    }
}
