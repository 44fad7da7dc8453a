/*
 * A Hit test with a verification start, a state, and NewDataAvailable events carrying gain points.
 */
using System.ComponentModel;

namespace Common.Interfaces.Core.Hit
{
    public interface IToneSweepCalibrationTest : IHitTest, INotifyPropertyChanged
    {
        void StartVerification();
        HitTestState State { get;}

        event System.Action<Common.GainPoint[]> NewDataAvailable;
    }
}
