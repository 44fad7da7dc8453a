/*
 * Builds the drawn points of one RECD test curve from a single RecdCurveData, choosing coupler
 * output, earpiece output, earpiece gain or the computed RECD by the fixed RecdCurveType.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Common.Data.Rem.Recd;
using Common.Interfaces.Enums;

namespace Common.SelviTixUiElements.Module.ViewModels.Rem
{
    /// <summary>
    /// A curve of the RECD test: the RECD (stored or being measured), the coupler or earpiece
    /// response, or the TECD (the earpiece response as gain over its input).
    /// </summary>
    public class RecdCurveViewModel : BaseRemCurveViewModel
    {
        public RecdCurveViewModel(RecdCurveData curveData, RecdCurveType curveType, Earside earside,
                                  InterpolationMethod interpolation = InterpolationMethod.Linear, int smoothIndex = Interfaces.Enums.SmoothIndex.None)
            : base(curveData, earside, interpolation, smoothIndex)
        {
            RecdCurveType = curveType;
            // The stored curve takes the name of the RECD, so a saved RECD and one being measured
            // share a legend name.
            Name = curveType == RecdCurveType.Saved ? RecdCurveType.Recd.ToString() : curveType.ToString();
        }

        public RecdCurveData RecdCurveData => (RecdCurveData)BaseRemCurveData;

        public RecdCurveType RecdCurveType { get; }

        protected override IList<Point> MakePoints()
        {
            var data = RecdCurveData;
            // Without data, no points are made; each case below also yields null when its point
            // list is null.
            if (data == null) return null;
            switch (RecdCurveType)
            {
                case RecdCurveType.Coupler:
                    return data.CouplerPoints?.Select(p => new Point(p.Frequency, p.Output)).ToList();
                case RecdCurveType.Earpiece:
                    return data.EarPoints?.Select(p => new Point(p.Frequency, p.Output)).ToList();
                case RecdCurveType.Tecd:
                    return data.EarPoints?.Select(p => new Point(p.Frequency, p.Gain)).ToList();
                // Covers Saved and Recd: the RECD is calculated only once the data reports having
                // one, otherwise the curve has no points.
                default:
                    return data.HaveRecd ? data.CalcRecd()?.Select(p => new Point(p.Frequency, p.Gain)).ToList() : null;
            }
        }
    }
}
