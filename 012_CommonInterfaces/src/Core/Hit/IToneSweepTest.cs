using Common.Interfaces.Core.Common;
using Common.Interfaces.Core.RemHit;
using Common.Interfaces.Enums;
using System;
using System.ComponentModel;

namespace Common.Interfaces.Core.Hit
{
    /// <summary>
    /// A tone sweep Hit test and IMeasurement with a set output, level, calibration frequency and
    /// optional precalibration; Result delivers probe points.
    /// </summary>
    public interface IToneSweepTest : IHitTest, INotifyPropertyChanged, IMeasurement
    {
        bool UsePrecalibration { get; set; }
        double Level { get; set; }
        int CalibrationFrequency { get; set; }
        OutputType Output { get; set; }
        bool StartWhenLevelIsFound { get; set; }

        HitTestState State { get; }
        /// <summary>
        /// Runs from 0 to 100, unlike TestProgress from IHitTest, which runs from 0 to 1.
        /// </summary>
        double PercentCompleted { get;} // [0-100]

        event Action<ProbePoint[]> Result;
    }
}
