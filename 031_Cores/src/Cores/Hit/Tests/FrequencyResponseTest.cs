using System.Linq;
using Common.Interfaces.Core.Common;
using Common.Interfaces.Core.Hit;
using Common.Interfaces.Enums;

namespace Cores.Hit.Tests
{
    /// <summary>
    /// Frequency response of the hearing aid (also OSPL90 and full-on gain, at their levels): the
    /// tone steps from the tone sweep's start frequency up to the measurement's highest frequency,
    /// a 1/OctaveBands octave a step, and the output in the tone's band is read once the level is
    /// reached; the points measured so far go out while running and the whole response is kept
    /// with its HFA average.
    /// </summary>
    internal class FrequencyResponseTest : BaseFrequencyTest, IFrequencyResponseTest
    {
        private ToneSteps m_steps;
        private ProbePoint[] m_live;
        private double? m_resultHfa;

        public FrequencyResponseTest(HitControl hitControl) : base(hitControl)
        {
        }

        protected override void Start(bool autoStop)
        {
            if (IsRunning) return;
            m_steps = new ToneSteps(HitControl.HitSettings.GeneralHitSettings.ToneSweepStartFrequency, MeasurementSettings.MaxFrequency, MeasurementSettings.OctaveBands);
            Frequency = m_steps.Frequencies[0];
            base.Start(false);
        }

        protected override void OnStart()
        {
            m_live = new ProbePoint[0];
            HitCore.OnStableData -= OnToneData;
            HitCore.OnStableData += OnToneData;
        }

        protected override void OnStop()
        {
            HitCore.OnStableData -= OnToneData;
        }

        /// <summary>
        /// A stable measurement at the level: the tone's band is kept (not the first measurement after
        /// a step, which may still hold the tone before) and the tone steps on; after the last tone
        /// the test ends with the response.
        /// </summary>
        private void OnToneData(Earside earside, ProbePoint[] points)
        {
            int step = m_live.Length;
            if (!HitCore.LevelRegulator.IsLevelReached || !m_steps.Read(HitCore, earside, points, step, out double input, out double output)) return;
            m_live = m_live.Append(new ProbePoint(m_steps.Frequencies[step], input, output)).ToArray();
            ProcessLiveData(m_live);
            if (m_live.Length == m_steps.Frequencies.Count)
            {
                Stop(true);
                return;
            }
            Frequency = m_steps.Frequencies[m_live.Length];
            TestProgress = (double)m_live.Length / m_steps.Frequencies.Count;
            m_steps.Stepped();
            HitCore.Reset();
            HitCore.LevelRegulator.Reset();
            HitCore.LevelRegulator.SkipCycle(1);
        }

        /// <summary>The measured tones are the test's result; none means none saved.</summary>
        protected override bool ProcessResult()
        {
            m_resultHfa = CalcHfa(ResultData);
            return ResultData?.Length > 0;
        }

        public override ProbePoint[] ResultData => m_live;

        public double? ResultHfa => m_resultHfa;

        /// <summary>The tones measured so far (all of them once ended) and the frequency span they cover.</summary>
        public ProbePoint[] GetResult(out int? minFrequency, out int? maxFrequency)
        {
            var points = m_live;
            minFrequency = points?.Length > 0 ? points.Min(p => p.Frequency) : (int?)null;
            maxFrequency = points?.Length > 0 ? points.Max(p => p.Frequency) : (int?)null;
            return points;
        }
    }
}
