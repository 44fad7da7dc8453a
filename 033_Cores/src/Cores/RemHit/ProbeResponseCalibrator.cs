/*
 * Collects FFT spectra from every measurement of the FFT control while pink noise plays, and turns
 * them into per-side probe tube calibrations. Start clears the requested sides, sets the band
 * range, subscribes OnNewData and starts the FFT and the playback. OnNewData sums the spectra per
 * side, index 0 for Left and 1 for Right. After BlockCount spectra it checks the level of that
 * side and stores the result. End is reached from Stop, from a failure or from the last finished
 * side; it unsubscribes and stops the FFT and the playback once per run.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using Common.Interfaces.Core.Common;
using Common.Interfaces.Core.RemHit;
using Common.Interfaces.Enums;

namespace Cores.RemHit
{
    /// <summary>
    /// The probe tube (response) calibration of a REM device: with each probe tube at the
    /// reference microphone, the device plays pink noise and its FFT pipeline measures both; the
    /// response of a tube is the probe less the reference level per band, averaged over
    /// <see cref="BlockCount"/> spectra. A side whose probe stays below TargetLevel - Tolerance
    /// (a blocked or unplugged tube) fails the calibration.
    /// </summary>
    public class ProbeResponseCalibrator : IProbeResponseCalibrator
    {
        /// <summary>Spectra averaged per side.</summary>
        public const int BlockCount = 10;

        private readonly IFftControl m_fft;
        private readonly IPlaybackControl m_playback;
        /// <summary>
        /// Running per-band sums of the reference (Input) and probe (Output) levels for each side.
        /// A spectrum whose band count differs from the current sum replaces that sum.
        /// </summary>
        private readonly ProbePoint[][] m_sums = new ProbePoint[2][];
        /// <summary>
        /// Number of spectra summed so far per side. Once it reaches BlockCount that side is
        /// finished, and later spectra for it are ignored.
        /// </summary>
        private readonly int[] m_counts = new int[2];
        private readonly IProbeResponseCalibration[] m_calibrations = new IProbeResponseCalibration[2];
        private readonly GainPoint[][] m_probePoints = new GainPoint[2][];
        private TubeCalibratorState m_state;
        private bool m_isActive;
        /// <summary>1 while a run is being ended: both sides' threads may finish it at once.</summary>
        private int m_ending;

        /// <param name="playback">Plays the calibration signal; null when the device plays none.</param>
        public ProbeResponseCalibrator(IFftControl fft, IPlaybackControl playback)
        {
            m_fft = fft;
            m_playback = playback;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged([CallerMemberName] string name = null) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));

        public void Activate()
        {
            if (m_isActive) return;
            // IsActive follows the result of the FFT control's Activate, so a failed activation
            // leaves the calibrator inactive and Start refuses.
            m_isActive = m_fft.Activate();
            m_playback?.Activate();
            OnPropertyChanged(nameof(IsActive));
        }

        public void Deactivate()
        {
            Stop();
            m_isActive = false;
            OnPropertyChanged(nameof(IsActive));
        }

        public bool IsActive => m_isActive;

        public void Start(Earside earside = Earside.Both)
        {
            if (!Start(out var exception, earside)) throw exception;
        }

        public bool Start(out Exception exception, Earside earside = Earside.Both)
        {
            exception = null;
            // Refused while inactive or while a run is already calibrating.
            if (!m_isActive || m_state == TubeCalibratorState.Calibrating)
            {
                exception = new InvalidOperationException(Common.Localization.Properties.Resources.RemCoreCannotStart);
                return false;
            }
            Earside = earside;
            InvalidCalibration = Earside.None;
            // Only the requested sides are cleared, so Start(Left) keeps an earlier
            // RightCalibration.
            Clear(earside);
            m_fft.MinFrequency = MinFrequency;
            m_fft.MaxFrequency = MaxFrequency;
            m_fft.OctaveDivider = OctaveBands;
            // Subscribes to every measurement; End removes the same handler from each.
            foreach (var measurement in m_fft.Measurement)
                measurement.NewDataAvailable += OnNewData;
            // Reset before the state changes so that End can run once in this run.
            m_ending = 0;
            // Set before the FFT starts, so the first spectra already pass the state check in
            // OnNewData.
            State = TubeCalibratorState.Calibrating;
            m_fft.Start(earside);
            if (m_playback != null)
            {
                m_playback.SignalType = SignalType.PinkNoise;
                m_playback.IsPlaying = true;
            }
            return true;
        }

        /// <summary>Ends the measurement; a calibration still running is cancelled.</summary>
        public void Stop()
        {
            // Outside a run Stop does nothing, so Deactivate after a finished run only clears the
            // active flag.
            if (m_state != TubeCalibratorState.Calibrating) return;
            End(TubeCalibratorState.Cancelled);
        }

        private void End(TubeCalibratorState state)
        {
            // The first caller ends the run; stopping joins the other side's thread, which must not wait here.
            if (System.Threading.Interlocked.Exchange(ref m_ending, 1) == 1) return;
            foreach (var measurement in m_fft.Measurement)
                measurement.NewDataAvailable -= OnNewData;
            if (m_playback != null) m_playback.IsPlaying = false;
            m_fft.Stop();
            State = state;
        }

        private void OnNewData(Earside earside, ProbePoint[] points)
        {
            int index = (int)earside;
            // Spectra are dropped outside a run, for side values other than 0 or 1, for sides that
            // were not requested, and for a side that already has BlockCount spectra.
            if (m_state != TubeCalibratorState.Calibrating || index < 0 || index > 1 || !Earside.Includes(earside) || m_counts[index] >= BlockCount) return;
            var sum = m_sums[index];
            m_sums[index] = sum == null || sum.Length != points.Length
                ? points
                : sum.Zip(points, (s, p) => new ProbePoint(p.Frequency, s.Input + p.Input, s.Output + p.Output)).ToArray();
            // With BlockCount 10, only the tenth spectrum of a side goes on; the first nine only
            // add to the sum.
            if (++m_counts[index] < BlockCount) return;

            // Average probe level per band: ten spectra at 60 dB in one band sum to 600, giving
            // 60. It is stored before the check, so a failed side's levels stay available through
            // LeftProbePoints or RightProbePoints.
            var probe = m_sums[index].Select(p => new GainPoint(p.Frequency, p.Output / BlockCount)).ToArray();
            m_probePoints[index] = probe;
            // The mean over all bands is tested. With TargetLevel 65 and Tolerance 1, a mean of
            // 63.5 is below 64 and fails, and a spectrum with no bands fails too. A failure ends
            // the whole run, including the other side.
            if (probe.Length == 0 || probe.Average(p => p.Gain) < TargetLevel - Tolerance)
            {
                InvalidCalibration = earside;
                End(TubeCalibratorState.Failure);
                return;
            }
            m_calibrations[index] = new ProbeResponseCalibration
            {
                Time = DateTime.Now,
                Earside = earside,
                Points = m_sums[index].Select(p => new GainPoint(p.Frequency, (p.Output - p.Input) / BlockCount)).ToArray(),
            };
            OnPropertyChanged(index == 0 ? nameof(LeftCalibration) : nameof(RightCalibration));
            // Success comes once each of Left and Right that Earside includes has a calibration;
            // with Both, the first finished side waits for the other.
            if (new[] { Earside.Left, Earside.Right }.Where(side => Earside.Includes(side)).All(side => m_calibrations[(int)side] != null))
                End(TubeCalibratorState.Success);
        }

        public Earside Earside { get; private set; } = Earside.Both;

        public TubeCalibratorState State
        {
            get => m_state;
            private set
            {
                m_state = value;
                OnPropertyChanged();
            }
        }

        public Earside InvalidCalibration { get; private set; } = Earside.None;
        public IProbeResponseCalibration LeftCalibration => m_calibrations[0];
        public IProbeResponseCalibration RightCalibration => m_calibrations[1];
        public GainPoint[] LeftProbePoints => m_probePoints[0];
        public GainPoint[] RightProbePoints => m_probePoints[1];

        /// <summary>
        /// Indexes 0 and 1 are cast to Earside, and each is cleared only when earside includes it.
        /// </summary>
        public void Clear(Earside earside)
        {
            for (int index = 0; index < 2; index++)
            {
                if (!earside.Includes((Earside)index)) continue;
                m_sums[index] = null;
                m_counts[index] = 0;
                m_calibrations[index] = null;
                m_probePoints[index] = null;
            }
        }

        public int OctaveBands { get; set; } = 3;
        public int MinFrequency { get; set; } = 100;
        public int MaxFrequency { get; set; } = 10000;
        public double TargetLevel { get; set; }
        public double Tolerance { get; set; } = 1.0;

        private class ProbeResponseCalibration : IProbeResponseCalibration
        {
            public DateTime Time { get; set; }
            public Earside Earside { get; set; }
            public GainPoint[] Points { get; set; }
            /// <summary>
            /// The copy gets its own points array, so replacing entries in it leaves this
            /// calibration unchanged.
            /// </summary>
            public object Clone() => new ProbeResponseCalibration { Time = Time, Earside = Earside, Points = (GainPoint[])Points?.Clone() };
        }
    }
}
