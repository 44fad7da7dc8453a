/*
 * Activate subscribes to the core's data events. Start then builds flat equalizer points, applies
 * them and starts the core on the probe side. From there each stable-data event drives one round:
 * the measurement is stored, compared with the band average, folded into the gains and reapplied.
 * The loop ends when Finish is called or Stop ends it early. Results go into the SpeakerSide data
 * of SpeakerCalibration. Calling Start without Activate leaves the state at Calibrating, because
 * no data is handled.
 */
using System;
using System.Linq;
using Common.Interfaces.Core.Common;
using Common.Interfaces.Core.RemHit;
using Common.Interfaces.Enums;
using Seldavex.MvvmTools.Collections;
using Seldavex.MvvmTools.Helpers.Implementations;

namespace Cores.Core.RemHit
{
    /// <summary>
    /// Calibrates a free-field speaker with the core's probe microphone: plays the test signal at the
    /// core's level and, on each stable measurement of the probe side made with the equalizer last
    /// applied (once the core's latency has passed), adds each band's deviation from its target, the
    /// bands' mean (a flat response), to the equalizer points (1/n octave bands between the minimum
    /// and maximum frequency) until all are within the tolerance. In SpeakerResponse mode the first
    /// stable measurement is kept as the speaker's response, without equalizing. The result goes to
    /// the speaker side's data in <see cref="SpeakerCalibration"/>.
    /// </summary>
    public class SpeakerCalibrator : PropertyChangeHelper
    {
        public enum CalibratorMode
        {
            Standard,
            SpeakerResponse
        }

        public enum CalibratorState
        {
            Idle,
            Calibrating,
            Success,
            Failure,
            Cancelled
        }

        /// <summary>
        /// This is the number of out-of-tolerance rounds after which the calibration gives up with
        /// Failure.
        /// </summary>
        private const int c_maxIterations = 10;

        private readonly IRemHitCore m_core;
        private readonly CalibratorMode m_mode;
        private readonly int m_minFrequency;
        private readonly int m_maxFrequency;
        private readonly int m_octaveBands;
        private Earside m_speakerSide = Earside.Left;
        private Earside m_probeSide = Earside.Left;
        private CalibratorState m_state;
        private bool m_isCalibrated;
        private bool m_isActive;
        private int m_iteration;
        /// <summary>
        /// This holds the time of the last ApplyEqualizer call. Measurements that arrive sooner
        /// than the core's TotalLatency after it are skipped.
        /// </summary>
        private DateTime m_appliedAt;

        public SpeakerCalibrator(IRemHitCore core, CalibratorMode mode, int minFrequency, int maxFrequency, int octaveBands)
        {
            m_core = core;
            m_mode = mode;
            // Zero or negative arguments fall back to 125 Hz, 8000 Hz and third-octave bands.
            m_minFrequency = minFrequency > 0 ? minFrequency : 125;
            m_maxFrequency = maxFrequency > 0 ? maxFrequency : 8000;
            m_octaveBands = octaveBands > 0 ? octaveBands : 3;
        }

        public event NewDataPointsDelegate OnImmediateData;
        public event NewDataPointsDelegate OnStableData;

        /// <summary>Largest deviation [dB] of a point from flat that counts as calibrated.</summary>
        public double ErrorTolerance { get; set; } = 1.0;

        public CalibratorMode Mode => m_mode;
        public SpeakerCalibration SpeakerCalibration { get; } = new SpeakerCalibration();
        public ObservableCollection<EqPoint> EqualizerPoints { get; } = new ObservableCollection<EqPoint>();

        public Earside SpeakerSide { get => m_speakerSide; set => SetProperty(value, ref m_speakerSide); }
        public Earside ProbeSide { get => m_probeSide; set => SetProperty(value, ref m_probeSide); }
        public CalibratorState State { get => m_state; private set => SetProperty(value, ref m_state); }
        public bool IsCalibrating => m_state == CalibratorState.Calibrating;
        public bool IsCalibrated { get => m_isCalibrated; private set => SetProperty(value, ref m_isCalibrated); }

        public void Activate()
        {
            if (m_isActive) return;
            m_isActive = true;
            m_core.OnImmediateData += OnCoreImmediateData;
            m_core.OnStableData += OnCoreStableData;
        }

        public void Deactivate()
        {
            if (!m_isActive) return;
            Stop(false);
            m_core.OnImmediateData -= OnCoreImmediateData;
            m_core.OnStableData -= OnCoreStableData;
            m_isActive = false;
        }

        /// <summary>Starts from a flat equalizer; throws when the core cannot start.</summary>
        public void Start()
        {
            EqualizerPoints.Clear();
            // Each step multiplies by 2^(1/n), and the 1.01 margin keeps the maximum despite
            // floating-point drift. With the defaults the step is about 1.26, giving 125, 157,
            // 198, 250 and so on up to 8000, which makes 19 points.
            for (double f = m_minFrequency; f <= m_maxFrequency * 1.01; f *= Math.Pow(2.0, 1.0 / m_octaveBands))
                EqualizerPoints.Add(new EqPoint { Frequency = (int)Math.Round(f), Gain = 0.0 });
            m_iteration = 0;
            IsCalibrated = false;
            ApplyEqualizer();
            // The state becomes Calibrating only after the core has started, so a throwing core
            // leaves the state unchanged.
            m_core.Start(false, m_probeSide);
            SetState(CalibratorState.Calibrating);
        }

