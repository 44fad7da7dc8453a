/*
 * Computes a speech reception threshold, the level at which a speech-in-noise curve reaches a
 * score of 50, and keeps it current as the curve changes. Setting CurveData subscribes to the
 * curve's collection changes, to its own property changes and to property changes of each point,
 * and every one of these events calls CalculateSrt. CalculateSrt clears the list of points used,
 * handles curves whose points are all not like-valid, then hands off to one of four calculation
 * methods picked by SrtCalculationMethod. Each path ends by assigning Srt, whose setter
 * range-checks the result, writes it back to the curve and raises change notifications for every
 * derived property. Dispose removes the subscriptions.
 */
namespace Common.Data.Helpers.Calc
{
    using System;
    using System.Collections.Generic;
    using System.Collections.Specialized;
    using System.ComponentModel;
    using System.Linq;
    using System.Windows;
    
    using global::Common.Data.Aud.Speech;
    using global::Common.Data.Aud.Speech.SpeechRecognition;
    using global::Common.Interfaces.Enums;
    using Seldavex.MvvmTools.Collections;
    using Seldavex.MvvmTools.Helpers.Interfaces;
    using Seldavex.MvvmTools.Helpers.Implementations;

    public class SrtCalculator : PropertyChangeHelper, IDisposable
    {
        /// <summary>
        /// The curve whose events this instance listens to; replace it only through CurveData so
        /// handlers are moved with it.
        /// </summary>
        private SpeechRecognitionCurveData m_curveData;
        /// <summary>
        /// The latest result, or null when no score could be found; all score-related getters read
        /// from it.
        /// </summary>
        private SrtScore m_srtScore;
        /// <summary>
        /// Used as-is by the parameterless constructor.
        /// </summary>
        private SrtCalculationMethod m_srtCalculationMethod = SrtCalculationMethod.LastScored;
        /// <summary>
        /// One list instance for the object's whole life: cleared at the start of each CalculateSrt
        /// and refilled by the chosen calculation.
        /// </summary>
        private readonly List<SpeechDataPoint> m_pointsUsedInCalculation = new List<SpeechDataPoint>();
        /// <summary>
        /// Rebuilt for each new curve and disposed when the curve changes or the calculator is
        /// disposed.
        /// </summary>
        private CollectionElementPropertyObserver<SpeechDataPoint> m_pointObserver;
        private List<Point> m_normCurve; // normalized SRT curve
        /// <summary>
        /// Kept in step with m_normCurve by the constructor and the NormCurve setter;
        /// CalcByNormCurve needs both to be set.
        /// </summary>
        private double? m_normCurve50; // Level at 50% (relative to speech in noise)

        /// <summary>
        /// Initializes a new instance of the <see cref="SrtCalculator"/> class.
        /// </summary>
        public SrtCalculator()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SrtCalculator"/> class.
        /// </summary>
        /// <param name="method">method to use to calculate SRT score from curve data</param>
        /// <param name="normCurve">optional normalized SRT curves to use for curves that do not pass through the score of 50</param>
        public SrtCalculator(SrtCalculationMethod method, List<List<Point>> normCurve = null) : this(method, null, normCurve)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SrtCalculator"/> class.
        /// </summary>
        /// <param name="method">method to use to calculate SRT score from curve data</param>
        /// <param name="srtCurve">Speech in noise curve data to use to calculate the SRT score</param>
        /// <param name="normCurve">optional normalized SRT curve to use for curves that do not pass through the score of 50</param>
        public SrtCalculator(SrtCalculationMethod method, SpeechRecognitionCurveData srtCurve, List<List<Point>> normCurve = null)
        {
            m_srtCalculationMethod = method;
            // Only the first curve of the list is kept; a null or empty list leaves the norm curve
            // null.
            m_normCurve = normCurve?.FirstOrDefault();
            m_normCurve50 = FindNormLevel(50D);
            // Set last because assigning CurveData runs CalculateSrt, which reads the method and
            // norm curve set just above.
            CurveData = srtCurve;
        }

