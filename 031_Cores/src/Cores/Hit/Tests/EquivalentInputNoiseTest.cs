using Common.Interfaces.Core.Common;
using Common.Interfaces.Core.Hit;
using Common.Interfaces.Enums;

namespace Cores.Hit.Tests
{
    /// <summary>
    /// Equivalent input noise of the hearing aid: the core measures the aid's HFA gain with a
    /// broadband signal at 50 dB, then its output with the signal off; the noise's HFA level less
    /// that gain is the noise referred to the input.
    /// </summary>
    internal class EquivalentInputNoiseTest : BaseFrequencyTest, IEquivalentInputNoiseTest
    {
        const int c_Level = 50;

        double? m_hfa50;
        double? m_noiseHfa;
        int? m_octaveBands;

        public EquivalentInputNoiseTest(HitControl hitControl) : base(hitControl)
        {
        }

        public double? ResultEin => m_noiseHfa - m_hfa50;

        public double? ResultHfa50 => m_hfa50;

        /// <summary>The HFA level of the aid's output with the signal off.</summary>
        public double? ResultHfa => m_noiseHfa;

        protected override double? DefaultLevel => c_Level;

        protected override HitSignalType? DefaultSignalType => HitSignalType.BbnAnsi;

        protected override void Start(bool autoStop)
        {
            if (IsRunning) return;
            m_hfa50 = m_noiseHfa = null;
            base.Start(true);
        }

        /// <summary>The gain measurement ended: the signal is turned off and the noise measured.</summary>
        protected override void Stop(bool saveResult)
        {
            if (saveResult && IsRunning && m_hfa50 == null)
            {
                m_hfa50 = CalcHfa(ResultData, ProbePoint.Type.Gain);
                if (m_hfa50 != null)
                {
                    // The regulator would raise the silent signal: the noise is measured with it off,
                    // in third-octave bands whatever the resolution (a finer band holds less of the noise).
                    HitCore.IsLevelRegulatorDisabled = true;
                    HitCore.TestSignal.SignalType = Common.Interfaces.Enums.SignalType.Silent;
                    m_octaveBands = HitCore.OctaveBands;
                    HitCore.OctaveBands = 3;
                    TestProgress = 0.5;
                    HitCore.Start(true);
                    return;
                }
            }
            base.Stop(saveResult);
        }

        /// <summary>When the test ends after its noise run, the bands, signal and regulator that run changed are given back.</summary>
        protected override void OnStop()
        {
            base.OnStop();
            if (m_hfa50 == null) return;
            HitCore.OctaveBands = m_octaveBands;
            HitCore.TestSignal.SignalType = (Common.Interfaces.Enums.SignalType)SignalType;
            HitCore.IsLevelRegulatorDisabled = null;
        }

        protected override bool ProcessResult()
        {
            m_noiseHfa = m_hfa50 == null ? null : CalcHfa(ResultData);
            return ResultEin != null;
        }
    }
}
