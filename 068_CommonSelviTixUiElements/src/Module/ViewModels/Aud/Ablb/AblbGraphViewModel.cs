using Common.Interfaces.Enums;
using Seldavex.MvvmTools.Helpers.Implementations;

namespace Common.SelviTixUiElements.Module.ViewModels.Aud.Ablb
{
    /// <summary>
    /// The ABLB graph: the balance curve of the data view model and, while testing, the levels of
    /// the running test. A printed graph has no test view model.
    /// </summary>
    public class AblbGraphViewModel : PropertyChangeHelper
    {
        private Earside m_earside;

        public AblbGraphViewModel(Earside earside, IAblbDataViewModel dataViewModel, IAblbTestViewModel testViewModel)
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

        public IAblbDataViewModel DataViewModel { get; }

        public IAblbTestViewModel TestViewModel { get; }

        public bool IsPrinting { get; set; }

        public bool AsIcon { get; set; }
    }
}
