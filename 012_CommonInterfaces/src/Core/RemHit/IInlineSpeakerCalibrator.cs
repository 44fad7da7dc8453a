using Common.Interfaces.Core.Common;
using System.ComponentModel;

namespace Common.Interfaces.Core.RemHit
{
    /// <summary>
    /// Calibrates the speaker while measuring, against reference points.
    /// </summary>
    public interface IInlineSpeakerCalibrator : INotifyPropertyChanged
    {
        IFftMeasurement SignalFftMeasurement { get; }

        void Start();
        void Stop();
        /// <summary>
        /// Returns false when calibration could not be done from the given reference points.
        /// </summary>
        bool Calibrate(ProbePoint[] referencePoints);
        bool IsCalibrating { get; }

        /// <summary>
        /// Clears the calibration state held by the calibrator.
        /// </summary>
        void Clear();

        /// <summary>
        /// Gets or sets the speaker calibration, to be used, can be null.
        /// </summary>
        ISpeakerCalibration SpeakerCalibration { get; set; }
    }
}
