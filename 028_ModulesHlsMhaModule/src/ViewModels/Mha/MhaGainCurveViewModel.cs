using System.Collections.Generic;

using Common.Interfaces.Core.Common;
using Common.Interfaces.Enums;
using Common.Interfaces.Targets;

using Seldavex.MvvmTools.Collections;
using Seldavex.MvvmTools.Collections.Interfaces;

namespace Modules.HlsMhaModule.ViewModels.Mha
{
    /// <summary>
    /// The gain curve of one ear of the hearing aid simulator: points in order of frequency, either
    /// set by the user or taken from a prescription's target.
    /// </summary>
    public class MhaGainCurveViewModel
    {
        public MhaGainCurveViewModel(Earside earside, IList<FittingPoint> target = null)
        {
            Earside = earside;
            if (target != null)
            {
                foreach (FittingPoint point in target)
                {
                    Points.Add(new MhaGainPoint((GainPoint)point));
                }
            }
        }

        public Earside Earside { get; }

        public IObservableCollection<MhaGainPoint> Points { get; } = new ObservableCollection<MhaGainPoint>();
    }
}