        /// <summary>
        /// Method that finds the normalized SRT noise level at a given score.
        /// </summary>
        /// <param name="score"></param>
        /// <returns></returns>
        public double? FindNormLevel(double score)
        {
            // With no norm curve there is nothing to look up, so the norm-curve method produces no
            // score.
            if (m_normCurve == null)
            {
                return null;
            }

            // Y values are passed as the score axis and X values as the level that is returned for
            // the given score.
            return Calc.FindPoint(m_normCurve.Count, score, i => m_normCurve[i].Y, i => m_normCurve[i].X);
        }

        /// <summary>
        /// Gets or sets the method to use to calculate speech in noise curve score.
        /// </summary>
        public SrtCalculationMethod SrtCalculationMethod
        {
            get
            {
                return m_srtCalculationMethod;
            }
            set
            {
                if (value == m_srtCalculationMethod)
                {
                    return;
                }

                m_srtCalculationMethod = value;
                // Recalculates before notifying, so listeners of this change already see the new
                // Srt.
                this.CalculateSrt();
                OnPropertyChanged(nameof(SrtCalculationMethod));
            }
        }

        /// <summary>
        /// Gets the Speech in noise curve SRT score.
        /// </summary>
        public double? Score
        {
            get
            {
                return m_srtScore?.Score;
            }
        }

        /// <summary>
        /// Gets the Speech in noise curve level.
        /// </summary>
        public double? Level
        {
            get
            {
                return m_srtScore?.Level;
            }
        }

        /// <summary>
        /// Gets the masking level.
        /// </summary>
        public double? MaskingLevel
        {
            get
            {
                return m_srtScore?.MaskingLevel;
            }
        }

        /// <summary>
        /// Gets if masking is needed to calculate the SRT score.
        /// </summary>
        public bool IsMasked
        {
            get
            {
                // True whenever the current score carries a masking level, and false when there is
                // no score.
                return MaskingLevel.HasValue;
            }
        }

        /// <summary>
        /// Gets the status of the received SRT score.
        /// </summary>
        public AudStatus Status
        {
            get
            {
                // Undefined when no score has been calculated.
                return m_srtScore?.Status ?? AudStatus.Undefined;
            }
        }

        /// <summary>
        /// Gets the SRT score for the speech curve in noise data.
        /// </summary>
        public SrtScore Srt
        {
            get { return m_srtScore; }
            private set
            {
                // Only the same instance is skipped; a new SrtScore with equal values still raises
                // notifications.
                if (ReferenceEquals(value, m_srtScore))
                {
                    return;
                }

                // Only scores whose status is like-valid are range-checked: a level of 125 or -3
                // turns the score into null, while other statuses keep any level.
                if (value != null && value.Status.IsLikeValid())
                {
                    if (value.Level < 0)
                    {
                        value = null;
                    }
                    else if (value.Level > 120)
                    {
                        value = null;
                    }
                }

                m_srtScore = value;
                // Writes the filtered value back to the curve unless it is read-only; a null curve
                // is skipped.
                if (m_curveData?.IsReadOnly == false)
                {
                    m_curveData.SrtScore = Srt;
                }

                // Every derived property reads m_srtScore, so all of them are announced together.
                OnPropertyChanged(nameof(Srt));
                OnPropertyChanged(nameof(Score));
                OnPropertyChanged(nameof(Level));
                OnPropertyChanged(nameof(MaskingLevel));
                OnPropertyChanged(nameof(IsMasked));
                OnPropertyChanged(nameof(Status));
            }
        }

        private void SetSrt(SpeechDataPoint point, AudStatus? status = null)
        {
            // A like-valid point below 50 gives no score; for example a heard point scoring 40
            // gives null, while a point of another status at 40 still yields a score carrying that
            // status.
            if (point == null || (point.GetScore() < 50 && point.Status.IsLikeValid()))
            {
                Srt = null;
            }
            else
            {
                // The status argument, when given, replaces the point's own status.
                SetSrt(point.Level, point.GetScore(), point.MaskingLevel, point.GetRealCount(), status ?? point.Status);
            }
        }

