/*
 * Computes the word recognition score of a curve and publishes the chosen point's score, level,
 * masking level and status as bindable properties. Setting Curve subscribes to the curve's
 * collection changes and, through an element observer, to property changes of its points. Each of
 * those changes, and each change of the method, reruns Calculate. Calculate picks the point and
 * raises change notifications for all four derived properties.
 */
namespace Common.Data.Helpers.Calc
{
    using System.Collections.Specialized;
    using System.ComponentModel;
    using System.Linq;

    using global::Common.Config.TestSettings.Aud.Speech;
    using global::Common.Data.Aud.Speech;
    using global::Common.Data.Aud.WordRecognition;
    using global::Common.Interfaces.Enums;
    using Seldavex.MvvmTools.Collections;
    using Seldavex.MvvmTools.Helpers.Implementations;

    /// <summary>
    /// The word recognition score of a WR curve: the point taken by the calculation method (the last
    /// scored word list, or the best scored one: BestWord the first presented of equal scores,
    /// BestDiff the one at the lowest level), with its level, masking level and status.
    /// </summary>
    public class WrCalculator : PropertyChangeHelper
    {
        private WordRecognitionCurveData m_curve;
        private WrCalcualtionMethod m_wrCalcualtionMethod;
        private SpeechDataPoint m_point;
        /// <summary>
        /// Reports property changes of any point on the current curve; it is disposed and rebuilt
        /// each time the curve is replaced.
        /// </summary>
        private CollectionElementPropertyObserver<SpeechDataPoint> m_pointObserver;

        public WrCalculator(WrCalcualtionMethod method, WordRecognitionCurveData curve)
        {
            m_wrCalcualtionMethod = method;
            // The method field is set before Curve because the Curve setter already runs the first
            // calculation.
            Curve = curve;
        }

        public WrCalcualtionMethod WrCalcualtionMethod
        {
            get => m_wrCalcualtionMethod;
            set
            {
                if (SetProperty(value, ref m_wrCalcualtionMethod))
                    Calculate();
            }
        }

        public WordRecognitionCurveData Curve
        {
            get => m_curve;
            set
            {
                // Assigning the same curve again returns early, so handlers are not subscribed
                // twice and nothing is recalculated.
                if (ReferenceEquals(value, m_curve))
                    return;
                // Detach from the old curve before switching, otherwise its changes would keep
                // triggering Calculate.
                m_pointObserver?.Dispose();
                m_pointObserver = null;
                if (m_curve != null)
                    m_curve.CollectionChanged -= OnCurveCollectionChanged;
                m_curve = value;
                if (m_curve != null)
                {
                    m_curve.CollectionChanged += OnCurveCollectionChanged;
                    m_pointObserver = new CollectionElementPropertyObserver<SpeechDataPoint>(m_curve, OnPointPropertyChanged);
                }
                Calculate();
                OnPropertyChanged();
            }
        }

        public double? Score => m_point?.Score;

        public double? Level => m_point?.Level;

        public double? MaskingLevel => m_point?.MaskingLevel;

        public AudStatus Status => m_point?.Status ?? AudStatus.Undefined;

        private void Calculate()
        {
            var scored = m_curve?.Where(p => p.HasScore()).ToList();
            // LastWord takes the curve's own LastScoredDataPoint rather than using the scored
            // list. Any other method except BestWord falls into the final branch. The sorts are
            // stable, so with scores 80, 92, 92, BestWord picks the first 92 in curve order. The
            // last branch breaks ties by lower level, so 92 at 50 dB wins over 92 at 60 dB.
            if (scored == null || scored.Count == 0)
                m_point = null;
            else if (m_wrCalcualtionMethod == WrCalcualtionMethod.LastWord)
                m_point = m_curve.LastScoredDataPoint;
            else if (m_wrCalcualtionMethod == WrCalcualtionMethod.BestWord)
                m_point = scored.OrderByDescending(p => p.Score).First();
            else
                m_point = scored.OrderByDescending(p => p.Score).ThenBy(p => p.Level).First();
            // These notifications are raised on every run, even when the chosen point stays the
            // same.
            OnPropertyChanged(nameof(Score));
            OnPropertyChanged(nameof(Level));
            OnPropertyChanged(nameof(MaskingLevel));
            OnPropertyChanged(nameof(Status));
        }

        private void OnCurveCollectionChanged(object sender, NotifyCollectionChangedEventArgs e) => Calculate();

        private void OnPointPropertyChanged(object sender, PropertyChangedEventArgs e) => Calculate();
    }
}