        /// <summary>Stops; a calibration that did not finish counts as cancelled.</summary>
        public void Stop(bool accept)
        {
            if (m_core.IsRunning) m_core.Stop();
            // Only a running calibration changes state here. IsCalibrated is not touched, and the
            // side data keeps the equalizer that was last applied.
            if (m_state == CalibratorState.Calibrating) SetState(accept ? CalibratorState.Success : CalibratorState.Cancelled);
        }

        private void SetState(CalibratorState state)
        {
            State = state;
            // IsCalibrating is derived from the state, so its change is raised by hand.
            OnPropertyChanged(nameof(IsCalibrating));
        }

        private void OnCoreImmediateData(Earside earside, ProbePoint[] points)
        {
            if (m_state == CalibratorState.Calibrating && earside == m_probeSide) OnImmediateData?.Invoke(earside, points);
        }

        private void OnCoreStableData(Earside earside, ProbePoint[] points)
        {
            if (m_state != CalibratorState.Calibrating || earside != m_probeSide || points == null || points.Length == 0) return;
            // Every stable probe-side measurement is forwarded, including ones the latency check
            // then skips.
            OnStableData?.Invoke(earside, points);
            // This skips measurements that could still reflect the equalizer from before the last
            // change.
            if ((DateTime.Now - m_appliedAt).TotalMilliseconds < m_core.TotalLatency) return;
            double level = m_core.Level;
            var data = GetSideData();
            // The response is stored relative to the core's level; for example, an output of 65 dB
            // at level 70 becomes -5 dB. It is overwritten on every accepted measurement in both
            // modes.
            data.ResultPoints = points.Select(p => new GainPoint(p.Frequency, p.Output - level)).ToArray();
            if (m_mode == CalibratorMode.SpeakerResponse)
            {
                // In this mode the equalizer points are still the flat ones from Start, so those
                // are stored beside the response.
                Finish(true);
                return;
            }
            var bands = EqualizerPoints.Select(e => RemHitCore.Nearest(points, p => p.Frequency, e.Frequency).Output).ToArray();
            double target = bands.Average();
            bool withinTolerance = true;
            for (int i = 0; i < EqualizerPoints.Count; i++)
            {
                var eqPoint = EqualizerPoints[i];
                // For example, bands of 70, 72 and 68 dB average 70, which gives deviations of 0,
                // -2 and +2. With a tolerance of 1, the gains move to 0, -2 and +2 and another
                // round follows.
                double deviation = target - bands[i];
                if (Math.Abs(deviation) > ErrorTolerance) withinTolerance = false;
                EqualizerPoints[i] = new EqPoint { Frequency = eqPoint.Frequency, Gain = eqPoint.Gain + deviation };
            }
            if (withinTolerance)
            {
                Finish(true);
                return;
            }
            // The counter rises only on failing rounds. The tenth failing round ends with Failure
            // and does not apply its new gains.
            if (++m_iteration >= c_maxIterations)
            {
                Finish(false);
                return;
            }
            ApplyEqualizer();
        }

        private void Finish(bool success)
        {
            m_core.Stop();
            // Only success stores the final gains. On failure, the side data keeps the gains of
            // the last applied round.
            if (success) GetSideData().CalibrationPoints = EqualizerPoints.Select(p => new EqPoint { Frequency = p.Frequency, Gain = p.Gain }).ToArray();
            SetState(success ? CalibratorState.Success : CalibratorState.Failure);
            IsCalibrated = success;
        }

        private SpeakerCalibrationData GetSideData()
        {
            // The side's data is created on first use. A side holding another
            // ISpeakerCalibrationData implementation is replaced by a new SpeakerCalibrationData.
            if (m_speakerSide == Earside.Right)
                return (SpeakerCalibrationData)(SpeakerCalibration.RightCalibration as SpeakerCalibrationData ?? (SpeakerCalibration.RightCalibration = new SpeakerCalibrationData()));
            return (SpeakerCalibrationData)(SpeakerCalibration.LeftCalibration as SpeakerCalibrationData ?? (SpeakerCalibration.LeftCalibration = new SpeakerCalibrationData()));
        }

        private void ApplyEqualizer()
        {
            GetSideData().CalibrationPoints = EqualizerPoints.Select(p => new EqPoint { Frequency = p.Frequency, Gain = p.Gain }).ToArray();
            // The whole calibration, with both sides, goes to the core's test signal when there is
            // one. The timestamp is set either way.
            m_core.TestSignal?.SetSpeakerCalibration(SpeakerCalibration);
            m_appliedAt = DateTime.Now;
        }
    }
}
