using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Common.Data.Rem.Percentile;
using Common.Interfaces.Enums;
using Common.SelviTixUiElements.Module.ViewModels.Rem;

namespace Common.SelviTixUiElements.Module.ViewModels.Percentile
{
    /// <summary>
    /// A percentile analysis curve: the long-term average of the output [dB SPL] per frequency,
    /// with the output level of each percentile as bands around it.
    /// </summary>
    public class PercentileCurveViewModel : BaseRemCurveViewModel
    {
        private PercentileCurveType m_percentileCurveType;
        private bool m_showLowestPart;
        private bool m_isStabilizing;

        public PercentileCurveViewModel(PercentileCurveData curveData, Earside earside, InterpolationMethod interpolation = InterpolationMethod.Linear,
                                        int smoothIndex = Interfaces.Enums.SmoothIndex.None, PercentileCurveType percentileCurveType = PercentileCurveType.Background)
            : base(curveData, earside, interpolation, smoothIndex)
        {
            m_percentileCurveType = percentileCurveType;
        }

        public PercentileCurveData PercentileCurveData => (PercentileCurveData)BaseRemCurveData;

        public PercentileCurveType PercentileCurveType
        {
            get => m_percentileCurveType;
            set => SetProperty(value, ref m_percentileCurveType);
        }

        /// <summary>Whether the band below the lowest percentile is drawn too.</summary>
        public bool ShowLowestPart
        {
            get => m_showLowestPart;
            set => SetProperty(value, ref m_showLowestPart);
        }

        /// <summary>Drawn as not yet valid while the level regulation stabilizes.</summary>
        public bool IsStabilizing
        {
            get => m_isStabilizing;
            set => SetProperty(value, ref m_isStabilizing);
        }

        /// <summary>The output level [dB] of each percentile per frequency, in order of the percentages.</summary>
        public IList<IList<Point>> PercentilePoints
        {
            get
            {
                var points = PercentileCurveData?.Points;
                var count = points?.FirstOrDefault()?.OutputPercentiles?.Length ?? 0;
                return Enumerable.Range(0, count)
                                 .Select(i => (IList<Point>)points.Where(p => p.OutputPercentiles?.Length > i)
                                                                  .Select(p => new Point(p.Frequency, p.OutputPercentiles[i])).ToList())
                                 .ToList();
            }
        }

        protected override IList<Point> MakePoints() =>
            PercentileCurveData?.Points?.Where(p => p.OutputLtas != null).Select(p => new Point(p.Frequency, p.OutputLtas.Value)).ToList();
    }
}
