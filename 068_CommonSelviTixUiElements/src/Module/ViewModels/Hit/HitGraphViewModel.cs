/*
 * HIT frequency graph that adds a target view model to the base graph's ear, data, test and axis
 * state; the base constructor takes the Y axis units from the data's curve type.
 */
using Common.Interfaces.Enums;

namespace Common.SelviTixUiElements.Module.ViewModels.Hit
{
    /// <summary>The HIT frequency graph: the test's curves over the prescription targets.</summary>
    public class HitGraphViewModel : BaseHitGraphViewModel
    {
        public HitGraphViewModel(Earside earside, IHitDataViewModel dataViewModel, IHitTestViewModel testViewModel,
                                 IHitTargetViewModel targetViewModel)
            : base(earside, dataViewModel, testViewModel)
        {
            TargetViewModel = targetViewModel;
        }

        public IHitTargetViewModel TargetViewModel { get; }
    }
}
