using Common.Interfaces.Enums;

namespace Common.SelviTixUiElements.Module.ViewModels.Hit.InputOutput
{
    /// <summary>The graph of the HIT input/output test: output over input level.</summary>
    public class InputOutputGraphViewModel : BaseHitGraphViewModel
    {
        public InputOutputGraphViewModel(Earside earside, IHitDataViewModel dataViewModel, bool isIcon)
            : base(earside, dataViewModel, null)
        {
            IsIcon = isIcon;
        }
    }
}
