/*
 * One side's speaker calibration data: equalizer calibration points, resulting gain points and an
 * input gain. It is observable and cloneable.
 */
using Common.Interfaces.Core.Common;
using System;
using System.ComponentModel;

namespace Common.Interfaces.Core.RemHit
{
    public interface ISpeakerCalibrationData : INotifyPropertyChanged, ICloneable
    {
        EqPoint[] CalibrationPoints { get; set; }
        GainPoint[] ResultPoints { get; set; }
        double InputGain { get; set; }
    }
}
