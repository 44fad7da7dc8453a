/*
 * Holds a named calibration for one output type, with a separate data object for the left and
 * right speaker sides. Every setter goes through SetProperty, so each change raises a property
 * notification. Clone builds a new calibration with the same Guid and clones each side through
 * that side's own Clone. The side data's Clone rebuilds the equalizer points and copies the result
 * array.
 */
using System;
using System.Linq;
using Common.Interfaces.Core.Common;
using Common.Interfaces.Core.RemHit;
using Common.Interfaces.Enums;
using Seldavex.MvvmTools.Helpers.Implementations;

namespace Cores.Core.RemHit
{
    /// <summary>
    /// A named speaker calibration of one output: the equalizer and measured response per side.
    /// </summary>
    public class SpeakerCalibration : PropertyChangeHelper, ISpeakerCalibration
    {
        private string m_name;
        private OutputType m_outputType;
        private ISpeakerCalibrationData m_leftCalibration;
        private ISpeakerCalibrationData m_rightCalibration;

        /// <summary>
        /// Each new instance gets a fresh Guid, and Clone carries it over, so a clone and its
        /// source match the same Guid in SpeakerCalibrationManager.GetSpeakerCalibration.
        /// </summary>
        public Guid Guid { get; set; } = Guid.NewGuid();
        public string Name { get => m_name; set => SetProperty(value, ref m_name); }
        public OutputType OutputType { get => m_outputType; set => SetProperty(value, ref m_outputType); }
        public ISpeakerCalibrationData LeftCalibration { get => m_leftCalibration; set => SetProperty(value, ref m_leftCalibration); }
        public ISpeakerCalibrationData RightCalibration { get => m_rightCalibration; set => SetProperty(value, ref m_rightCalibration); }

        /// <summary>
        /// A side that is null stays null in the clone instead of failing.
        /// </summary>
        public object Clone() => new SpeakerCalibration
        {
            Guid = Guid,
            Name = Name,
            OutputType = OutputType,
            LeftCalibration = (ISpeakerCalibrationData)LeftCalibration?.Clone(),
            RightCalibration = (ISpeakerCalibrationData)RightCalibration?.Clone()
        };
    }

    /// <summary>
    /// The calibration of one speaker side: equalizer points, the response measured with them and
    /// the input gain.
    /// </summary>
    public class SpeakerCalibrationData : PropertyChangeHelper, ISpeakerCalibrationData
    {
        private EqPoint[] m_calibrationPoints;
        private GainPoint[] m_resultPoints;
        private double m_inputGain;

        public EqPoint[] CalibrationPoints { get => m_calibrationPoints; set => SetProperty(value, ref m_calibrationPoints); }
        public GainPoint[] ResultPoints { get => m_resultPoints; set => SetProperty(value, ref m_resultPoints); }
        public double InputGain { get => m_inputGain; set => SetProperty(value, ref m_inputGain); }

        /// <summary>
        /// Each calibration point is rebuilt from its Frequency and Gain only. ResultPoints gets a
        /// new array holding the same elements, and a null array stays null.
        /// </summary>
        public object Clone() => new SpeakerCalibrationData
        {
            CalibrationPoints = CalibrationPoints?.Select(p => new EqPoint { Frequency = p.Frequency, Gain = p.Gain }).ToArray(),
            ResultPoints = (GainPoint[])ResultPoints?.Clone(),
            InputGain = InputGain
        };
    }
}
