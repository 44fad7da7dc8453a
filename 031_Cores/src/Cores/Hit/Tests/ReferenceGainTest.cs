/*
 * Plays a tone at the reference level of 60 and cycles through its frequencies, one step per RMS
 * event once the level regulator has settled. For each frequency it keeps the probe RMS and the
 * signal level reached. When it returns to that frequency it restores that level, so regulation
 * starts close to the target. After every full cycle, Gain is set to the mean probe RMS minus 60.
 * Only when AutoStop is set and Gain is within 3 dB of TargetGain does the test stop and keep its
 * result.
 */
using Common.Interfaces.Core.Common;
using Common.Interfaces.Core.Hit;
using Common.Interfaces.Core.RemHit;
using Common.Interfaces.Enums;
using Common.Interfaces.Hardware;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Cores.Hit.Tests
{
    /// <summary>
    /// Cycles through its frequencies (the HFA ones unless given) and sets Gain to the mean probe
    /// level minus the 60 reference level.
    /// </summary>
    internal class ReferenceGainTest : BaseHitTest, IReferenceGainTest
    {
        #region Private Data Members & Constants

        const int c_RefLevel = 60;

        double? m_gain;

        int[] m_freqs;
        double[] m_gains;
        double?[] m_levels;
        int m_index;

        #endregion

        #region Constructor

        public ReferenceGainTest(HitControl hitControl) : base(hitControl)
        {
        }

        #endregion

        #region Protected methods

        protected override void Start(bool autoStop)
        {
            var freqs = (Frequencies ?? HitControl.HearingAid.HfaFrequencies).ToArray();
            // An empty list leaves the test unstarted.
            if (freqs.Length == 0) return;
            m_freqs = freqs;
            m_gains = new double[m_freqs.Length];
            m_levels = new double?[m_freqs.Length];
            m_index = 0;
            Gain = null;

            HitCore.OnRms -= OnRms;
            HitCore.OnRms += OnRms;

            HitCore.TestSignal.SignalType = Common.Interfaces.Enums.SignalType.Tone;
            HitCore.TestSignal.Frequency = m_freqs[0];
            HitCore.Level = c_RefLevel;

            base.Start(false);
        }

        protected override void Stop(bool saveResult)
        {
            base.Stop(saveResult);
            HitCore.OnRms -= OnRms;
            m_gains = null;
            m_freqs = null;
        }

        /// <summary>Only a gain that auto stop found at the target is the result.</summary>
        protected override bool ProcessResult() => IsTargetReached;

        /// <summary>
        /// The target is reached when Gain is within 3 dB of TargetGain. For example, a TargetGain
        /// of 23 accepts Gain from 20 to 26.
        /// </summary>
        private bool IsTargetReached => AutoStop && (TargetGain != null) && (Gain != null) && Math.Abs(Gain.Value - TargetGain.Value) <= 3;

        #endregion

        #region Callbacks

        private void OnRms(Earside earside, double refRms, double probeRms)
        {
            // Readings taken before the regulator settles are ignored, so each stored value
            // reflects the 60 target.
            if (!HitCore.LevelRegulator.IsLevelReached)
                return;

            m_levels[m_index] = HitCore.TestSignal.Level;
            m_gains[m_index] = probeRms;
            if (m_index == m_freqs.Length - 1)
            {
                // Gain is computed only when the last index has just been filled. For example,
                // probe RMS values 80, 82 and 84 give 82 - 60 = 22.
                Gain = m_gains.Sum() / (m_gains.Length) - c_RefLevel;
                // With AutoStop, the test ends with its result once Gain is within 3 dB of
                // TargetGain; otherwise it keeps cycling.
                if (IsTargetReached)
                {
                    Stop(true);
                    return;
                }
            }

            // The index wraps, so with 3 frequencies index 2 goes back to 0 and measuring
            // continues.
            m_index = ++m_index % m_freqs.Length;
            HitCore.TestSignal.Frequency = m_freqs[m_index];
            if (m_levels[m_index] != null)
                HitCore.TestSignal.Level = (double)m_levels[m_index];
            // The regulator is reset for the new frequency, so the next reading waits for it to
            // settle again.
            HitCore.LevelRegulator.Reset();
            HitCore.LevelRegulator.SkipCycle(1);
        }

        #endregion

        #region Public properties

        /// <summary>
        /// This is false when FogHfa or TargetGain is null; otherwise it is true when FogHfa
        /// already meets TargetGain.
        /// </summary>
        public bool CanSkip =>
            (HitControl.FogHfa != null) && (TargetGain != null) && ((double)HitControl.FogHfa >= (double)TargetGain);

        public bool AutoStop { get; set; }

        public IList<int> Frequencies { get; set; }

        public double? Gain
        {
            get => m_gain;
            private set => SetProperty(value, ref m_gain, nameof(Gain));
        }

        /// <summary>
        /// For example, Ospl90Hfa 100 gives 100 - 17 - 60 = 23. A null Ospl90Hfa makes it null.
        /// </summary>
        public double? TargetGain => HitControl.Ospl90Hfa - 17 - c_RefLevel;

        #endregion

    }
}
