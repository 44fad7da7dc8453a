using System.Collections.Generic;
using System.Linq;
using System.Windows.Threading;
using Common.Config.TestSettings.Hit;
using Common.Interfaces.Core.Hit;
using Common.Interfaces.Hardware;
using Common.Interfaces.Playlists;
using Cores.Hit.Tests;

namespace Cores.Hit
{
    /// <summary>
    /// Owns the HIT tests, the hearing aid under test and the HIT core they measure with.
    /// </summary>
    public class HitControl
    {
        private readonly List<BaseHitTest> m_tests;
        private IHitCore m_hitCore;

        public HitControl(HitSettings hitSettings, IPlaylistManager playlistManager = null)
        {
            HitSettings = hitSettings;
            HearingAid = new HitHearingAid();
            m_tests = new List<BaseHitTest>
                      {
                          new AttackReleaseTest(this),
                          new InputOutputTest(this),
                          new ReferenceGainTest(this),
                          new FrequencyResponseTest(this),
                          new HarmonicDistortionTest(this),
                          new EquivalentInputNoiseTest(this)
                      };
            HitCoreInt = new HitCore(hitSettings.MeasurementSettings, playlistManager);
        }

        public HitSettings HitSettings { get; }

        public IHitHearingAid HearingAid { get; set; }

        /// <summary>
        /// HFA of the full-on gain and of the OSPL90 curve, null until measured.
        /// </summary>
        public double? FogHfa { get; set; }

        public double? Ospl90Hfa { get; set; }

        public IHitCore HitCore => m_hitCore;

        /// <summary>
        /// The core the tests measure with; each test is handed the new core.
        /// </summary>
        internal IHitCore HitCoreInt
        {
            get => m_hitCore;
            set
            {
                m_hitCore = value;
                foreach (var test in m_tests)
                {
                    test.HitCore = value;
                }
            }
        }

        public IHardware Hardware
        {
            get => m_hitCore.Hardware;
            set => m_hitCore.Hardware = value;
        }

        public Dispatcher Dispatcher
        {
            set => m_hitCore.Dispatcher = value;
        }

        /// <summary>The core and its test signal, as the REM module activates its own.</summary>
        public void Activate()
        {
            m_hitCore.Activate();
            m_hitCore.TestSignal.Activate();
        }

        public void Deactivate()
        {
            m_hitCore.TestSignal.Deactivate();
            m_hitCore.Deactivate();
        }

        /// <summary>
        /// Returns the test of type T held by this control.
        /// </summary>
        public T GetTest<T>() where T : IHitTest
        {
            return m_tests.OfType<T>().FirstOrDefault();
        }
    }
}
