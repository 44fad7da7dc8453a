/*
 * Holds general Hit test settings: the audiometric standard, analyzer start frequencies and RMS
 * weighting, curve display options, and calibration values marked DoNotShow. Every property setter
 * goes through SetProperty from the Settings base. The attributes on each property supply its
 * group, label, offered values, view type and access level to whatever shows the settings. The
 * constructor takes Standard from the current culture, and the other fields start from their
 * initializers.
 */
using Common.Config.Attributes;
using Common.Interfaces.Enums;
using Common.SuiteTools;

namespace Common.Config.TestSettings.Hit.Common
{
    public class GeneralHitSettings : Settings
    {
        #region --- Variables ---

        private AudStandard m_standard;

        private bool m_showReferenceCurve;

        private bool m_showFullToneCurve;

        /// <summary>
        /// Protected, so derived classes can assign it directly; such writes skip SetProperty and
        /// send no change notification. With no initializer it starts at the enum's default value.
        /// </summary>
        protected WeightingType m_rmsWeighting;

        #region Advanced Settings

        /// <summary>
        /// The default of 250 is one of the values ToneSweepStartFrequency offers (125, 200, 250,
        /// 300, 500).
        /// </summary>
        private int m_toneSweepStartFrequency = 250;
        /// <summary>
        /// The default of 200 is one of RmsStartFrequency's offered values (125, 160, 200, 250,
        /// 300).
        /// </summary>
        private int m_rmsStartFrequency = 200;
        private InterpolationMethod m_interpolate = InterpolationMethod.Linear;
        /// <summary>
        /// The default of 5 is among SmoothIndex's offered values (0, 3, 5, 7, 9, 11) and inside
        /// its 0–11 slider range.
        /// </summary>
        private int m_smoothIndex = 5;
        private double m_calibrationSignalLevel = 94.0;
        private bool m_useInlineSpeakerCalibration;
        /// <summary>
        /// The default of 70 is read against the 0–100 % range described on CalibrationToneLevel.
        /// </summary>
        private double m_calibrationToneLevel = 70.0;
        private int m_maxCalibrationFrequency = 12500;

        #endregion //Advanced Settings

        #endregion //Variables

        #region --- Constructor ---

        public GeneralHitSettings()
        {
            // Because the standard is read from CultureProps when the object is constructed, the
            // default follows the culture settings at that moment. The direct field write sends no
            // change notification.
            m_standard = CultureProps.AudStandard;
        }

        #endregion //Constructor

        #region --- Properties ---

        #region View Settings

        /// <summary>
        /// ExcludedValues only keeps Undefined out of the offered choices; the setter itself still
        /// accepts it.
        /// </summary>
        [Group("Advanced_Group")]
        [Label("Standard_Group")]
        [AccessLevel(AccessLevel.Technician, false)]
        [ExcludedValues(AudStandard.Undefined)]
        public AudStandard Standard
        {
            get { return m_standard; }
            set { SetProperty(value, ref m_standard); }
        }

        #endregion //View Settings

        #region Analyzer Settings

        [Group("Analyzer_Group")]
        [Label("ToneSweepStartFrequency_Desc")]
        [AvailableValues(125, 200, 250, 300, 500)]
        [View(ViewType.ListRadioButton)]
        [AccessLevel(AccessLevel.Technician, false)]
        public int ToneSweepStartFrequency
        {
            get { return m_toneSweepStartFrequency; }
            set { SetProperty(value, ref m_toneSweepStartFrequency); }
        }

        /// <summary>
        /// Developer access, unlike ToneSweepStartFrequency, which is at Technician level.
        /// </summary>
        [Group("Analyzer_Group")]
        [Label("Start RMS Calculation from Frequency")]
        [AvailableValues(125, 160, 200, 250, 300)]
        [View(ViewType.ListRadioButton)]
        [AccessLevel(AccessLevel.Developer, false)]
        public int RmsStartFrequency
        {
            get { return m_rmsStartFrequency; }
            set { SetProperty(value, ref m_rmsStartFrequency); }
        }

        /// <summary>
        /// A weighting is left out of the offered choices, but the setter does not reject it.
        /// </summary>
        [Group("Analyzer_Group")]
        [Label("RMS Weighting")]
        [AccessLevel(AccessLevel.Developer, false)]
        [ExcludedValues(WeightingType.A)]
        public WeightingType RmsWeighting
        {
            get { return m_rmsWeighting; }
            set { SetProperty(value, ref m_rmsWeighting); }
        }

        #endregion //Analyzer Settings

        #region View Settings

        [Group("View_Group")]
        [Label("InterpolateCurves_Desc")]
        [ExcludedValues(InterpolationMethod.Undefined)]
        [AccessLevel(AccessLevel.Supervisor, false)]
        public InterpolationMethod Interpolate
        {
            get { return m_interpolate; }
            set { SetProperty(value, ref m_interpolate); }
        }

        /// <summary>
        /// The slider spans 0 to 11, while AvailableValues narrows the choices to 0 and the odd
        /// steps from 3 to 11.
        /// </summary>
        [Group("View_Group")]
        [Label("SmoothIndex_Desc")]
        [View(ViewType.Slider, 0, 11)]
        [AvailableValues(0, 3, 5, 7, 9, 11)]
        public int SmoothIndex
        {
            get { return m_smoothIndex; }
            set { SetProperty(value, ref m_smoothIndex); }
        }

        [Group("View_Group")]
        [Label("ShowReferenceCurve_Desc")]
        public bool ShowReferenceCurve
        {
            get { return m_showReferenceCurve; }
            set { SetProperty(value, ref m_showReferenceCurve); }
        }

        [Group("View_Group")]
        [Label("Show Full Tone Curve")]
        [AccessLevel(AccessLevel.Developer, false)]
        public bool ShowFullToneCurve
        {
            get { return m_showFullToneCurve; }
            set { SetProperty(value, ref m_showFullToneCurve); }
        }

        #endregion //View Settings

        #region Calibration Settings

        /// <summary>
        /// This and the following calibration values are marked DoNotShow, so they carry no Group
        /// or Label and are set only through code or stored settings.
        /// </summary>
        [DoNotShow]
        public double CalibrationSignalLevel
        {
            get { return m_calibrationSignalLevel; }
            set { SetProperty(value, ref m_calibrationSignalLevel); }
        }

        /// <summary>Tone level (0-100 % of the output's range) of the microphone calibration.</summary>
        [DoNotShow]
        public double CalibrationToneLevel
        {
            get { return m_calibrationToneLevel; }
            set { SetProperty(value, ref m_calibrationToneLevel); }
        }

        /// <summary>Highest frequency [Hz] of the speaker, coupler and tone-sweep calibrations.</summary>
        [DoNotShow]
        public int MaxCalibrationFrequency
        {
            get { return m_maxCalibrationFrequency; }
            set { SetProperty(value, ref m_maxCalibrationFrequency); }
        }

        [DoNotShow]
        public bool UseInlineSpeakerCalibration
        {
            get { return m_useInlineSpeakerCalibration; }
            set { SetProperty(value, ref m_useInlineSpeakerCalibration); }
        }

        #endregion //Calibration Settings

        #endregion //Properties
    }
}
