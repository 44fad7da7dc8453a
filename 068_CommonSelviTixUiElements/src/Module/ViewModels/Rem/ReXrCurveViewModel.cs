/*
 * Turns the probe points of one real-ear curve into the points that are drawn. CurveType picks
 * each point's input, gain or output. A gain curve with an unaided curve given is drawn relative
 * to it: at each frequency the unaided gain, read with ValueAt, is subtracted, and frequencies
 * where no unaided value is found are left out. Setting CurveType rebuilds the drawn points
 * through UpdatePoints. The TestId constructor names the curve after its test.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Common.Data.Rem.Common;
using Common.Interfaces.Enums;

namespace Common.SelviTixUiElements.Module.ViewModels.Rem
{
    /// <summary>
    /// A real-ear curve (REUR/REUG, REAR/REAG, REIG, REOR/REOG, MPO, speaker response) drawn as
    /// output, input or gain. With an unaided curve (REUR) given, a gain curve is drawn as
    /// insertion gain: its gain less the unaided gain at each frequency.
    /// </summary>
    public class ReXrCurveViewModel : BaseRemCurveViewModel
    {
        private RemCurveType m_curveType;
        private TestId m_testId;

        public ReXrCurveViewModel(RemCurveData curveData, RemCurveType curveType, Earside earside, string name,
                                  InterpolationMethod interpolation = InterpolationMethod.Linear, int smoothIndex = Interfaces.Enums.SmoothIndex.None,
                                  RemCurveData reur = null)
            : base(curveData, earside, interpolation, smoothIndex)
        {
            m_curveType = curveType;
            Reur = reur;
            Name = name;
        }

        /// <summary>
        /// Chains to the named constructor with testId.ToString() as the name, then stores the id,
        /// which the other constructor leaves at its default.
        /// </summary>
        public ReXrCurveViewModel(RemCurveData curveData, RemCurveType curveType, Earside earside, TestId testId,
                                  InterpolationMethod interpolation = InterpolationMethod.Linear, int smoothIndex = Interfaces.Enums.SmoothIndex.None,
                                  RemCurveData reur = null)
            : this(curveData, curveType, earside, testId.ToString(), interpolation, smoothIndex, reur)
        {
            m_testId = testId;
        }

        public RemCurveData RemCurveData => (RemCurveData)BaseRemCurveData;

        public override Interfaces.Core.Common.ProbePoint[] DataPoints => RemCurveData?.Points;

        /// <summary>The input (reference) curve is drawn dashed.</summary>
        public override bool IsDashed => CurveType == RemCurveType.Input;

        /// <summary>The unaided curve the gain is taken relative to; null for none.</summary>
        public RemCurveData Reur { get; }

        public TestId TestId
        {
            get => m_testId;
            set => SetProperty(value, ref m_testId);
        }

        public RemCurveType CurveType
        {
            get => m_curveType;
            set
            {
                // The points are rebuilt only when SetProperty reports a changed value, so
                // switching between output, input and gain redraws the curve at once.
                if (SetProperty(value, ref m_curveType)) UpdatePoints();
            }
        }

        protected override IList<Point> MakePoints()
        {
            var points = RemCurveData?.Points;
            if (points == null) return null;
            switch (CurveType)
            {
                case RemCurveType.Input:
                    return points.Select(p => new Point(p.Frequency, p.Input)).ToList();
                case RemCurveType.Gain:
                case RemCurveType.GainDiff:
                    var reur = Reur?.Points?.Select(p => new Point(p.Frequency, p.Gain)).ToList();
                    // If the curve is its own unaided curve, subtracting would give zero at every
                    // frequency, so the plain gain is drawn, as it is when no unaided points
                    // exist.
                    if (reur == null || ReferenceEquals(Reur, RemCurveData))
                        return points.Select(p => new Point(p.Frequency, p.Gain)).ToList();
                    // Insertion gain, e.g. a gain of 25 dB at 2000 Hz less an unaided gain of 15
                    // dB there gives 10 dB; points where ValueAt returns null are dropped rather
                    // than drawn as zero.
                    return points.Select(p => (p, r: ValueAt(reur, p.Frequency)))
                                 .Where(x => x.r != null)
                                 .Select(x => new Point(x.p.Frequency, x.p.Gain - x.r.Value)).ToList();
                // Output and every other curve type not matched above draw the measured output
                // level.
                default:
                    return points.Select(p => new Point(p.Frequency, p.Output)).ToList();
            }
        }
    }
}
