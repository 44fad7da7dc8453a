/*
 * Defines the control surface of a REM test: start and stop, with autoStop and saveData both
 * defaulting to true. It also covers the running state, signal type, level, the core, the left and
 * right curve data, and the test state.
 */
using System.ComponentModel;
using Common.Data.Rem.Common;
using Common.Interfaces.Core.RemHit;
using Common.Interfaces.Enums;
using Modules.RemModule.ViewModels.RemCommon;

namespace Modules.RemModule.ViewModels.ReXr
{
    public interface IRemTest : INotifyPropertyChanged
    {
        void Start(bool autoStop = true);
        void Stop(bool saveData = true);

        bool IsRunning { get; }
        SignalType SignalType { get; set; }
        int Level { get; set; }
        IRemHitCore RemCore { get; }

        RemCurveData LeftRemDataCurve { get; set; }
        RemCurveData RightRemDataCurve { get; set; }
        TestState TestState { get; set; }
    }
}
