using System;
using System.Linq;
using Common.Interfaces.Core.Common;
using Common.Interfaces.Core.Rem;
using Common.Interfaces.Enums;
using Seldavex.MvvmTools.Helpers.Implementations;

namespace Cores.RemProbeGuide
{
    /// <summary>
    /// Guides the placement of the probe tube: while it runs, the REM core plays a broadband signal on
    /// one ear and the guide finds the quarter-wave notch of the probe response (the sound reflected
    /// by the eardrum cancels at the frequency whose quarter wavelength is the tube tip's distance to
    /// the eardrum). Distance is that distance in mm, WithinRange tells whether the tip is close enough.
    /// </summary>
    public class RemProbeGuide : PropertyChangeHelper
    {
        /// <summary>Speed of sound in the ear canal, in mm/s.</summary>
        private const double SpeedOfSound = 343000;
        /// <summary>The frequencies searched for the notch, in Hz.</summary>
        private const int MinFrequency = 2000;
        private const int MaxFrequency = 12500;

        private readonly IRemCore m_remCore;
        private bool m_isActive;
        private bool m_isRunning;
        private Earside m_earside = Earside.Left;
        private double? m_distance;

        public RemProbeGuide(IRemCore remCore)
        {
            m_remCore = remCore;
        }

        /// <summary>The distances the notch search can give (mm): from the highest to the lowest frequency searched.</summary>
        public (double, double) DistanceRange => (ToDistance(MaxFrequency), ToDistance(MinFrequency));

        /// <summary>The largest distance (mm) at which the tip counts as placed: a notch at 8.6 kHz or above
        /// leaves the response undisturbed up to the 6 kHz band.</summary>
        public double ValidDistance => 10;

        public bool IsActive
        {
            get => m_isActive;
            private set => SetProperty(value, ref m_isActive);
        }

        public bool IsRunning
        {
            get => m_isRunning;
            private set => SetProperty(value, ref m_isRunning);
        }

        public Earside Earside
        {
            get => m_earside;
            private set => SetProperty(value, ref m_earside);
        }

        /// <summary>The tube tip's distance to the eardrum (mm) from the last frame; null before the first.</summary>
        public double? Distance
        {
            get => m_distance;
            private set
            {
                if (SetProperty(value, ref m_distance))
                    OnPropertyChanged(nameof(WithinRange));
            }
        }

        public bool WithinRange => Distance <= ValidDistance;

        public void Activate()
        {
            if (IsActive) return;
            m_remCore.OnImmediateData += OnImmediateData;
            IsActive = true;
        }

        public void Deactivate()
        {
            if (!IsActive) return;
            Stop();
            m_remCore.OnImmediateData -= OnImmediateData;
            IsActive = false;
        }

        /// <summary>Starts the broadband signal and the measurement on the ear; the core runs until Stop.</summary>
        public void Start(Earside earside)
        {
            Stop();
            Earside = earside;
            Distance = null;
            m_remCore.TestSignal.SignalType = SignalType.PinkNoise;
            m_remCore.ProcessImmediateData = true;
            if (!m_remCore.Start(out var exception, false, earside))
                throw exception ?? new InvalidOperationException(Common.Localization.Properties.Resources.RemCoreCannotStart);
            IsRunning = true;
        }

        public void Stop()
        {
            if (!IsRunning) return;
            m_remCore.Stop();
            IsRunning = false;
        }

        private void OnImmediateData(Earside earside, ProbePoint[] points)
        {
            if (!IsRunning || earside != Earside || points == null) return;
            var band = points.Where(p => p.Frequency >= MinFrequency && p.Frequency <= MaxFrequency).ToArray();
            if (band.Length == 0) return;
            // The notch is where the probe picks up least of the reference level.
            var notch = band.OrderBy(p => p.Gain).First();
            Distance = ToDistance(notch.Frequency);
        }

        private static double ToDistance(double frequency) => SpeedOfSound / (4 * frequency);
    }
}
