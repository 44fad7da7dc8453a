using Common.Config.Attributes;
using Common.Interfaces.Targets;

namespace Common.Config.TestSettings.Rem.Fitting
{
    /// <summary>
    /// Output setup for fittings: transducer, bone measurement and the RECD transform, all with
    /// Undefined hidden from the editor.
    /// </summary>
    public class FittingOutputSettings : Settings
    {
        /// <summary>
        /// TDH is the default transducer; Undefined cannot be chosen in the editor.
        /// </summary>
        private FittingTransducer m_fittingTransducer = FittingTransducer.Tdh;

        private FittingTransducer m_autoFittingTransducer;

        private bool m_useBone = true;

        /// <summary>
        /// HA2 tip is the default RECD type.
        /// </summary>
        private RecdType m_recdType = RecdType.HA2_Tip;

        /// <summary>
        ///     The received type of transducer
        /// </summary>
        [Group("Setup_Group")]
        [ExcludedValues(FittingTransducer.Undefined)]
        [Label("Transducer_Desc")]
        public FittingTransducer FittingTransducer
        {
            get { return m_fittingTransducer; }
            set => SetProperty(value, ref m_fittingTransducer);
        }

        /// <summary>
        ///     Specifies, whether a bone signal should be measured for each fitting output
        /// </summary>
        /// <summary>
        /// The transducer a prescription takes when neither FittingTransducer nor the audiogram names one.
        /// </summary>
        [Group("Setup_Group")]
        [Label("AutoTransducer_Desc")]
        public FittingTransducer AutoFittingTransducer
        {
            get { return m_autoFittingTransducer; }
            set => SetProperty(value, ref m_autoFittingTransducer);
        }

        [Group("Setup_Group")]
        [Label("UseBone_Desc")]
        public bool UseBone
        {
            get { return m_useBone; }
            set => SetProperty(value, ref m_useBone);
        }

        [Group("Setup_Group")]
        [ExcludedValues(RecdType.Undefined)]
        [Label("Recd_Transform_Type")]
        public RecdType RecdType
        {
            get { return m_recdType; }
            set => SetProperty(value, ref m_recdType);
        }
    }
}
