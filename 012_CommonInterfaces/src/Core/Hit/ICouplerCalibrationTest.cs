/*
 * A Hit test with a separate verification run, a state, and NewDataAvailable events that carry
 * arrays of gain points.
 */
using System.ComponentModel;

namespace Common.Interfaces.Core.Hit
{
    public interface ICouplerCalibrationTest : IHitTest, INotifyPropertyChanged
    {
        void StartVerification();
        bool IsVerifying { get; }
        
        HitTestState State { get;}

        event System.Action<Common.GainPoint[]> NewDataAvailable;
    }
}
