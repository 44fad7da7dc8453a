/*
 * Holds the analyzer and measurement-timing values, each kept in a protected field with its
 * starting value and exposed through a property whose setter notifies through SetProperty. The
 * attributes attach a group, offered values or a slider range, a display format, a label and an
 * access level for a settings editor. The setters store any value they are given and do not check
 * it against those ranges.
 */
using Common.Config.Attributes;

namespace Common.Config.TestSettings.Common
{
    using Interfaces.Enums;

    public class MeasurementSettings : Settings
    {
        /// <summary>
        /// Fields are protected so derived settings can change the defaults; writing a field
        /// directly skips SetProperty and raises no notification.
        /// </summary>
        protected int m_octaveBands = 3;
        [Group("Analyzer_Group")]
        [AvailableValues(3, 6, 12, 24, 48)]
        [View(ViewType.ListRadioButton)]
        [Label("OctaveBands_Desc")]
        [AccessLevel(AccessLevel.Supervisor, false)]
        public int OctaveBands
        {
            get { return m_octaveBands; }
            set { SetProperty(value, ref m_octaveBands); }
        }

        /// <summary>
        /// Starts at 8000, one of the two offered values.
        /// </summary>
        protected int m_maxFrequency = 8000;

        [Group("Analyzer_Group")]
        [AvailableValues(8000, 12500)]
        [View(ViewType.ListRadioButton)]
        [Label("FrequencyRange_Desc")]
        [AccessLevel(AccessLevel.Supervisor, false)]
        public int MaxFrequency
        {
            get { return m_maxFrequency; }
            set { SetProperty(value, ref m_maxFrequency); }
        }

        /// <summary>
        /// The default 0.25 lies inside the 0.0 to 1.0 slider range and shows as "0.25" through the
        /// F2 format.
        /// </summary>
        protected double m_rmsAveragingPeriod = 0.25;

        [Group("Measurement_Group")]
        [View(ViewType.Slider, 0.0, 1.0, 0.01, false)]
        [Format(@"{0:F2}")]
        [Label("RMS Averaging Period (s)")]
        [AccessLevel(AccessLevel.Developer, false)]
        public double RmsAveragingPeriod
        {
            get { return m_rmsAveragingPeriod; }
            set { SetProperty(value, ref m_rmsAveragingPeriod); }
        }

        protected double m_immediateAveragingPeriod = 1.0;
        [Group("Measurement_Group")]
        [View(ViewType.Slider, 0, 3.0, .1, false)]
        [Format(@"{0:F2}")]
        [Label("Immediate Averaging Period (s)")]
        [AccessLevel(AccessLevel.Developer, false)]
        public double ImmediateAveragingPeriod
        {
            get { return m_immediateAveragingPeriod; }
            set { SetProperty(value, ref m_immediateAveragingPeriod); }
        }

        /// <summary>
        /// F1 shows one decimal place, so the default 1.0 appears as "1.0" on a slider running from
        /// 0 to 15 in steps of 0.5.
        /// </summary>
        protected double m_noiseSettlingPeriod = 1.0;
        [Group("Measurement_Group")]
        [View(ViewType.Slider, 0.0, 15.0, 0.5)]
        [Format("{0:F1}")]
        [Label("NoiseSettlingPeriod_Desc")]
        [AccessLevel(AccessLevel.Developer, false)]
        public double NoiseSettlingPeriod
        {
            get { return m_noiseSettlingPeriod; }
            set { SetProperty(value, ref m_noiseSettlingPeriod); }
        }

        protected double m_speechSettlingPeriod = 1.0;

        [Group("Measurement_Group")]
        [View(ViewType.Slider, 0.0, 15.0, 0.5)]
        [Format(@"{0:F1}")]
        [Label("SpeechSettlingPeriod_Desc")]
        [AccessLevel(AccessLevel.Developer, false)]
        public double SpeechSettlingPeriod
        {
            get { return m_speechSettlingPeriod; }
            set { SetProperty(value, ref m_speechSettlingPeriod); }
        }

        protected double m_noiseMeasuringPeriod = 3.0;
        [Group("Measurement_Group")]
        [View(ViewType.Slider, 0.0, 30.0, 0.5)]
        [Format("{0:F1}")]
        [Label("NoiseMeasuringPeriod_Desc")]
        [AccessLevel(AccessLevel.Supervisor, false)]
        public double NoiseMeasuringPeriod
        {
            get { return m_noiseMeasuringPeriod; }
            set { SetProperty(value, ref m_noiseMeasuringPeriod); }
        }

        /// <summary>
        /// F0 shows whole numbers, so the default 15.0 appears as "15"; the slider spans 3 to 60.
        /// </summary>
        protected double m_speechMeasuringPeriod = 15.0;

        [Group("Measurement_Group")]
        [View(ViewType.Slider, 3.0, 60.0)]
        [Format(@"{0:F0}")]
        [Label("SpeechMeasuringPeriod_Desc")]
        [AccessLevel(AccessLevel.Supervisor, false)]
        public double SpeechMeasuringPeriod
        {
            get { return m_speechMeasuringPeriod; }
            set { SetProperty(value, ref m_speechMeasuringPeriod); }
        }


        /// <summary>
        /// The default 30.0 sits inside the 3 to 120 slider range and shows as "30".
        /// </summary>
        protected double m_ltasWindow = 30.0;

        [Group("Measurement_Group")]
        [View(ViewType.Slider, 3.0, 120.0)]
        [Format(@"{0:F0}")]
        [Label("LtasWindow_Desc")]
        [AccessLevel(AccessLevel.Supervisor, false)]
        public double LtasWindow
        {
            get { return m_ltasWindow; }
            set { SetProperty(value, ref m_ltasWindow); }
        }
    }
}
