/*
 * Holds the NAL prescription options for a fitting: limiting, reference position and orientation,
 * wideband compression threshold and coupler target type. Each is a SetProperty-backed value with
 * a default taken from the fields at the end.
 */
using Common.Config.Attributes;
using Common.Interfaces.Targets;

namespace Common.Config.TestSettings.Rem.Fitting
{
    public class FittingNalSettings : Settings
    {
        #region Members

        #region Limiting
        /// <summary>
        /// Undefined is kept out of the offered values; the default is wide-band limiting.
        /// </summary>
        [ExcludedValues(NalLimiting.Undefined)]
        [Group("Advanced_Group")]
        [Label("Limiting_Desc")]
        public NalLimiting Limiting
        {
            get { return m_limiting; }
            set { SetProperty(value, ref m_limiting, nameof(Limiting)); }
        }
        #endregion
        #region ReferencePosition
        [ExcludedValues(NalReferencePosition.Undefined)]
        [Group("Advanced_Group")]
        [Label("ReferencePosition_Desc")]
        public NalReferencePosition ReferencePosition
        {
            get { return m_referencePosition; }
            set { SetProperty(value, ref m_referencePosition, nameof(ReferencePosition)); }
        }
        #endregion
        #region ReferenceOrientation
        /// <summary>
        /// Unlike the other NAL enums, no value is excluded here, and the default is 0 degrees.
        /// </summary>
        [Group("Advanced_Group")]
        [Label("ReferenceOrientation_Desc")]
        public NalReferenceOrientation ReferenceOrientation
        {
            get { return m_referenceOrientation; }
            set { SetProperty(value, ref m_referenceOrientation, nameof(ReferenceOrientation)); }
        }
        #endregion
        #region WidebandSignalCompressionThreshold
        /// <summary>
        /// The editor is a slider from 0 to 100 in steps of 1, with a default of 52. The setter
        /// does not clamp values set in code or loaded from JSON.
        /// </summary>
        [View(ViewType.Slider, 0, 100, 1)]
        [Group("Advanced_Group")]
        [Label("WidebandSignalCompressionThreshold_Desc")]
        public int WidebandSignalCompressionThreshold
        {
            get { return m_widebandSignalCompressionThreshold; }
            set { SetProperty(value, ref m_widebandSignalCompressionThreshold, nameof(WidebandSignalCompressionThreshold)); }
        }
        #endregion
        #region CouplerTargetType
        /// <summary>
        /// Undefined is excluded here too; the default is REIR.
        /// </summary>
        [ExcludedValues(NalCouplerTargetType.Undefined)]
        [Group("Advanced_Group")]
        [Label("CouplerTargetType_Desc")]
        public NalCouplerTargetType CouplerTargetType
        {
            get { return m_couplerTargetType; }
            set { SetProperty(value, ref m_couplerTargetType, nameof(CouplerTargetType)); }
        }
        #endregion

        NalLimiting m_limiting = NalLimiting.WideBand;
        NalReferencePosition m_referencePosition = NalReferencePosition.UnditurbedField;
        NalReferenceOrientation m_referenceOrientation = NalReferenceOrientation.Degree0;
        int m_widebandSignalCompressionThreshold = 52;
        NalCouplerTargetType m_couplerTargetType = NalCouplerTargetType.REIR;
        #endregion
    }
}
