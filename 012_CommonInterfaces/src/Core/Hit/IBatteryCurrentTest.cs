/*
 * Combines the shared Hit test facets for frequency, level, signal, MSC, live data and
 * precalibrator with battery pill access and a probe point result.
 */
using System.ComponentModel;
using Common.Interfaces.Core.Common;

namespace Common.Interfaces.Core.Hit
{
    public interface IBatteryCurrentTest : IHitTest, INotifyPropertyChanged, IHitTestFrequency, IHitTestLevel, IHitTestSignal, IHitTestMsc, IHitTestLiveData, IHitTestPrecalibrator
    {
        bool IsBatteryPillAvailable { get; }
        IHitBatteryPill BatteryPill { get; }

        ProbePoint[] ResultData { get; }
    }
}
