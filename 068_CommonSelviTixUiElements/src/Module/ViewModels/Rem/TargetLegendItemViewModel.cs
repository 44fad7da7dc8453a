using System.Collections.Generic;
using System.Linq;
using Common.SelviTixUiElements.Module.ViewModels.Common;

namespace Common.SelviTixUiElements.Module.ViewModels.Rem
{
    /// <summary>The one legend entry of a printed graph's targets (one per input level), standing for the first</summary>
    public class TargetLegendItemViewModel : LegendItemViewModel
    {
        public TargetLegendItemViewModel(IList<ITargetCurveViewModel> targets) : base(targets?.FirstOrDefault())
        {
            Targets = targets;
        }

        public IList<ITargetCurveViewModel> Targets { get; }
    }
}
