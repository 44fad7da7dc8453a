using System.Linq;
using Common.Config.TestSettings.Common;
using Common.Data.Hit.Common;
using Common.Interfaces.Enums;

namespace Common.SelviTixUiElements.Module.ViewModels.Hit
{
    /// <summary>
    /// A HIT curve over frequency: the probe points of the curve data drawn as output, input or
    /// gain (X frequencies [Hz], Y levels [dB]), made again when the data changes.
    /// </summary>
    public class FrequencyCurveViewModel : BaseHitCurveViewModel
    {
        private HitCurveType m_curveType;

        public FrequencyCurveViewModel(HitProbeCurveData curveData, TestId testId, HitCurveType curveType, Earside earside,
                                       InterpolationMethod interpolation = InterpolationMethod.Linear, int smoothIndex = 0)
            : base(curveData, earside, interpolation, smoothIndex)
        {
            HitCurveData = curveData;
            TestId = testId;
            m_curveType = curveType;
        }

        public HitProbeCurveData HitCurveData { get; }

        public TestId TestId { get; }

        /// <summary>The hearing aid the curve was measured on.</summary>
        public HearingAidSettings HearingAidSettings { get; set; }

        public HitCurveType CurveType
        {
            get => m_curveType;
            set
            {
                if (SetProperty(value, ref m_curveType)) OnPointsChanged();
            }
        }

        /// <summary>Frequencies [Hz] of the probe points.</summary>
        public override double[] X => HitCurveData?.Points?.Select(p => (double)p.Frequency).ToArray();

        /// <summary>Levels [dB] of the probe points in the curve type's kind (output, input, gain).</summary>
        public override double[] Y => HitCurveData?.Points?.Select(p => p.GetValue(m_curveType.ProbePointType())).ToArray();
    }
}