        /// <summary>
        /// The default Heard status applies to the interpolated and norm-curve results, which pass
        /// a computed level with score 50.
        /// </summary>
        private void SetSrt(double level, double score, double? maskingLevel, int? wordCount = null, AudStatus status = AudStatus.Heard)
        {
            Srt = new SrtScore(level, score, maskingLevel, status)
            {
                Method = m_srtCalculationMethod,
                WordCount = wordCount
            };
        }

        /// <summary>
        /// Gets or sets the speech in curve.
        /// </summary>
        public SpeechRecognitionCurveData CurveData
        {
            get
            {
                return m_curveData;
            }
            set
            {
                if (ReferenceEquals(value, m_curveData))
                {
                    return;
                }

                // The old observer is dropped first, so points of the previous curve no longer
                // trigger recalculation.
                m_pointObserver?.Dispose();
                m_pointObserver = null;

                if (m_curveData != null)
                {
                    // Old handlers are removed before the field changes; the cast means the curve
                    // must derive from PropertyChangeHelper or an InvalidCastException is thrown.
                    m_curveData.CollectionChanged -= OnCurveDataCollectionChanged;
                    ((PropertyChangeHelper)m_curveData).PropertyChanged -= OnCurveDataPropertyChanged;
                }

                m_curveData = value;
                if (m_curveData != null)
                {
                    m_curveData.CollectionChanged += OnCurveDataCollectionChanged;
                    ((PropertyChangeHelper)m_curveData).PropertyChanged += OnCurveDataPropertyChanged;
                    // Built over the new value, which is already stored in the field at this
                    // point.
                    m_pointObserver = new CollectionElementPropertyObserver<SpeechDataPoint>(CurveData, OnSpeechDataPointPropertyChanged);
                }

                // Runs even for a null curve, which clears Srt.
                CalculateSrt();
                OnPropertyChanged(nameof(CurveData));
            }
        }

        /// <summary>
        /// Gets the Speech in noise data points used to calculate the SRT score.
        /// </summary>
        public List<SpeechDataPoint> PointsUsedInCalculation
        {
            get
            {
                // Returns the live list, so a caller holding it sees its contents replaced on each
                // recalculation.
                return m_pointsUsedInCalculation;
            }
        }

        /// <summary>
        /// Gets or sets the normalized SRT curve.
        /// </summary>
        public List<Point> NormCurve
        {
            get
            {
                return m_normCurve;
            }
            set
            {
                if (ReferenceEquals(value, m_normCurve))
                {
                    return;
                }

                m_normCurve = value;
                // Refreshed before CalculateSrt because the norm-curve method needs the level at
                // 50.
                this.NormCurve50 = FindNormLevel(50D);
                CalculateSrt();
                OnPropertyChanged(nameof(NormCurve));
            }
        }

        /// <summary>
        /// Gets or sets the SRT level at 50% from the normalized SRT curve.
        /// </summary>
        public double? NormCurve50
        {
            get 
            { 
                return m_normCurve50; 
            }
            set
            {
                // Setting this directly does not recalculate the score.
                SetProperty(value, ref m_normCurve50);
            }
        }

        private void OnSpeechDataPointPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            // Only changes that can alter a score trigger recalculation; other point properties
            // are ignored.
            switch (args.PropertyName)
            {
                case nameof(SpeechDataPoint.Count):
                case nameof(SpeechDataPoint.Status):
                case nameof(SpeechDataPoint.Score):
                case nameof(SpeechDataPoint.Level):
                case nameof(SpeechDataPoint.MaskingLevel):
                    CalculateSrt();
                    break;
            }
        }

        private void OnCurveDataCollectionChanged(object sender, NotifyCollectionChangedEventArgs args)
        {
            // Any add, remove, move or reset of points recalculates.
            this.CalculateSrt();
        }

