/*
 * Holds the general REM settings: graph display options, analyzer weighting, stored window
 * positions, the calibration signal level and measurement linking. Each field starts with a
 * default, and each setter goes through SetProperty for change notification. The attributes on
 * each property give its group, label, editor, allowed values and access level. The nested
 * free-field speaker and speech material settings are created on first read, so they are never
 * null, including after loading JSON that lacks them.
 */
using System.Windows;
using Common.Config.Attributes;
using Common.Config.TestSettings.Common;
using Common.Interfaces.Enums;
using Newtonsoft.Json;

namespace Common.Config.TestSettings.Rem.Common
{
    public class GeneralRemSettings : Settings
    {
        #region UseDualPlot
        [Group("View_Group")]
        [Label("UseDualPlot_Desc")]
        public bool UseDualPlot
        {
            get { return m_useDualPlot; }
            set { SetProperty(value, ref m_useDualPlot, nameof(UseDualPlot)); }
        }
        #endregion

        #region Show5dBLines
        [Group("View_Group")]
        [Label("Show5dBLevels_Desc")]
        public bool Show5dBLines
        {
            get { return m_show5dBLines; }
            set { SetProperty(value, ref m_show5dBLines, nameof(Show5dBLines)); }
        }
        #endregion

        #region InterpolateCurves
        [Group("View_Group")]
        [Label("InterpolateCurves_Desc")]
        [AccessLevel(AccessLevel.User)]
        public bool InterpolateCurves
        {
            get { return m_interpolateCurves; }
            set { SetProperty(value, ref m_interpolateCurves, nameof(InterpolateCurves)); }
        }
        #endregion

        #region InterpolationMethod
        /// <summary>
        /// Only linear and Catmull-Rom are offered as choices, and the default is linear.
        /// </summary>
        [Group("View_Group")]
        [Label("Interpolation Methood")]
        [AccessLevel(AccessLevel.Supervisor, true)]
        [AvailableValues(InterpolationMethod.Linear, InterpolationMethod.CatmullRom)]
        public InterpolationMethod InterpolationMethod
        {
            get { return m_interpolationMethod; }
            set { SetProperty(value, ref m_interpolationMethod, nameof(InterpolationMethod)); }
        }
        #endregion

        #region SmoothIndex
        /// <summary>
        /// The editor is a slider from 0 to 10 with a default of 5. The setter itself does not
        /// clamp, so values set in code or loaded from JSON can fall outside that range.
        /// </summary>
        [Group("View_Group")]
        [Label("SmoothIndex_Desc")]
        [View(ViewType.Slider, 0, 10)]
        [AccessLevel(AccessLevel.User)]
        public int SmoothIndex
        {
            get { return m_smoothIndex; }
            set { SetProperty(value, ref m_smoothIndex, nameof(SmoothIndex)); }
        }
        #endregion

        #region UseTargetColors
        /// <summary>
        /// Carries no group, label or access attributes, unlike its neighbours.
        /// </summary>
        private bool m_useTargetColors;
        /// <summary>Live curves are drawn in the colour of the target of their input level.</summary>
        public bool UseTargetColors
        {
            get { return m_useTargetColors; }
            set { SetProperty(value, ref m_useTargetColors, nameof(UseTargetColors)); }
        }
        #endregion

        #region ShowReferenceCurve
        [Group("View_Group")]
        [Label("ShowReferenceCurve_Desc")]
        public bool ShowReferenceCurve
        {
            get { return m_showReferenceCurve; }
            set { SetProperty(value, ref m_showReferenceCurve, nameof(ShowReferenceCurve)); }
        }
        #endregion

        #region GraphRatio
        [Group("View_Group")]
        [Label("GraphRatio_Desc")]
        [AvailableValues(GraphRatio.Ansi, GraphRatio.Verifit)]
        [AccessLevel(AccessLevel.Supervisor)]
        public GraphRatio GraphRatio
        {
            get { return m_graphRatio; }
            set { SetProperty(value, ref m_graphRatio, nameof(GraphRatio)); }
        }
        #endregion

