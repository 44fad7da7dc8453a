/*
 * A named speaker calibration identified by a Guid and tied to one output type, holding separate
 * left and right calibration data. It is observable and cloneable, and an extension picks the data
 * for one side.
 */
using Common.Interfaces.Enums;
using System;
using System.ComponentModel;

namespace Common.Interfaces.Core.RemHit
{
    public interface ISpeakerCalibration : INotifyPropertyChanged, ICloneable
    {
        Guid Guid { get; set; }
        string Name { get; set; }
        OutputType OutputType { get; set; }
        ISpeakerCalibrationData LeftCalibration { get; set; }
        ISpeakerCalibrationData RightCalibration { get; set; }
    }
}

namespace Common.Interfaces.Core.RemHit
{
    /// <summary>
    /// Get returns LeftCalibration only for Earside.Left. Right, Both and any other value give
    /// RightCalibration, so Both reads the right side.
    /// </summary>
    public static class SpeakerCalibrationExtensions
    {
        /// <summary>The calibration data of the speaker on one side (Left, else Right).</summary>
        public static ISpeakerCalibrationData Get(this ISpeakerCalibration calibration, Enums.Earside earside) =>
            earside == Enums.Earside.Left ? calibration.LeftCalibration : calibration.RightCalibration;
    }
}
