/*
 * Adds the nullable ResultEin and ResultHfa50 to the probe point results of a Hit test.
 */
using System.ComponentModel;

namespace Common.Interfaces.Core.Hit
{
    public interface IEquivalentInputNoiseTest : IHitTest, INotifyPropertyChanged, IHitTestProbePointsResult
    {
        double? ResultEin { get; }
        double? ResultHfa50 { get; }
    }
}