        #region CompactWindowPosition
        /// <summary>
        /// Stored but not shown. The default is a WPF Rect built from two corners, (0,0) and
        /// (639,479), which gives a width of 639 and a height of 479.
        /// </summary>
        [DoNotShow]
        public Rect CompactWindowPosition
        {
            get { return m_compactWindowPosition; }
            set { SetProperty(value, ref m_compactWindowPosition, nameof(CompactWindowPosition)); }
        }
        #endregion
        #region TubeCalibrationWindowPosition
        /// <summary>
        /// The default is built from corners (30,30) and (850,450), which gives a rectangle at
        /// 30,30 with a width of 820 and a height of 420.
        /// </summary>
        [DoNotShow]
        public Rect TubeCalibrationWindowPosition
        {
            get { return m_tubeCalibrationWindowPosition; }
            set { SetProperty(value, ref m_tubeCalibrationWindowPosition, nameof(TubeCalibrationWindowPosition)); }
        }
        #endregion
        #region CalibrationSignalLevel
        /// <summary>
        /// Stored but not shown, with a default of 94.
        /// </summary>
        [DoNotShow]
        public double CalibrationSignalLevel
        {
            get { return m_calibrationSignalLevel; }
            set { SetProperty(value, ref m_calibrationSignalLevel, nameof(CalibrationSignalLevel)); }
        }
        #endregion

        #region LinkMeasurements
        /// <summary>
        /// Enable/Disable measurements linking.
        /// </summary>
        [Group("Advanced_Group")]
        [Label("LinkMeasurements_Desc")]
        [AccessLevel(AccessLevel.User)]
        public bool LinkMeasurements
        {
            get { return m_linkMeasurements; }
            set { SetProperty(value, ref m_linkMeasurements, nameof(LinkMeasurements)); }
        }
        #endregion

        #region RmsWeighting
        /// <summary>
        /// Every weighting type except CeilB can be chosen, and the default is equal energy.
        /// </summary>
        [Group("Analyzer_Group")]
        [Label("RMS Weighting")]
        [AccessLevel(AccessLevel.Supervisor)]
        [ExcludedValues(WeightingType.CeilB)]
        public WeightingType RmsWeighting
        {
            get { return m_rmsWeighting; }
            set { SetProperty(value, ref m_rmsWeighting, nameof(RmsWeighting)); }
        }
        #endregion

        #region FFSpeakerSettings
        /// <summary>
        /// JsonProperty lets Newtonsoft.Json assign this property through its private setter when
        /// loading. The getter creates default settings on first read if nothing was loaded, so
        /// callers never see null.
        /// </summary>
        [DoNotShow]
        [JsonProperty]
        public FFSpeakerSettings FFSpeakerSettings
        {
            get { return m_ffSpeakerSettings ?? (m_ffSpeakerSettings = new FFSpeakerSettings()); }
            private set { m_ffSpeakerSettings = value; }
        }
        #endregion

        #region SpeechMaterialSettings
        /// <summary>
        /// Uses the same lazy-create and private-setter pattern as FFSpeakerSettings above.
        /// </summary>
        [DoNotShow]
        [JsonProperty]
        public SpeechMaterialSettings SpeechMaterialSettings
        {
            get { return m_speechMaterialSettings ?? (m_speechMaterialSettings = new SpeechMaterialSettings()); }
            private set { m_speechMaterialSettings = value; }
        } 
        #endregion

        #region Fields
        private bool m_useDualPlot = true;
        private bool m_show5dBLines = true;
        private InterpolationMethod m_interpolationMethod = InterpolationMethod.Linear;
        private bool m_interpolateCurves = true;
        private int m_smoothIndex = 5;
        private bool m_showReferenceCurve;
        private GraphRatio m_graphRatio = GraphRatio.Ansi;
        private Rect m_compactWindowPosition = new Rect(new Point(0, 0), new Point(639, 479));
        private Rect m_tubeCalibrationWindowPosition = new Rect(new Point(30, 30), new Point(850, 450));
        private double m_calibrationSignalLevel = 94;
        private bool m_linkMeasurements = true;
        private WeightingType m_rmsWeighting = WeightingType.EqualEnergy;
        private FFSpeakerSettings m_ffSpeakerSettings ;
        private SpeechMaterialSettings m_speechMaterialSettings;

        #endregion
    }
}
