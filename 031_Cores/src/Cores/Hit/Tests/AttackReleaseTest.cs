/*
 * Measures a hearing aid's attack and release times at one or more tone frequencies from a stream
 * of RMS points. Start picks the frequencies and StartFrequency arms each one; OnRms waits for the
 * level regulator to reach the attack level (90), after which OnRmsStreamData walks the Phase
 * states: calibrate a reference offset, record a baseline, lower the output gain by 35 and record
 * the release, restore the gain and record the attack. Process then turns both recordings into an
 * AttackReleaseResult, moves to the next frequency and stops the test with a saved result after
 * the last one. With N frequencies, each frequency adds four steps of 0.25/N to TestProgress.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Common.Data.Helpers.Calc;
using Common.Interfaces.Core.Common;
using Common.Interfaces.Core.Hit;
using Common.Interfaces.Core.RemHit;
using Common.Interfaces.Enums;

namespace Cores.Hit.Tests
{
    internal class AttackReleaseTest : BaseHitTest, IAttackReleaseTest
    {
        /// <summary>
        /// c_AttackLevel is the regulated level every frequency starts at, and the gain drop for
        /// the release step is c_ReleaseLevel - c_AttackLevel, that is -35.
        /// </summary>
        private const int c_AttackLevel = 90;
        private const int c_ReleaseLevel = 55;
        /// <summary>
        /// A point counts as off a plateau when it differs from the plateau mean by at least the
        /// tolerance, and a plateau ends at a jump of more than three times it (9 for attack, 12
        /// for release).
        /// </summary>
        private const int c_AttackTolerance = 3;
        private const int c_ReleaseTolerance = 4;
        /// <summary>
        /// How long, in stream time units, reference RMS is averaged during calibration.
        /// </summary>
        private const int c_RmsCalTime = 1000;
        /// <summary>
        /// Frequencies measured in order; m_freqIndex selects the current one and drives the
        /// Frequency override.
        /// </summary>
        private int[] m_freqs;
        private int m_freqIndex;

        private Phase m_phase;
        /// <summary>
        /// Marks the start of calibration and later the start of each pre-release and pre-attack
        /// window; 0 means calibration has not yet seen a point.
        /// </summary>
        private double m_startTime;
        /// <summary>
        /// Holds the running sum of reference RMS during calibration and afterwards the offset
        /// added to every probe RMS value.
        /// </summary>
        private double m_refRms;
        private int m_refRmsCount;
        private System.Diagnostics.Stopwatch m_stopWatch;
        /// <summary>
        /// m_attack and m_release hold the converted points of the current frequency only; they are
        /// cleared when a frequency starts and after it is processed.
        /// </summary>
        private List<AttackReleasePoint> m_attack;
        private List<AttackReleasePoint> m_release;
        private AttackReleaseResult m_data;
        /// <summary>
        /// Completed per-frequency results, exposed through ResultAttackRelease.
        /// </summary>
        private IList<IAttackReleaseResult> m_result;

        public AttackReleaseTest(HitControl hitControl) : base(hitControl)
        {
        }

        #region Input/Output

        public IList<int> Frequencies { get; set; }

        public double BaseLevel => c_ReleaseLevel;

        /// <summary>
        /// Reports 35, the step between the attack level and BaseLevel (55).
        /// </summary>
        public double LevelStep => c_AttackLevel - c_ReleaseLevel;

        /// <summary>
        /// While a run is active this is the frequency now measured, which base.Start also reads
        /// when it configures the signal.
        /// </summary>
        public override int Frequency => m_freqs?[m_freqIndex] ?? base.Frequency;

        #endregion

        #region Start, Stop

        protected override void Start(bool autoStop)
        {
            // Lists from a previous run are cleared, and the handler is removed before it is added
            // so a repeated Start does not subscribe it twice.
            m_result?.Clear();
            m_release?.Clear();
            m_attack?.Clear();
            HitCore.OnRmsStreamData -= OnRmsStreamData;
            HitCore.OnRmsStreamData += OnRmsStreamData;

            if (m_stopWatch == null)
            {
                m_stopWatch = new System.Diagnostics.Stopwatch();
            }

            // An automatic run uses Frequencies, falling back to the hearing aid's AGC
            // frequencies; otherwise only the base frequency is measured.
            m_freqs = autoStop
                ? (Frequencies?.ToArray() ?? HitControl.HearingAid.AgcFrequencies?.ToArray())
                : new[] {base.Frequency};

            // With no frequencies to use, the test's own frequency is used instead so that
            // m_freqs[0] is valid.
            if ( (m_freqs?.Length ?? 0) == 0 )
            {
                m_freqs = new [] { base.Frequency };
            }
            m_freqIndex = 0;

            // Set once here; StartFrequency passes this same Level to the core for every
            // frequency.
            Level = c_AttackLevel;

            HitCore.TestSignal.SignalType = Common.Interfaces.Enums.SignalType.Tone;

            // The filter is added once from half of the first frequency, e.g. 500 for 1000;
            // NextFrequency does not change it.
            HitCore.FftControl.AddFilter(FilterType.LowPass, m_freqs[0] / 2, 0.0, 0.3333333333333333, false);
            HitCore.ProbeGainControlMode = GainControlMode.RmsStreaming;

            TestProgress = 0;
            StartFrequency(Frequency);

            // base.Start is passed false whatever autoStop was; the phase sequence ends the run
            // through Process, which calls Stop(true) after the last frequency.
            base.Start(false);
        }

        protected override void Stop(bool saveResult)
        {
            // base.Stop first sets TestState from ProcessResult; the cleanup below runs even when
            // base.Stop returns early, and m_result is kept so ResultAttackRelease stays readable.
            base.Stop(saveResult);

            HitCore.OnRms -= OnRms;
            HitCore.OnRmsStreamData -= OnRmsStreamData;
            HitCore.ProbeGainControlMode = null;

            HitCore.MeasurementTime = null;
            TestProgress = 0;
            m_stopWatch?.Stop();
            m_stopWatch = null;
            SetGain(0);

            m_attack?.Clear();
            m_release?.Clear();
            m_freqs = null;
        }

        #endregion

        #region Test Phases

        /// <summary>
        /// Arms one frequency: regulation is re-enabled so the core drives the signal to Level at
        /// this frequency, OnRms is subscribed to catch the moment the level is reached, and a
        /// fresh result record, empty point lists and zeroed calibration state are prepared.
        /// </summary>
        private void StartFrequency(int frequency)
        {
            HitCore.IsLevelRegulatorDisabled = false;
            HitCore.LevelRegulator.Mode = LevelRegulatorMode.Regulate;
            HitCore.TestSignal.Frequency = frequency;

            HitCore.Level = Level;
            HitCore.Reset();

            HitCore.OnRms -= OnRms;
            HitCore.OnRms += OnRms;

            m_data = new AttackReleaseResult { Frequency = frequency };

            if (m_attack == null)
            {
                m_attack = new List<AttackReleasePoint>();
            }
            else
            {
                m_attack.Clear();
            }

            if (m_release == null)
            {
                m_release = new List<AttackReleasePoint>();
            }
            else
            {
                m_release.Clear();
            }

            m_phase = Phase.Reference;
            m_startTime = 0;
            m_refRms = 0;
            m_refRmsCount = 0;
        }

        /// <summary>
        /// Returns false, leaving the index past the end, when no frequency is left.
        /// </summary>
        private bool NextFrequency()
        {
            if (++m_freqIndex >= m_freqs.Length)
            {
                return false;
            }

            StartFrequency(m_freqs[m_freqIndex]);
            return true;
        }

        private void SetGain(double gain)
        {
            HitCore.TestSignal.SetOutputGain(gain, Earside.Both);
        }

        /// <summary>
        /// Once the regulator reports the level reached, the handler is detached and regulation
        /// switched off and disabled, so this runs once per frequency and streamed data is then
        /// used for calibration.
        /// </summary>
        private void OnRms(Earside earside, double refRms, double probeRms)
        {
            if (HitCore.LevelRegulator.IsLevelReached)
            {
                HitCore.OnRms -= OnRms;
                HitCore.LevelRegulator.Mode = LevelRegulatorMode.Inactive;
                HitCore.IsLevelRegulatorDisabled = true;

                m_phase = Phase.Calibrate;
                TestProgress += 0.25 / m_freqs.Length;
            }
        }

        /// <summary>
        /// Each block of streamed points advances the phase machine by at most one step; blocks
        /// that arrive in the PreRelease, Release, PreAttack and Attack phases only record a time
        /// or change the gain, so their points are not collected.
        /// </summary>
        private void OnRmsStreamData(Earside earside, StreamRmsPoint[] points)
        {
            int Time()
            {
                // Time of the last point in the current block.
                return points[points.Length - 1].Time;
            }

            switch (m_phase)
            {
                // Blocks are ignored until OnRms moves the phase on.
                case Phase.Reference: break;
                case Phase.Calibrate:
                    if (m_startTime == 0)
                    {
                        m_startTime = points[0].Time;
                    }

                    m_refRms += points.Sum(p => p.ReferenceRms);
                    m_refRmsCount += points.Length;

                    if (Time() - m_startTime >= c_RmsCalTime)
                    {
                        // The mean reference RMS becomes an offset to the attack level: a mean of
                        // 88 gives 90 - 88 = 2, which CollectPoints adds to each probe value.
                        m_refRms = c_AttackLevel - m_refRms / m_refRmsCount;
                        m_phase = Phase.PreRelease;
                    }

                    break;

                case Phase.PreRelease:
                    // The window starts at this block's last time, so collected times begin just
                    // after 0.
                    m_startTime = Time();
                    m_phase = Phase.CollectPreRelease;
                    break;

                case Phase.CollectPreRelease:
                    CollectPoints(points, m_release);
                    // After 250 time units of baseline at the attack level, the next block
                    // triggers the release step.
                    if (Time() - m_startTime > 250)
                    {
                        m_phase = Phase.Release;
                    }

                    break;

                case Phase.Release:
                    TestProgress += 0.25 / m_freqs.Length;
                    // Lowers the output gain by 35 for the release; the Attack phase later
                    // restores gain 0.
                    SetGain(c_ReleaseLevel - c_AttackLevel);
                    m_phase = Phase.CollectRelease;
                    break;

                case Phase.CollectRelease:
                    // Collection ends when the output has settled over the last 1000 units or 5000
                    // units after the pre-release window began, whichever comes first.
                    if (!CollectPoints(points, m_release) || Time() - m_startTime > 5 * 1000)
                    {
                        m_phase = Phase.PreAttack;
                    }

                    break;

                case Phase.PreAttack:
                    m_startTime = Time();
                    m_phase = Phase.CollectPreAttack;
                    break;

                case Phase.CollectPreAttack:
                    CollectPoints(points, m_attack);
                    if (Time() - m_startTime > 250)
                    {
                        m_phase = Phase.Attack;
                    }

                    break;

                case Phase.Attack:
                    TestProgress += 0.25 / m_freqs.Length;
                    SetGain(0);
                    m_phase = Phase.CollectAttack;
                    break;

                case Phase.CollectAttack:
                    // Same end rule as release; Process then resets the phase through
                    // StartFrequency or stops the test.
                    if (!CollectPoints(points, m_attack) || Time() - m_startTime > 5 * 1000)
                    {
                        Process();
                    }

                    break;
            }
        }

        /// <summary>
        /// Adds the last quarter of this frequency's progress and stores its result; after the last
        /// frequency progress is set to 1 and the test stops with its result saved.
        /// </summary>
        private void Process()
        {
            TestProgress += 0.25 / m_freqs.Length;
            ProcessData();
            if (!NextFrequency())
            {
                TestProgress = 1;
                Stop(true);
            }
        }

        #endregion

        #region Calculation

        /// <summary>
        /// Copies the inclusive index range start..end, e.g. 2..5 gives four points; returns null
        /// when end is before start.
        /// </summary>
        private AttackReleasePoint[] Slice(AttackReleasePoint[] points, int start, int end)
        {
            if (end - start < 0)
            {
                return null;
            }

            var array = new AttackReleasePoint[end - start + 1];
            Array.Copy(points, start, array, 0, array.Length);
            return array;
        }

        /// <summary>
        /// Shifts all times so the first point is at 0 and moves startTime by the same offset to
        /// keep it aligned; empty input returns false and changes nothing.
        /// </summary>
        private bool Normalize(AttackReleasePoint[] points, ref double startTime)
        {
            if (points.Length == 0)
            {
                return false;
            }

            var offset = points[0].Time;

            for (var i = 0; i < points.Length; i++)
            {
                points[i].Time -= offset;
            }

            startTime -= offset;

            return true;
        }

        /// <summary>
        /// Fills one half of the result: Time is the rounded, non-negative t1 - t0, and Points is
        /// the slice from timeRange before t0 to timeRange after t1, rebased to start at 0 with
        /// StartTime giving t0 on that scale.
        /// </summary>
        private bool ProcessData(AttackReleaseResultData data, AttackReleasePoint[] points, double t0,
            double t1,
            double timeRange)
        {
            if (points != null)
            {
                data.Time = Math.Max(Math.Round(t1 - t0, MidpointRounding.AwayFromZero), 0);
                var i0 = Calc.FindClosestSorted(points.Length, t0 - timeRange, i => points[i].Time);
                // When no index is found (-1) the slice starts at the first point; the end falls
                // back to the last point the same way.
                if (i0 == -1)
                {
                    i0 = 0;
                }

                var i1 = Calc.FindClosestSorted(points.Length, t1 + timeRange, i => points[i].Time, i0);
                if (i1 == -1)
                {
                    i1 = points.Length - 1;
                }

                data.Points = Slice(points, i0, i1);
                if (data.Points == null || data.Points.Length == 0)
                {
                    return false;
                }

                Normalize(data.Points, ref t0);

                data.StartTime = t0;

                return true;
            }

            return false;
        }

        private void ProcessData()
        {
            var releasePoints = CalcAttackRelease(m_release, out var releaseStart, out var releaseStop, c_ReleaseTolerance);
            var attackPoints = CalcAttackRelease( m_attack, out var attackStart, out var attackStop, c_AttackTolerance);

            var attackTime = Math.Max(attackStop - attackStart + 1, 0);
            var releaseTime = Math.Max(releaseStop - releaseStart + 1, 0);
            // The window reaches five times the longer duration on each side, at least 50: attack
            // and release durations of 10 and 200 give 1000.
            var timeRange = Math.Max(50, Math.Max(releaseTime, attackTime) * 5);

            ProcessData((AttackReleaseResultData)m_data.Release, releasePoints, releaseStart, releaseStop, timeRange);
            ProcessData((AttackReleaseResultData)m_data.Attack, attackPoints, attackStart, attackStop, timeRange);

            // The point lists are emptied and m_data is handed to m_result; StartFrequency creates
            // the next record.
            m_release.Clear();
            m_attack.Clear();

            if (m_result == null)
            {
                m_result = new List<IAttackReleaseResult>();
            }

            m_result.Add(m_data);
            m_data = null;
        }

        /// <summary>
        /// Appends block points with times relative to m_startTime and outputs offset by m_refRms;
        /// returns false once the output has settled.
        /// </summary>
        private bool CollectPoints(StreamRmsPoint[] rmsPoints, List<AttackReleasePoint> points)
        {
            points.AddRange(rmsPoints.Select(p => new AttackReleasePoint(p.Time - m_startTime, p.ProbeRms + m_refRms)));
            if (points.Count < 3)
            {
                return true;
            }

            var stop = points.Last().Time;
            // Scans back to the newest point at least 1000 units before the last one; a difference
            // of 1 or less means settled, e.g. 60.5 now against 60.0 then. Without such a point,
            // or with fewer than three points, collection continues.
            for (var i = points.Count - 2; i >= 0; i--)
            {
                var level = points.Last().Output;
                var duration = stop - points[i].Time;
                if (duration >= 1000)
                {
                    return Math.Abs(level - points[i].Output) > 1;
                }
            }

            return true;
        }

        /// <summary>
        /// Median-smooths outputs over five points; only values for list indices 2 to Count-3 are
        /// kept, each with its original time, so the result is four points shorter than the input.
        /// </summary>
        private AttackReleasePoint[] Average(List<AttackReleasePoint> list)
        {
            const int filterWindow = 5;
            var filterWindow2 = filterWindow / 2;
            var points = new AttackReleasePoint[list.Count - filterWindow2 * 2];
            Calc.MedianSmooth(filterWindow, list.Count, i => list[i].Output, (i, v) =>
            {
                var n = i - filterWindow2;
                if (n >= 0 && n < points.Length)
                {
                    points[n] = new AttackReleasePoint(list[i].Time, v);
                }
            });
            return points;
        }

        /// <summary>
        /// Works on the median-smoothed points to find where the output leaves its starting plateau
        /// and where it last differs from its final plateau.
        /// </summary>
        private AttackReleasePoint[] CalcAttackRelease(List<AttackReleasePoint> arPoints,
            out double startTime,
            out double stopTime, double tolerance)
        {
            var points = Average(arPoints);
            startTime = stopTime = 0;

            double deltaStep = Math.Max(1, points[1].Time - points[0].Time);
            // 50 ms or min 1 depending on time
            var stepResolution = (int) Math.Max(1, 50 / deltaStep);

            double level = 0;
            int index, stableCount = 0;
            // The starting plateau runs while each point is within 3 × tolerance of the one
            // stepResolution ahead; null means the data starts with a jump, so no plateau exists.
            for (index = 0; index < points.Length - stepResolution; index++)
            {
                if (Math.Abs(points[index].Output - points[index + stepResolution].Output) > tolerance * 3)
                {
                    if (stableCount == 0)
                    {
                        return null;
                    }

                    break;
                }

                level += points[index].Output;
                ++stableCount;
            }

            // The plateau mean is the reference; startTime becomes the first later point differing
            // from it by at least the tolerance.
            level /= Math.Max(stableCount, 1);

            for (; index < points.Length; index++)
            {
                if (Math.Abs(points[index].Output - level) < tolerance)
                {
                    continue;
                }

                startTime = points[index].Time;
                break;
            }


            level = 0;
            stableCount = 0;
            // Mirrors the forward scan from the end: stopTime is the last point, searching
            // backwards, that is still at least the tolerance away from the final plateau's mean.
            for (index = points.Length - 1; index > stepResolution; index--)
            {
                if (Math.Abs(points[index].Output - points[index - stepResolution].Output) > tolerance * 3)
                {
                    if (stableCount == 0)
                    {
                        return null;
                    }

                    break;
                }

                level += points[index].Output;
                ++stableCount;
            }

            level /= Math.Max(stableCount, 1);

            for (; index > 0; index--)
            {
                if (Math.Abs(points[index].Output - level) < tolerance)
                {
                    continue;
                }

                stopTime = points[index].Time;
                break;
            }

            // Returns the smoothed points; startTime and stopTime stay 0 if no deviating point is
            // found.
            return points;
        } 

        #endregion

        /// <summary>
        /// Reports a result whenever a result list exists.
        /// </summary>
        protected override bool ProcessResult()
        {
            return m_result != null;
        }

        #region AttackReleaseResult

        public IList<IAttackReleaseResult> ResultAttackRelease => m_result;

        #endregion

        /// <summary>
        /// Phases in the order each frequency passes through them.
        /// </summary>
        private enum Phase
        {
            Reference,
            Calibrate,
            PreRelease,
            CollectPreRelease,
            Release,
            CollectRelease,
            PreAttack,
            CollectPreAttack,
            Attack,
            CollectAttack,
        }


        /// <summary>
        /// Drops result and frequency references only; event subscriptions are removed by Stop.
        /// </summary>
        public void Dispose()
        {
            m_result = null;
            m_data = null;
            m_freqs = null;
        }
    }
}
