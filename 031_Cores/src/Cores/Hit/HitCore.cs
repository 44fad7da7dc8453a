using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Common.Config.TestSettings.Common;
using Common.Interfaces.Core.Common;
using Common.Interfaces.Core.RemHit;
using Common.Interfaces.Enums;
using Common.Interfaces.Hardware;
using Common.Interfaces.Playlists;
using Cores.Core.RemHit;
using Seldavex.MvvmTools.Helpers.Implementations;

namespace Cores.Hit
{
    /// <summary>
    /// The HIT core: the REM/HIT measurement core with the HIT box's calibration and battery
    /// simulator (from the hardware device), the RMS stream of its FFT pipeline, a level regulator
    /// and the tone-sweep calibration. Without an FFT pipeline (no HIT box connected) it cannot start.
    /// </summary>
    public class HitCore : RemHitCore, IHitCore
    {
        private readonly List<GainPoint> m_sweepCalibration = new List<GainPoint>();
        private IRmsStreamMeasurement[] m_rmsStreams = new IRmsStreamMeasurement[0];
        private bool m_isSweeping;
        private ToneSteps m_sweepSteps;

        /// <param name="playlistManager">The module's playlists, which the speech and ISTS signals play.</param>
        public HitCore(MeasurementSettings measurementSettings, IPlaylistManager playlistManager = null)
            : base(0, measurementSettings, null, playlistManager)
        {
            CalibratorMeasurement = new[] { new CalibratorMeasurement(), new CalibratorMeasurement() };
            PropertyChanged += OnCorePropertyChanged;
            OnStableData += OnSweepData;
        }

        public IRemHitCore.IResult ResultData => GetResult(Earside.Left) ?? GetResult(Earside.Right);

        public IHitCalibration HitCalibration => Hardware?.Device?.GetInterface<IHitCalibration>();

        public IBatterySimulator BatterySimulator => Hardware?.Device?.GetInterface<IBatterySimulator>();

        public int? StartSweepFrequency { get; set; }

        public event RmsStreamDataDelegate OnRmsStreamData;

        /// <summary>
        /// Calibrator inputs of the left and right side.
        /// </summary>
        public CalibratorMeasurement[] CalibratorMeasurement { get; }

        public IList<GainPoint> SweepCalibration => m_sweepCalibration;

        /// <summary>
        /// Steps a tone from StartSweepFrequency up to maxFrequency, a 1/OctaveBands octave a step;
        /// the stable measurement after each step adds the gain in the tone's band, and the sweep
        /// stops after maxFrequency.
        /// </summary>
        public void StartSweepCalibration(int maxFrequency = 12500)
        {
            m_sweepCalibration.Clear();
            MaxFrequency = maxFrequency;
            m_sweepSteps = new ToneSteps(StartSweepFrequency ?? TestSignal.Frequency, maxFrequency, OctaveBands ?? MeasurementSettings.OctaveBands);
            TestSignal.SignalType = SignalType.Tone;
            TestSignal.Frequency = m_sweepSteps.Frequencies[0];
            Start(true, Earside.Both);
            m_isSweeping = true;
        }

        private void OnSweepData(Earside earside, ProbePoint[] points)
        {
            int step = m_sweepCalibration.Count;
            if (!m_isSweeping || points.Length == 0 || !m_sweepSteps.Read(this, earside, points, step, out double input, out double output))
            {
                return;
            }
            m_sweepCalibration.Add(new GainPoint(m_sweepSteps.Frequencies[step], output - input));
            if (m_sweepCalibration.Count == m_sweepSteps.Frequencies.Count)
            {
                Stop(Earside.Both);
                return;
            }
            TestSignal.Frequency = m_sweepSteps.Frequencies[m_sweepCalibration.Count];
            m_sweepSteps.Stepped();
            Reset();
        }

        private void OnCorePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case nameof(IsRunning):
                    m_isSweeping &= IsRunning;
                    break;
                case nameof(IsActive):
                case nameof(Hardware):
                    // The FFT pipeline is taken from the device on activation and hardware change.
                    foreach (var stream in m_rmsStreams)
                    {
                        stream.NewRmsDataAvailable -= RaiseRmsStreamData;
                    }
                    m_rmsStreams = FftControl?.RmsStreamMeasurement ?? new IRmsStreamMeasurement[0];
                    foreach (var stream in m_rmsStreams)
                    {
                        stream.NewRmsDataAvailable += RaiseRmsStreamData;
                    }
                    break;
            }
        }

        private void RaiseRmsStreamData(Earside earside, StreamRmsPoint[] points) => OnRmsStreamData?.Invoke(earside, points);
    }
}
