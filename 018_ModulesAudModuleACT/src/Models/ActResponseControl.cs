using System;
using System.ComponentModel;
using System.Windows.Threading;
using Common.Interfaces.Core.Aud;
using Seldavex.MvvmTools.Helpers.Implementations;

namespace Modules.AudModule.ACT.Models
{
    /// <summary>
    /// Takes the client's answers from the response button: a push while a stimulus plays or within
    /// the response window after it counts as heard, no push by the window's end as not heard, and a
    /// push at any other time of a run as a false alarm.
    /// </summary>
    public class ActResponseControl : PropertyChangeHelper
    {
        private static readonly TimeSpan ResponseWindow = TimeSpan.FromSeconds(1.5);

        private readonly ActControl m_actControl;
        private readonly IPatientResponse m_patientResponse;
        private readonly DispatcherTimer m_responseTimer;
        private bool m_isStarted;
        private bool m_isWaitingForResponse;
        private bool m_patientResponseState;

        public ActResponseControl(ActControl actControl, IPatientResponse patientResponse)
        {
            m_actControl = actControl;
            m_patientResponse = patientResponse;
            m_responseTimer = new DispatcherTimer { Interval = ResponseWindow };
            m_responseTimer.Tick += (s, e) => Answer(false);
        }

        /// <summary>
        /// True from the start of a stimulus until it is answered.
        /// </summary>
        public bool IsWaitingForResponse
        {
            get => m_isWaitingForResponse;
            private set => SetProperty(value, ref m_isWaitingForResponse);
        }

        /// <summary>
        /// True while the response button is held.
        /// </summary>
        public bool PatientResponseState
        {
            get => m_patientResponseState;
            private set => SetProperty(value, ref m_patientResponseState);
        }

        public void Start()
        {
            if (m_isStarted)
                return;
            m_isStarted = true;
            m_actControl.PropertyChanged += OnActControlPropertyChanged;
            if (m_patientResponse != null)
                m_patientResponse.PropertyChanged += OnPatientResponsePropertyChanged;
        }

        public void Stop()
        {
            m_responseTimer.Stop();
            IsWaitingForResponse = false;
            if (!m_isStarted)
                return;
            m_isStarted = false;
            m_actControl.PropertyChanged -= OnActControlPropertyChanged;
            if (m_patientResponse != null)
                m_patientResponse.PropertyChanged -= OnPatientResponsePropertyChanged;
        }

        private void OnActControlPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            if (args.PropertyName != nameof(ActControl.IsStimulusPlaying))
                return;
            if (m_actControl.IsStimulusPlaying)
                IsWaitingForResponse = true;
            else if (IsWaitingForResponse)
                m_responseTimer.Start();
        }

        private void OnPatientResponsePropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            if (args.PropertyName != nameof(IPatientResponse.IsPushed))
                return;
            bool pushed = m_patientResponse.IsPushed;
            if (pushed)
            {
                if (IsWaitingForResponse)
                    Answer(true);
                else
                    m_actControl.FalseAlarm();
            }
            PatientResponseState = pushed;
        }

        private void Answer(bool heard)
        {
            m_responseTimer.Stop();
            if (!IsWaitingForResponse)
                return;
            m_actControl.Respond(heard);
            IsWaitingForResponse = false;
        }
    }
}
