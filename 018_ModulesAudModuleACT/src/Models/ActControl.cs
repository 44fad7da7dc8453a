using System;
using System.Collections.Generic;
using System.Linq;
using System.Resources;
using System.Windows;
using System.Windows.Threading;
using Common.Data.Aud.ACT;
using Common.Interfaces.Core.Common;
using Common.SelviTixUiElements.Module.ViewModels.Aud.ACT;
using Modules.AudModule.ACT.ViewModels;
using Seldavex.MvvmTools.Helpers.Implementations;

namespace Modules.AudModule.ACT.Models
{
    /// <summary>
    /// The ACT procedure: stimuli of the carrier with the sideband at a contrast level (-4 to 16 dB),
    /// the level moving down after each heard stimulus and up after each missed one (2 dB steps until
    /// the first reversal, then 1 dB), until eight reversals or forty stimuli. Each answer is a point of
    /// the test's ACT curve; the score is the 50% point of the logistic S-curve fitted to the answers.
    /// </summary>
    public class ActControl : PropertyChangeHelper, IActTestViewModel
    {
        public const int MinContrastLevel = -4;
        public const int MaxContrastLevel = 16;
        private const int StartContrastLevel = MaxContrastLevel;
        private const int Reversals = 8;
        private const int MaxStimuli = 40;

        private readonly ActTestViewModel m_testViewModel;
        private readonly ActSignal m_signal;
        private readonly DispatcherTimer m_stimulusTimer;
        private readonly List<ActDataPoint> m_responses = new List<ActDataPoint>();
        private int m_contrastLevel = StartContrastLevel;
        private double? m_actScore;
        private bool m_isStarted;
        private bool m_isStimulating;
        private bool m_isStimulusPlaying;
        private int m_step;
        private int m_reversals;
        private bool? m_lastHeard;

        public ActControl(ActTestViewModel testViewModel)
        {
            m_testViewModel = testViewModel;
            m_signal = new ActSignal(ReadSound());
            m_stimulusTimer = new DispatcherTimer { Interval = m_signal.Duration };
            m_stimulusTimer.Tick += (s, e) => EndStimulus();
        }

        /// <summary>
        /// The stream both channels play; none without the stimulus sound.
        /// </summary>
        public IExternalAudioStream ExternalSignal => m_signal.IsValid ? m_signal : null;

        /// <summary>
        /// False without the stimulus sound: the test can't start.
        /// </summary>
        public bool IsValid => m_signal.IsValid;

        public int ContrastLevel
        {
            get => m_contrastLevel;
            set => SetProperty(Math.Max(MinContrastLevel, Math.Min(MaxContrastLevel, value)), ref m_contrastLevel);
        }

        public double? ActScore
        {
            get => m_actScore;
            private set => SetProperty(value, ref m_actScore);
        }

        public bool IsStarted
        {
            get => m_isStarted;
            private set => SetProperty(value, ref m_isStarted);
        }

        /// <summary>
        /// True while a stimulus or a demo is presented.
        /// </summary>
        public bool IsStimulating
        {
            get => m_isStimulating;
            private set => SetProperty(value, ref m_isStimulating);
        }

        /// <summary>
        /// True while a test stimulus plays; its end opens the response window.
        /// </summary>
        public bool IsStimulusPlaying
        {
            get => m_isStimulusPlaying;
            private set => SetProperty(value, ref m_isStimulusPlaying);
        }

        public void Activate()
        {
            m_signal.Reset();
        }

        public void Deactivate()
        {
            StopTest();
            Stimulate(false);
        }

        /// <summary>
        /// Starts a run at the top contrast level with a new score.
        /// </summary>
        public void StartTest()
        {
            m_responses.Clear();
            m_step = 2;
            m_reversals = 0;
            m_lastHeard = null;
            ContrastLevel = StartContrastLevel;
            ActScore = null;
            if (m_testViewModel.ActCurveData == null && m_testViewModel.DataSet != null)
                m_testViewModel.ActCurveData = m_testViewModel.DataSet.CreateCurve();
            IsStarted = true;
        }

        public void StopTest()
        {
            if (!IsStarted)
                return;
            IsStarted = false;
            Stimulate(false);
            UpdateScore();
        }

