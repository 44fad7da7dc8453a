using Common.Interfaces.Enums;
using Seldavex.MvvmTools.Helpers.Implementations;

namespace Common.SelviTixUiElements.Module.ViewModels.Aud
{
    /// <summary>
    /// The graph of a test that plays a tone to each ear at once (ABLB, Stenger): the results of
    /// the data view model and, while testing, the running test. A printed graph has no test view
    /// model.
    /// </summary>
    public class DualToneGraphViewModel<TData, TTest> : PropertyChangeHelper
    {
        private Earside m_earside;

        public DualToneGraphViewModel(Earside earside, TData dataViewModel, TTest testViewModel)
        {
            m_earside = earside;
            DataViewModel = dataViewModel;
            TestViewModel = testViewModel;
        }

        public Earside Earside
        {
            get => m_earside;
            set => SetProperty(value, ref m_earside);
        }

        public TData DataViewModel { get; }

        public TTest TestViewModel { get; }

        public bool IsPrinting { get; set; }

        public bool AsIcon { get; set; }
    }
}
