using System.Windows;
using Common.Data.Impedance.Tympanometry;
using Common.Interfaces.Enums;
using Common.Interfaces.ModuleInterface;
using Common.SelviTixUiElements.Module.ViewModels.Impedance.Tymp;
using Seldavex.MvvmTools.Collections;
using Seldavex.MvvmTools.Collections.Interfaces;
using Modules.ImpModule.Views;

namespace Modules.ImpModule.ViewModels.Tymp
{
    /// <summary>
    /// Tympanometry: the curves sent by the tympanometer, per ear, drawn on the tympanogram graph.
    /// </summary>
    public class TympTestViewModel : BaseImpTestViewModel<TympDataSet, TympCurveData>, ITympDataViewModel
    {
        private readonly IObservableCollection<TympCurveViewModel> m_tympCurveViewModels = new AsyncObservableCollection<TympCurveViewModel>();
        private readonly IObservableCollection<TympCurveViewModel> m_overlayCurveViewModels = new ObservableCollection<TympCurveViewModel>();
        private TympGraphViewModel m_graphViewModel;

        public TympTestViewModel(IModuleController moduleController, ImpViewModel impViewModel)
            : base(moduleController, impViewModel, TestId.Tymp)
        {
            PropertyChanged += (sender, args) =>
            {
                if (args.PropertyName == nameof(DataSet))
                {
                    UpdateTympCurves();
                }
            };
        }

        /// <summary>The curves of the ear shown</summary>
        public IObservableCollection<TympCurveViewModel> TympCurveViewModels => m_tympCurveViewModels;

        public IObservableCollection<TympCurveViewModel> OverlayCurveViewModels => m_overlayCurveViewModels;

        /// <summary>The graph of the ear shown, on the module's tymp settings; made with the view</summary>
        public TympGraphViewModel GraphViewModel
        {
            get
            {
                if (m_graphViewModel == null)
                {
                    m_graphViewModel = new TympGraphViewModel(Earside, this, m_impViewModel.ImpSettings.TympSettings, false);
                    UpdateTympCurves();
                }

                return m_graphViewModel;
            }
        }

        /// <summary>Once the graph is made, its ear follows the test's and its curves the shown data set's</summary>
        private void UpdateTympCurves()
        {
            if (m_graphViewModel == null)
            {
                return;
            }

            m_tympCurveViewModels.Clear();
            m_graphViewModel.Earside = Earside;
            var dataSet = DataSet;
            if (dataSet != null)
            {
                foreach (var curve in dataSet)
                {
                    m_tympCurveViewModels.Add(new TympCurveViewModel(curve, Earside, null));
                }
            }
        }

        protected override FrameworkElement GenerateView() => new TympView(this);
    }
}
