/*
 * Base for every Hit test: start, stop, a running flag, progress and a settable test state.
 */
using System.ComponentModel;

namespace Common.Interfaces.Core.Hit
{
    public interface IHitTest : INotifyPropertyChanged
    {
        void Start();
        void Stop();
        bool IsRunning { get; }
        double TestProgress { get; } // [0-1.0]
        HitTestState TestState { get; set; }
    }
}
