/*
 * Measures an input/output curve for each frequency in turn. Frequencies come from Frequencies,
 * then the hearing aid's AGC frequencies, then a single 1000 Hz tone. For each frequency the level
 * regulator first settles the tone at 70. The regulator is then switched off and the played level
 * is stepped from LevelStart up to 90. Peak-data events feed OnNewData, which records one point
 * per level, then advances the level or the frequency. Each finished frequency's points are
 * appended to ResultData, and the test stops itself after the last frequency.
 */
using Common.Data.Helpers.Calc;
using Common.Interfaces.Core.Common;
using Common.Interfaces.Core.Hit;
using Common.Interfaces.Core.RemHit;
using Common.Interfaces.Enums;
using Common.Interfaces.Hardware;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace Cores.Hit.Tests
{
    /// <summary>
    /// The m_measuring flag, the stopwatch and the current index carry the state between peak-data
    /// events.
    /// </summary>
    internal class InputOutputTest : BaseHitTest, IInputOutputTest
    {
        const int c_CalibrationLevel = 70;
        const int c_StartLevel = 50;
        const int c_StopLevel = 90;
        const int c_LevelStep = 5;

        /// <summary>
        /// The frequency list is loaded only when empty; Stop nulls it so the next Start reloads
        /// it.
        /// </summary>
        int[] m_freqs;
        int m_fIndex;
        double m_playLevel;
        bool m_measuring;
        readonly Stopwatch m_stopWatch = new Stopwatch();
        List<ProbePoint> m_points;
        IList<ProbePoint[]> m_result;
        int m_errorCount;

        public InputOutputTest(HitControl hitControl) : base(hitControl)
        {
            LevelStep = c_LevelStep;
            LevelStart = hitControl.HitSettings?.HitTestSettings?.InputOutputStartLevel ?? c_StartLevel;
            UseTrueRms = hitControl.HitSettings?.HitTestSettings?.InputOutputUseTrueRMS ?? false;
        }

        public IList<int> Frequencies { get; set; }

        public int LevelStep { get; set; }

        public int LevelStart { get; set; }

        public bool UseTrueRms { get; set; }

        /// <summary>
        /// Falls back to the base frequency when no run is active.
        /// </summary>
        public override int Frequency => m_freqs?[m_fIndex] ?? base.Frequency;

        public override double Level => m_playLevel;

        public override double TestProgress
        {
            // Base progress is divided across the frequencies, so each one contributes an equal
            // share.
            get => m_freqs != null ? base.TestProgress / m_freqs.Length : 0;
        }


        protected override void Start(bool autoStop)
        {
            m_result?.Clear();
            if ((m_freqs?.Length ?? 0) == 0)
                m_freqs = Frequencies?.ToArray();

            if ((m_freqs?.Length ?? 0) == 0)
                m_freqs = HitControl.HearingAid.AgcFrequencies?.ToArray();

            if ((m_freqs?.Length ?? 0) == 0)
                m_freqs = new []{1000};
            m_fIndex = 0;

            // Unsubscribing before subscribing keeps a repeated Start from attaching OnNewData
            // twice.
            HitCore.TestSignal.SignalType = Common.Interfaces.Enums.SignalType.Tone;

            HitCore.Tolerance = 0.75;

            // Attach to new data event
            HitCore.OnPeakData -= OnNewData;
            HitCore.OnPeakData += OnNewData;

            TestProgress = 0;

            StartFrequency(Frequency);
            // The autoStop argument is not passed on; this test ends only after its last frequency
            // or after too many errors.
            base.Start(false);
        }

        protected override void Stop(bool saveResult)
        {
            base.Stop(saveResult);
            TestProgress = 0;
            HitCore.OnPeakData -= OnNewData;
            // Tolerance is set back to null, undoing the 0.75 chosen in Start.
            HitCore.Tolerance = null;
            SetSignalGain(0);
            m_stopWatch.Stop();
            m_freqs = null;
            m_progress = null;
            m_points?.Clear();
        }

        private void SetSignalGain(double gain)
        {
            HitCore.TestSignal.SetOutputGain(gain, Earside.Both);
        }

        /// <summary>
        /// Prepare the test for specific frequency.
        /// </summary>
        /// <param name="frequency"></param>
        private void StartFrequency(int frequency)
        {
            if (m_points == null)
                m_points = new List<ProbePoint>();
            m_points.Clear();
            // Points are cleared and measuring stays off until OnLevelReached, so no data is
            // recorded while the regulator settles the tone at the calibration level.
            m_playLevel = c_CalibrationLevel;
            HitCore.IsLevelRegulatorDisabled = false;
            HitCore.TestSignal.Frequency = frequency;
            HitCore.Level = c_CalibrationLevel;
            Reset(true);
            SetSignalGain(-20);
            m_errorCount = 0;
            m_measuring = false;
        }

        /// <summary>
        /// Check if it is needed to handle next frequency.
        /// </summary>
        /// <returns></returns>
        private bool NextFrequency()
        {
            if (m_result == null)
                m_result = new List<ProbePoint[]>();

            m_result.Add(m_points.ToArray());


            // Each frequency's points are stored before moving on, so the result has one array per
            // frequency, in list order.
            if (++m_fIndex >= m_freqs.Length)
            {
                Stop(true);
                return false;
            }
            StartFrequency(m_freqs[m_fIndex]);
            return true;
        }


        protected override void OnLevelReached()
        {
            // With the regulator off, the level is set through output gain relative to the stop
            // level. For example, LevelStart 50 gives gain -40, and 90 gives gain 0.
            HitCore.IsLevelRegulatorDisabled = true;
            m_playLevel = LevelStart;
            SetSignalGain(LevelStart - c_StopLevel);
            HitCore.Level = Level;
            Reset();
            m_measuring = true;
        }

        private bool NextLevel()
        {
            // With step 5, a level of 85 still moves to 90, but at 90 the next step (95) exceeds
            // the stop level and returns false. Starting at 50, this gives 9 levels: 50, 55, … 90.
            if (Level + LevelStep > c_StopLevel)
                return false;
            m_playLevel += LevelStep;
            SetSignalGain(Level - c_StopLevel);
            HitCore.Level = Level;
            Reset();
            return true;
        }

        private void Reset(bool full = false)
        {
            HitCore.Reset(full);
            m_stopWatch.Restart();
        }


        /// <summary>
        /// After each reset, data is ignored for the core's total latency plus 128 ms, so the new
        /// level has time to reach the probe.
        /// </summary>
        private double StepTime => HitCore.TotalLatency + 128;

        private void OnNewData(Earside earside, ProbePoint[] points)
        {
            if (!m_measuring)
                return;
            if (m_stopWatch.ElapsedMilliseconds < StepTime)
                return;
            if (!AddPoint(points))
                return;
            if (NeedLiveData)
                ProcessLiveData(m_points.ToArray());
            if (!NextLevel())
                NextFrequency();
        }

        private bool AddPoint(ProbePoint[] points)
        {
            Calc.RmsBandwidth(points, out var rms, out var peak, Frequency, c_toneRmsBandwidth);
            // A reading whose RMS does not rise above the previous point's Input is rejected and
            // the wait starts over. After more than 5000/TotalLatency consecutive rejections (for
            // example, 100 at 50 ms latency), the test stops without saving.
            if (m_points.Count > 0 && m_points.Last().Input >= rms)
            {
                TestState = HitTestState.Error;
                m_stopWatch.Restart();
                if (++m_errorCount > 5000.0 / HitCore.TotalLatency)
                    Stop(false);
                return false;
            }
            m_errorCount = 0;
            TestState = HitTestState.Measuring;
            if (UseTrueRms)
            {
                m_points.Add(new ProbePoint(Frequency, rms, peak));
            }
            else
            {
                // The RMS is rounded to the nearest multiple of 5, and the peak-to-RMS offset is
                // then added back. For example, rms 62.4 and peak 65.4 give align 60 and a stored
                // value of 63, while rms 62.5 rounds up to 65.
                var align = Math.Round(rms / 5, MidpointRounding.AwayFromZero) * 5;
                var point = new ProbePoint(Frequency, Level, align + (peak - rms));
                m_points.Add(point);
            }


            return true;
        }

        protected override bool ProcessResult()
        {
            // A result exists once at least one frequency has completed.
            return m_result != null;
        }

        public IList<ProbePoint[]> ResultData => m_result;

        public void Dispose()
        {
            m_freqs = null;
        }
    }
}
