/*
 * A Hit test for one signal; GetLevel returns a nullable level for a signal and a requested level.
 */
using System.ComponentModel;

namespace Common.Interfaces.Core.Hit
{
    public interface IPrecalibrationTest : IHitTest, INotifyPropertyChanged
    {
        HitSignalType Signal { get; set; }
        double? GetLevel(HitSignalType signal, double level);
        HitTestState State { get; }
    }
}
