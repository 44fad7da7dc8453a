using Common.Interfaces.Core.Common;
using Common.Interfaces.Enums;
using System;
using System.ComponentModel;

namespace Common.Interfaces.Core.RemHit
{
    /// <summary>
    /// Runs probe response calibration and holds the results per side.
    /// </summary>
    public interface IProbeResponseCalibrator : INotifyPropertyChanged
    {
        void Activate();
        void Deactivate();
        bool IsActive { get; }

        void Start(Earside earside = Earside.Both);
        /// <summary>
        /// Reports failure through the return value and the exception rather than throwing.
        /// </summary>
        bool Start(out Exception exception, Earside earside = Earside.Both);
        void Stop();
        /// <summary> The current earside that is calibrated. Both calibrates both channels, e.g. switched ear. </summary>
        Earside Earside { get; }
        TubeCalibratorState State { get; }
        /// <summary>
        /// Names the side whose calibration is invalid.
        /// </summary>
        Earside InvalidCalibration { get; }

        IProbeResponseCalibration LeftCalibration { get; }
        IProbeResponseCalibration RightCalibration { get; }
        GainPoint[] LeftProbePoints { get; }
        GainPoint[] RightProbePoints { get; }

        void Clear(Earside earside);

        int OctaveBands { get; set; }
        int MinFrequency { get; set; }
        int MaxFrequency { get; set; }
        /// <summary>
        /// dB. Example: a readout probe level of -40.
        /// </summary>
        double TargetLevel { get; set; }    // e.g. readout probe level -40 or min level -50 dB
        /// <summary>
        /// dB band around TargetLevel. Example: -40.03 to -39.9 is accepted for a -40 target.
        /// </summary>
        double Tolerance { get; set; }      // e.g. readout probe level -40.03 to -39.9 or min level -51 dB
    }
}
