using System;
using System.Collections.Generic;
using System.Linq;
using Common.Data.Helpers.Calc;
using Common.Interfaces.Core.Common;
using Common.Interfaces.Core.Hit;

namespace Cores.Hit.Tests
{
    /// <summary>
    /// Total harmonic distortion of the hearing aid: a pure tone per frequency at the test level,
    /// one core measurement each; the tone's output and its harmonics up to HarmonicNumber are read
    /// from the measured spectrum and give the distortion in percent.
    /// </summary>
    internal class HarmonicDistortionTest : BaseHitTest, IHarmonicDistortionTest
    {
        const int c_Level = 70;
        const int c_HarmonicNumber = 3;

        int m_fIndex;
        List<IHarmonicDistortionResult> m_results;

        public HarmonicDistortionTest(HitControl hitControl) : base(hitControl)
        {
        }

        public IList<int> Frequencies { get; set; }

        public int HarmonicNumber { get; set; } = c_HarmonicNumber;

        public IList<IHarmonicDistortionResult> ResultThd { get; private set; }

        protected override double? DefaultLevel => c_Level;

        protected override void Start(bool autoStop)
        {
            if (IsRunning || Frequencies == null || Frequencies.Count == 0) return;
            m_fIndex = 0;
            m_results = new List<IHarmonicDistortionResult>();
            ResultThd = null;
            SignalType = HitSignalType.Tone;
            Frequency = Frequencies[0];
            base.Start(true);
        }

        /// <summary>The core's measurement of a frequency ended: its result is kept and the next frequency measured.</summary>
        protected override void Stop(bool saveResult)
        {
            if (saveResult && IsRunning && ResultData?.Length > 0)
            {
                m_results.Add(Calculate(Frequencies[m_fIndex], Level, ResultData, HarmonicNumber));
                if (++m_fIndex < Frequencies.Count)
                {
                    Frequency = Frequencies[m_fIndex];
                    TestProgress = (double)m_fIndex / Frequencies.Count;
                    HitCore.Start(true);
                    return;
                }
            }
            base.Stop(saveResult);
        }

        protected override bool ProcessResult()
        {
            ResultThd = m_results;
            return m_results.Count > 0;
        }

        /// <summary>
        /// The output of the tone and of each harmonic (frequency times 2..harmonicNumber) within a
        /// sixth of an octave; the distortion is the harmonics' power relative to the tone's, in percent.
        /// </summary>
        internal static IHarmonicDistortionResult Calculate(int frequency, double level, IList<ProbePoint> points, int harmonicNumber)
        {
            var harmonics = Enumerable.Range(1, Math.Max(1, harmonicNumber))
                .Select(n => new ProbePoint(frequency * n, level, Calc.RmsBandwidth(points, frequency * n, c_toneRmsBandwidth, ProbePoint.Type.Output)))
                .ToList();
            double distortion = harmonics.Skip(1).Sum(p => Calc.Db2Pow(p.Output));
            return new HarmonicDistortionResult
            {
                Frequency = frequency,
                Level = level,
                Thd = 100 * Math.Sqrt(distortion / Calc.Db2Pow(harmonics[0].Output)),
                Points = harmonics
            };
        }

        private class HarmonicDistortionResult : IHarmonicDistortionResult
        {
            public int Frequency { get; set; }
            public double Level { get; set; }
            public double Thd { get; set; }
            public IList<ProbePoint> Points { get; set; }
        }
    }
}
