/*
 * Holds one ear's attack/release graph, which takes its curves from its own data view model. The
 * base graph gets neither data nor test view model, so its DataViewModel stays null and
 * CurveTypeUnits starts Undefined.
 */
using Common.Interfaces.Enums;

namespace Common.SelviTixUiElements.Module.ViewModels.Hit.AttackRelease
{
    /// <summary>The graph of the HIT attack/release test: output level over time.</summary>
    public class AttackReleaseGraphViewModel : BaseHitGraphViewModel
    {
        public AttackReleaseGraphViewModel(Earside earside, IAttackReleaseDataViewModel dataViewModel, bool isIcon)
            : base(earside, null, null)
        {
            AttackReleaseDataViewModel = dataViewModel;
            // Set through the base property setter, so the graph raises a change notice for it.
            IsIcon = isIcon;
        }

        public IAttackReleaseDataViewModel AttackReleaseDataViewModel { get; }
    }
}