        private void OnCurveDataPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            switch (args.PropertyName)
            {
                // These curve properties feed the calculation methods, so a change to any of them
                // recalculates.
                case nameof(SpeechRecognitionCurveData.CurrentDataPoint):
                case nameof(SpeechRecognitionCurveData.LastScoredDataPoint):
                case nameof(SpeechRecognitionCurveData.IsAided):
                case nameof(SpeechRecognitionCurveData.Earside):
                    CalculateSrt();
                    break;
            }
        }

        private void CalculateSrt()
        {
            // Cleared first so the list reflects only this run.
            m_pointsUsedInCalculation.Clear();
            if (m_curveData == null)
            {
                Srt = null;
                return;
            }

            // When no point is like-valid, the method is ignored and the highest-level point is
            // used with its own status; because of its status SetSrt keeps it even below 50, and
            // this path adds nothing to the points-used list.
            if (CurveData.Any() && CurveData.All(p => !p.Status.IsLikeValid()))
            {
                var highest = CurveData.OrderByDescending(p => p.Level).FirstOrDefault();
                SetSrt(highest, highest?.Status);
                return;
            }

            // A method value not listed here leaves Srt as it was.
            switch (m_srtCalculationMethod)
            {
                case SrtCalculationMethod.LastScored:
                    this.CalcLastScored();
                    break;
                case SrtCalculationMethod.BestScored:
                    this.CalcBestScored();
                    break;
                case SrtCalculationMethod.Aproximate:
                    this.CalcApproximate();
                    break;
                case SrtCalculationMethod.NormCurve:
                    this.CalcByNormCurve();
                    break;
            }
        }

        private void CalcLastScored()
        {
            // Falls back to the first point when no point is marked as last scored.
            var point = CurveData.LastScoredDataPoint ?? CurveData.FirstOrDefault();
            if (point == null)
            {
                Srt = null;
                return;
            }
            // Accepted when it reaches 50 or its status is invalid; otherwise there is no score.
            if (point.GetScore() >= 50 || point.Status.IsInvalid())
            {
                this.m_pointsUsedInCalculation.Add(point);
                SetSrt(point);
            }
            else
            {
                Srt = null;
            }
        }
        private void CalcBestScored()
        {
            SpeechDataPoint point = null;
            // Invalid points are left out of the search for the best score.
            var pointList = CurveData
                .Where(x => !x.Status.IsInvalid());
            // Takes the highest Score; for scores 40, 60 and 55 the point at 60 is chosen.
            point = pointList
                .OrderBy(x => x.Score)
                .LastOrDefault();
            if (point == null || point.Score < 50)
            {
                // Only a single-point curve falls back to an invalid point; with more points a
                // best score below 50 gives null.
                if (CurveData.Count == 1)
                {
                    point = CurveData
                        .FirstOrDefault(x => x.Status.IsInvalid());
                }
                else
                    point = null;
            }

            if (point != null)
            {
                this.m_pointsUsedInCalculation.Add(point);
                SetSrt(point);
            }
            else
            {
                Srt = null;
            }
        }

        private void CalcApproximate()
        {
            if (CurveData == null || CurveData.Count == 0)
            {
                Srt = null;
                return;
            }

            // A single point cannot be interpolated, so only an exact 50 or an invalid status
            // gives a score.
            if (CurveData.Count == 1)
            {
                var point = CurveData.First();
                var score = point.GetScore();
                if (score == 50 || point.Status.IsInvalid())
                {
                    this.m_pointsUsedInCalculation.Add(point);
                    SetSrt(point);
                }
                else
                {
                    Srt = null;
                }

                return;
            }

            // Walks the points in collection order, keeping the last two points and their scores;
            // a point without a score keeps the previous score value.
            SpeechDataPoint points = null, lastPoint = null;
            double? score1 = null, score2 = null;
            foreach (var point in CurveData)
            {
                if (points == null)
                {
                    points = point;
                    if (points.HasScore())
                    {
                        score1 = points.GetScore();
                        // A first point at exactly 50 is the threshold itself, with no
                        // interpolation.
                        if (score1 == 50)
                        {
                            m_pointsUsedInCalculation.Clear();
                            m_pointsUsedInCalculation.Add(points);
                            SetSrt(points);
                            return;
                        }
                    }
                }
                else if (lastPoint == null)
                {
                    lastPoint = point;
                    if (lastPoint.HasScore())
                    {
                        score2 = lastPoint.GetScore();
                    }
                }
                else
                {
                    points = lastPoint;
                    lastPoint = point;
                    score1 = score2;
                    if (lastPoint.HasScore())
                    {
                        score2 = lastPoint.GetScore();
                    }
                }

                // A second point at exactly 50 is used directly.
                if (score2 == 50)
                {
                    m_pointsUsedInCalculation.Clear();
                    m_pointsUsedInCalculation.Add(lastPoint);
                    SetSrt(lastPoint);
                    return;
                }

                // Stops at the first pair whose second score is above 50, so the pair brackets 50
                // when the first score is below it.
                if (score2 > 50)
                {
                    break;
                }
            }

            // Both scores are needed; a curve whose points lack scores gives null.
            if (score1.HasValue && score2.HasValue)
            {
                // Linear interpolation: level 40 at score 30 and level 50 at score 70 give slope
                // 10 / 40 = 0.25 and level 0.25 * (50 - 30) + 40 = 45.
                var slope = (lastPoint.Level - points.Level) / (score2.Value - score1.Value);
                var level = (slope * (50 - score1.Value)) + points.Level;

                // Both ends are excluded, so a level of exactly 0 or 120 gives null here.
                if (level > 0 && level < 120)
                {
                    m_pointsUsedInCalculation.Add(points);
                    m_pointsUsedInCalculation.Add(lastPoint);
                    // Masking comes from the first point of the pair; the word count adds both
                    // points' real counts.
                    SetSrt(level, 50, points.MaskingLevel, points.GetRealCount() + lastPoint.GetRealCount());
                }
                else
                {
                    Srt = null;
                }
            }
            else
            {
                Srt = null;
            }
        }

        private void CalcByNormCurve()
        {
            if (CurveData == null || CurveData.Count == 0 || !m_normCurve50.HasValue || m_normCurve == null)
            {
                Srt = null;
                return;
            }

            SpeechDataPoint closest = null;
            double diff = double.MaxValue;
            // Finds the point whose score is nearest 50; on a tie the earlier point wins because
            // the comparison is strict.
            foreach (var point in CurveData)
            {
                var score = Math.Abs(50 - point.GetScore());
                if (score < diff)
                {
                    diff = score;
                    closest = point;
                }
            }

            // More than 20 points away from 50 is too far to shift; a score of 25 gives null.
            if (closest == null || diff > 20)
            {
                Srt = null;
                return;
            }

            var currScore = closest.GetScore();
            // The point's level is shifted by the norm curve's level gap between its score and 50:
            // level 60 at score 40, with norm levels -2 at 40 and 0 at 50, gives 60 + (0 - (-2)) =
            // 62.
            var normLevel = FindNormLevel(currScore);
            if (normLevel.HasValue)
            {
                m_pointsUsedInCalculation.Add(closest);
                // The used list holds only the closest point here, so the word count is that
                // point's count.
                SetSrt(closest.Level + (this.m_normCurve50.Value - normLevel.Value), 50, closest.MaskingLevel, m_pointsUsedInCalculation.Sum(p => p.GetCount()));
            }
            else
            {
                Srt = null;
            }
        }

        /// <summary>
        /// Removes every subscription so curve and point changes stop reaching this instance; the
        /// curve reference itself stays set.
        /// </summary>
        public void Dispose()
        {
            if (m_pointObserver != null)
            {
                m_pointObserver.Dispose();
                m_pointObserver = null;
            }
            if (m_curveData != null)
            {
                m_curveData.CollectionChanged -= OnCurveDataCollectionChanged;
                ((PropertyChangeHelper)m_curveData).PropertyChanged -= OnCurveDataPropertyChanged;
            }
        }
    }
}
