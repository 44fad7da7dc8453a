using Common.Interfaces.Enums;

namespace Common.SelviTixUiElements.Module.ViewModels.Aud.Ablb
{
    /// <summary>
    /// The ABLB graph: the balance curve of the data view model and, while testing, the levels of
    /// the running test. A printed graph has no test view model.
    /// </summary>
    public class AblbGraphViewModel : DualToneGraphViewModel<IAblbDataViewModel, IAblbTestViewModel>
    {
        public AblbGraphViewModel(Earside earside, IAblbDataViewModel dataViewModel, IAblbTestViewModel testViewModel)
            : base(earside, dataViewModel, testViewModel)
        {
        }
    }
}
