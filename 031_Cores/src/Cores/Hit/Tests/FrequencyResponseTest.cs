using System.Linq;
using Common.Interfaces.Core.Common;
using Common.Interfaces.Core.Hit;

namespace Cores.Hit.Tests
{
    /// <summary>
    /// Frequency response of the hearing aid (also OSPL90 and full-on gain, at their levels): the
    /// core measures probe and reference over frequency, live points go out while running and
    /// the stable result is kept with its HFA average.
    /// </summary>
    internal class FrequencyResponseTest : BaseFrequencyTest, IFrequencyResponseTest
    {
        private ProbePoint[] m_live;
        private double? m_resultHfa;

        public FrequencyResponseTest(HitControl hitControl) : base(hitControl)
        {
        }

        protected override void OnStart()
        {
            m_live = null;
            base.OnStart();
        }

        protected override void ProcessLiveData(ProbePoint[] points)
        {
            m_live = points;
            base.ProcessLiveData(points);
        }

        /// <summary>The core's result is kept as the test's result; none (no points) means none saved.</summary>
        protected override bool ProcessResult()
        {
            m_resultHfa = CalcHfa(ResultData);
            return ResultData?.Length > 0;
        }

        public double? ResultHfa => m_resultHfa;

        /// <summary>The latest live points (the result once stopped) and the frequency span they cover.</summary>
        public ProbePoint[] GetResult(out int? minFrequency, out int? maxFrequency)
        {
            var points = IsRunning ? m_live : ResultData ?? m_live;
            minFrequency = points?.Length > 0 ? points.Min(p => p.Frequency) : (int?)null;
            maxFrequency = points?.Length > 0 ? points.Max(p => p.Frequency) : (int?)null;
            return points;
        }
    }
}