        /// <summary>
        /// The stream plays the carrier; with noise set the sideband is added at the contrast level
        /// (the current one unless given). With speech set it stays until the next call (demo);
        /// otherwise it is one test stimulus, one pass through the sound.
        /// </summary>
        public void Stimulate(bool noise, int? contrastLevel = null, bool speech = false)
        {
            m_stimulusTimer.Stop();
            m_signal.Reset();
            m_signal.Present(noise ? contrastLevel ?? ContrastLevel : (int?)null);
            IsStimulating = noise;
            IsStimulusPlaying = noise && !speech;
            if (IsStimulusPlaying)
                m_stimulusTimer.Start();
        }

        /// <summary>
        /// The transducer changed: the stream starts again from the top.
        /// </summary>
        public void UpdateFilters()
        {
            m_signal.Reset();
        }

        /// <summary>
        /// The answer to the last stimulus: stores it, moves the contrast level and ends the run after
        /// the last reversal or stimulus.
        /// </summary>
        public void Respond(bool heard)
        {
            if (!IsStarted)
                return;
            var point = new ActDataPoint(ContrastLevel, heard);
            m_responses.Add(point);
            m_testViewModel.ActCurveData?.Add(point);
            if (m_lastHeard.HasValue && m_lastHeard != heard)
            {
                m_reversals++;
                m_step = 1;
            }
            m_lastHeard = heard;
            ContrastLevel += heard ? -m_step : m_step;
            if (m_reversals >= Reversals || m_responses.Count >= MaxStimuli)
                m_testViewModel.StopTest();
        }

        /// <summary>
        /// A push of the response button outside a response window.
        /// </summary>
        public void FalseAlarm()
        {
            var curve = m_testViewModel.ActCurveData;
            if (IsStarted && curve != null)
                curve.FalseAlarms = (curve.FalseAlarms ?? 0) + 1;
        }

        /// <summary>
        /// The share heard at each presented contrast level.
        /// </summary>
        public IList<Point> GetResponses() =>
            m_responses.GroupBy(r => r.ContrastLevel).OrderBy(g => g.Key)
                .Select(g => new Point(g.Key, g.Count(r => r.Heard) / (double)g.Count())).ToList();

        /// <summary>
        /// The fitted S-curve over the contrast range, in steps of 0.5 dB.
        /// </summary>
        public IList<Point> GetSCurve()
        {
            var fit = Fit(GetResponses());
            if (fit == null)
                return new List<Point>();
            return Enumerable.Range(0, 2 * (MaxContrastLevel - MinContrastLevel) + 1)
                .Select(i => MinContrastLevel + i / 2.0)
                .Select(c => new Point(c, Logistic(c, fit.Value.Midpoint, fit.Value.Slope))).ToList();
        }

        private void UpdateScore()
        {
            ActScore = Fit(GetResponses())?.Midpoint;
            var curve = m_testViewModel.ActCurveData;
            if (curve != null && ActScore.HasValue)
            {
                curve.NCL = ActScore;
                curve.SetScoredContrastLevel((int)Math.Round(ActScore.Value));
            }
        }

        /// <summary>
        /// Least squares fit of the logistic curve (share heard rising with the contrast level):
        /// midpoint in 0.1 dB and slope in 0.1 steps over the test's range; none without answers.
        /// </summary>
        private static (double Midpoint, double Slope)? Fit(IList<Point> responses)
        {
            if (responses.Count == 0)
                return null;
            (double Midpoint, double Slope)? best = null;
            double bestError = double.MaxValue;
            for (double midpoint = MinContrastLevel; midpoint <= MaxContrastLevel; midpoint += 0.1)
            {
                for (double slope = 0.2; slope <= 5; slope += 0.1)
                {
                    double error = responses.Sum(r => Math.Pow(Logistic(r.X, midpoint, slope) - r.Y, 2));
                    if (error < bestError - 1e-12)
                    {
                        bestError = error;
                        best = (Math.Round(midpoint, 1), slope);
                    }
                }
            }
            return best;
        }

        private static double Logistic(double contrastLevel, double midpoint, double slope) =>
            1 / (1 + Math.Exp(-(contrastLevel - midpoint) / slope));

        private static byte[] ReadSound()
        {
            try
            {
                return Properties.Resources.Carrier_And_SidebandCorrelated;
            }
            catch (MissingManifestResourceException)
            {
                return null;
            }
        }

        private void EndStimulus()
        {
            m_stimulusTimer.Stop();
            m_signal.Present(null);
            IsStimulating = false;
            IsStimulusPlaying = false;
        }
    }
}
