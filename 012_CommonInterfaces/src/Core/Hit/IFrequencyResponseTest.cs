using System.ComponentModel;
using Common;
using Common.Interfaces.Core.Common;

namespace Common.Interfaces.Core.Hit
{
    /// <summary>
    /// This test combines frequency, signal, level, MSC, precalibration, live data and probe point
    /// results.
    /// </summary>
    public interface IFrequencyResponseTest : IHitTest, INotifyPropertyChanged, IHitTestFrequency, IHitTestSignal, IHitTestLevel, IHitTestMsc, IHitTestPrecalibrator, IHitTestLiveData, IHitTestProbePointsResult
    {
        // WARNING - CLR Object - This code refreshes the Live buffer.
        //                      - Calling this getter multiple times will result in performance hit // ANDAX-349
        ProbePoint[] GetResult(out int? minFrequency, out int? maxFrequency);
    }
}
