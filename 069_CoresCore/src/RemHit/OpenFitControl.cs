using System.Linq;
using Common.Interfaces.Core.Common;
using Common.Interfaces.Core.RemHit;
using Common.Interfaces.Enums;
using Seldavex.MvvmTools.Helpers.Implementations;

namespace Cores.Core.RemHit
{
    /// <summary>
    /// Open-fit precalibration of the REM/HIT core. A run of the core while the control is active
    /// and not calibrated (or asked to recalibrate), with the hearing aid off, calibrates it: at the
    /// run's end each ear's result gives the reference microphone's response to the signal's level
    /// per band, and the signal level is kept against the regulator's target. Calibrated and active,
    /// the points of the core's runs take their input from that response at the signal's level (the
    /// open fit's own sound at the reference microphone is left out), and SetSignalLevel plays the
    /// level that reached the target in calibration, moved with the target.
    /// </summary>
    public class OpenFitControl : PropertyChangeHelper, IOpenFitControl
    {
        private readonly IRemHitCore m_core;
        private readonly GainPoint[][] m_responses = new GainPoint[2][];
        /// <summary>Signal level less the regulator's target when calibrated; null before.</summary>
        private double? m_levelOffset;
        private bool m_isActive;
        private bool m_isCalibrating;

        public OpenFitControl(IRemHitCore core)
        {
            m_core = core;
        }

        public ILevelRegulator LevelRegulator { private get; set; }
        public ITestSignal TestSignal { private get; set; }

        /// <summary>The level the regulator regulates to: its target, else the core's level.</summary>
        private double TargetLevel => double.IsNaN(LevelRegulator?.TargetLevel ?? double.NaN) ? m_core.Level : LevelRegulator.TargetLevel;

        public void Calibrate(Earside earside, ProbePoint[] points)
        {
            m_responses[earside.Index()] = points.Select(p => new GainPoint(p.Frequency, p.Input - TestSignal.Level)).ToArray();
            m_levelOffset = TestSignal.Level - TargetLevel;
            OnPropertyChanged(nameof(IsCalibrated));
        }

        public void Process(Earside earside, ProbePoint[] points)
        {
            var response = m_responses[earside.Index()];
            if (response == null) return;
            for (int i = 0; i < points.Length; i++)
            {
                int band = System.Array.FindIndex(response, r => r.Frequency == points[i].Frequency);
                if (band >= 0) points[i].Input = TestSignal.Level + response[band].Gain;
            }
        }

        public bool SetSignalLevel()
        {
            if (m_levelOffset == null) return false;
            TestSignal.Level = TargetLevel + m_levelOffset.Value;
            return true;
        }

        public bool IsActive { get => m_isActive; set => SetProperty(value, ref m_isActive); }
        public bool IsCalibrated => m_responses.Any(r => r != null);

        public bool IsEarsideCalibrated(Earside? earside) =>
            earside == null ? IsCalibrated
            : (earside.Value.IsSingleSide() ? new[] { earside.Value } : new[] { Earside.Left, Earside.Right }).All(e => m_responses[e.Index()] != null);

        public void ClearCalibration()
        {
            m_responses[0] = m_responses[1] = null;
            m_levelOffset = null;
            OnPropertyChanged(nameof(IsCalibrated));
        }

        public bool IsCalibrating { get => m_isCalibrating; private set => SetProperty(value, ref m_isCalibrating); }
        public bool Recalibrate { get; set; }

        public void ClearAll()
        {
            ClearCalibration();
            Recalibrate = false;
            IsActive = false;
        }

        /// <summary>A run of the core started: active and not calibrated (or asked to again), it calibrates.</summary>
        internal void OnStarted()
        {
            if (!m_isActive || IsCalibrated && !Recalibrate) return;
            Recalibrate = false;
            IsCalibrating = true;
        }

        /// <summary>A run of the core ended: calibrating, each ear's result calibrates the ear.</summary>
        internal void OnStopped()
        {
            if (!m_isCalibrating) return;
            foreach (var earside in new[] { Earside.Left, Earside.Right })
            {
                var points = m_core.ActiveRunningEarside.Includes(earside) ? m_core.GetResult(earside)?.Points : null;
                if (points != null) Calibrate(earside, points);
            }
            IsCalibrating = false;
        }
    }
}
