using Common.Interfaces.Enums;
using System;
using System.ComponentModel;

namespace Common.Interfaces.Core.RemHit
{
    /// <summary>
    /// A named, Guid-identified speaker calibration for one output type, with separate data per
    /// side.
    /// </summary>
    public interface ISpeakerCalibration : INotifyPropertyChanged, ICloneable
    {
        /// <summary>
        /// Guid is the key ISpeakerCalibrationManager.GetSpeakerCalibration looks up.
        /// </summary>
        Guid Guid { get; set; }
        string Name { get; set; }
        OutputType OutputType { get; set; }
        ISpeakerCalibrationData LeftCalibration { get; set; }
        ISpeakerCalibrationData RightCalibration { get; set; }
    }
}
