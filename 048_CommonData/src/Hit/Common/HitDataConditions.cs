/*
 * Observable conditions under which a hearing-instrument curve was measured. They cover the
 * standard, the signal and output types, an optional level and frequency, whether a real-ear
 * coupler was used, and the hearing aid. Each setter goes through SetProperty so bindings see
 * changes. BaseHitCurveData keeps one of these per curve and clones it along with the curve.
 */
using Common.Data.Helpers;
using Common.Interfaces.Core.Hit;

namespace Common.Data.Hit.Common
{
    public class HitDataConditions : ObservableData
    {
        #region [FIELDS]

        /// <summary>
        /// New conditions start on the IEC standard, while the other enums start at their default
        /// values.
        /// </summary>
        private HitStandardType m_standard = HitStandardType.IEC;
        private HitSignalType m_signalType;
        private HitOutputType m_outputType;
        private double? m_level;
        private int? m_frequency;
        private bool m_realEarCouplerUsed;

        private HearingAidInfo m_hearingAidInfo;

        #endregion

        #region [PROPERTIES]

        public HitStandardType Standard 
        { 
            get { return m_standard; }
            set { SetProperty(value, ref m_standard, nameof(Standard)); }
        }

        public HitSignalType SignalType 
        { 
            get { return m_signalType; }
            set { SetProperty(value, ref m_signalType, nameof(SignalType)); }
        }

        public HitOutputType OutputType
        { 
           get { return m_outputType; }
           set { SetProperty(value, ref m_outputType, nameof(OutputType)); }
        }

        public double? Level 
        {
            get { return m_level; }
            set { SetProperty(value, ref m_level, nameof(Level)); }
        }

        /// <summary>
        /// Null means no frequency is set. InputOutputCurveData reads null as 0 and stores its own
        /// Frequency here.
        /// </summary>
        public int? Frequency
        { 
           get { return m_frequency; }
           set { SetProperty(value, ref m_frequency, nameof(Frequency)); }
        }

        public bool RealEarCouplerUsed
        {
            get { return m_realEarCouplerUsed; }
            set { SetProperty(value, ref m_realEarCouplerUsed, nameof(RealEarCouplerUsed)); }
        }

        /// <summary>
        /// Null until assigned.
        /// </summary>
        public HearingAidInfo HearingAidInfo 
        { 
            get { return m_hearingAidInfo; }
            set { SetProperty(value, ref m_hearingAidInfo, nameof(HearingAidInfo)); }
        }

        #endregion

        /// <summary>
        /// Only forwards to ObservableData.Clone and adds no copying of its own, not even for
        /// HearingAidInfo.
        /// </summary>
        public override object Clone()
        {
            return base.Clone();
        }
    }
}
