using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Common.Data.Rem.Lsm;
using Common.Interfaces.Core.Common;
using Common.Interfaces.Enums;

namespace Common.SelviTixUiElements.Module.ViewModels.Rem
{
    /// <summary>
    /// A live speech map curve: the long-term average (LTAS) or the peaks of the speech in the
    /// ear [dB SPL]. With a REDD given (HL mode) the values are taken less the REDD, i.e. in dB HL.
    /// </summary>
    public class LsmCurveViewModel : BaseRemCurveViewModel, ILsmCurveViewModel
    {
        private IList<GainPoint> m_redd;
        private bool m_isRangeShown;
        private LsmCurveType m_lsmCurveType;

        public LsmCurveViewModel(LsmCurveData curveData, LsmCurveType curveType, Earside earside,
                                 InterpolationMethod interpolation = InterpolationMethod.Linear, int smoothIndex = Interfaces.Enums.SmoothIndex.None)
            : base(curveData, earside, interpolation, smoothIndex)
        {
            m_lsmCurveType = curveType;
            Name = curveType.ToString();
        }

        public LsmCurveData LsmCurveData => (LsmCurveData)BaseRemCurveData;

        public LsmCurveType LsmCurveType
        {
            get => m_lsmCurveType;
            set
            {
                if (SetProperty(value, ref m_lsmCurveType)) UpdatePoints();
            }
        }

        /// <summary>The real-ear-to-dial difference the values are lowered by; null in SPL.</summary>
        public IList<GainPoint> Redd
        {
            get => m_redd;
            set
            {
                if (SetProperty(value, ref m_redd)) UpdatePoints();
            }
        }

        /// <summary>Whether the percentile range (peaks to valleys) is drawn around the curve.</summary>
        public bool IsRangeShown
        {
            get => m_isRangeShown;
            set => SetProperty(value, ref m_isRangeShown);
        }

        public override ProbePoint[] DataPoints => LsmCurveType.IsLtas() ? LsmCurveData?.Ltas : LsmCurveData?.Peaks;

        public override RangePoint[] Range => IsRangeShown ? LsmCurveData?.Percentiles : null;

        protected override IList<Point> MakePoints()
        {
            var data = LsmCurveData;
            var points = LsmCurveType == LsmCurveType.Ltas ? data?.Ltas : data?.Peaks;
            if (points == null) return null;
            var redd = m_redd?.Select(p => new Point(p.Frequency, p.Gain)).ToList();
            return points.Select(p => (p, r: redd == null ? 0 : ValueAt(redd, p.Frequency)))
                         .Where(x => x.r != null)
                         .Select(x => new Point(x.p.Frequency, x.p.Output - x.r.Value)).ToList();
        }
    }
}
