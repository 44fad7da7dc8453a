/*
 * Runs the talk-forward dialog: while it is shown, the audiometer's running test is set aside and
 * a TalkForward object built on the monitor settings drives the audiometer. Opening takes a
 * snapshot of the audiometer state and masking presentation, deactivates the selected test and
 * activates talk forward. Closing undoes these steps in reverse order and restores the snapshot.
 * Level, gain, microphone and default-level properties pass straight through to the TalkForward
 * object. Its change notifications are forwarded under this view model's property names only while
 * the dialog is shown.
 */
using System;
using System.ComponentModel;
using System.Windows;
using Common.Config.TestSettings.Aud.Common;
using Common.Interfaces.Core.Aud;
using Common.Interfaces.Core.Common;
using Common.Interfaces.Enums;
using Common.Interfaces.Hardware;
using Common.Localization.Properties;
using Cores.Core.Aud;
using Seldavex.MvvmTools.Helpers.Implementations;
using Modules.AudModule.Views.AudCommon;
using ITalkForward = Common.Interfaces.Core.Aud.ITalkForward;

namespace Modules.AudBaseModule.ViewModels
{
    public class TalkForwardViewModel : BaseDialogViewModel
    {
        private readonly MonitorsViewModel m_monitorsViewModel;
        private readonly MonitorSettings m_monitorSettings;
        private IAudiometer m_audiometer;
        private readonly TalkForward m_talkForward;
        private readonly BaseAudViewModel m_module;
        private bool m_wasBoneOutput;
        private bool m_dualMicrophones;
        private AudiometerState m_audiometerState;

        public TalkForwardViewModel(MonitorsViewModel monitorsViewModel, MonitorSettings monitorSettings, BaseAudViewModel module)
        {
            m_module = module;
            m_monitorsViewModel = monitorsViewModel;
            m_monitorSettings = monitorSettings;
            // The TalkForward object is created once and reused; its PropertyChanged is attached
            // only while the dialog is shown.
            m_talkForward = new TalkForward(m_monitorSettings);

            m_title = Resources.TalkForward_String;
            m_icon = new global::Common.Icons.TalkForwardIcon();
        }

        public ITalkForward TalkForward => m_talkForward;

        private void OnTalkForwardPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            // Some names differ between the model and this view model: SaveDefaultLevel is raised
            // as SaveDefaultOutputLevel and InputVuMeterLevel as VuMeterLevel. Other model
            // properties are not forwarded.
            switch (args.PropertyName)
            {
                case nameof(ITalkForward.Level):
                    OnPropertyChanged("Level");
                    break;
                case nameof(ITalkForward.SaveDefaultLevel):
                    OnPropertyChanged("SaveDefaultOutputLevel");
                    break;
                case nameof(ITalkForward.InputGain):
                    OnPropertyChanged("InputGain");
                    break;
                case nameof(ITalkForward.InputGainRange):
                    OnPropertyChanged("InputGainRange");
                    break;
                case nameof(ITalkForward.InputVuMeterLevel):
                    OnPropertyChanged("VuMeterLevel");
                    break;
                case nameof(ITalkForward.MicrophoneIndex):
                    OnPropertyChanged("MicrophoneIndex");
                    break;
            }
        }

        public MonitorsViewModel MonitorsViewModel => m_monitorsViewModel;
        public IHardwareMonitor Monitor => MonitorsViewModel.Monitor;
        public MonitorSettings MonitorSettings => m_monitorSettings;

        public override bool IsShown
        {
            set
            {
                if (value == IsShown) return;
                // Without an audiometer, both showing and hiding are ignored and IsShown keeps its
                // value.
                if (m_audiometer == null) return;
                if (value)
                {
                    m_talkForward.Audiometer = m_audiometer;
                    base.IsShown = true;
                    m_talkForward.PropertyChanged += OnTalkForwardPropertyChanged;
                    // Reads channels 0 and 1; the bone-output hint shows when either channel
                    // currently routes to a bone-conduction output.
                    ShowAllowedBoneOutput = m_audiometer.Channels[0].OutputChannel?.OutputType.IsBC() == true
                                        || m_audiometer.Channels[1].OutputChannel?.OutputType.IsBC() == true;
                    ShowMicrophoneSelection = (m_audiometer.MicrophoneNumber > 1);
                    using (new SuspendUpdate(m_audiometer))
                    {
                        // The snapshot is taken before the test is deactivated, so it holds the
                        // state the running test left on the audiometer. Talk forward is activated
                        // last.
                        m_audiometerState = new AudiometerState(m_audiometer);
                        var baseTest = m_module.SelectedTest as BaseAudiometryTestViewModel;
                        if (baseTest != null)
                        {
                            m_audiometerState.IsMaskingPresented = baseTest.IsMaskingPresented;
                        }
                        m_module.SelectedTest.Deactivate();
                        m_talkForward.IsActive = true;
                    }
                }
                else
                {
                    base.IsShown = false;
                    // Cleared while the handler is still attached, so any change the model raises
                    // for it is still forwarded before unsubscribing.
                    SaveDefaultOutputLevel = false;
                    m_talkForward.PropertyChanged -= OnTalkForwardPropertyChanged;
                    using (new SuspendUpdate(m_audiometer))
                    {
                        // Reverses the opening order: the test comes back first, talk forward is
                        // turned off, then the snapshot is restored. Restore is passed a flag
                        // saying whether channel 0 carries a microphone signal.
                        m_module.SelectedTest.Activate();
                        m_talkForward.IsActive = false;
                        m_audiometerState.Restore(m_audiometer, m_audiometer.Channels[0]?.SignalType.IsMicrophone() == true);
                        var baseTest = m_module.SelectedTest as BaseAudiometryTestViewModel;
                        // Masking is re-presented on the test only when it was presented before
                        // talk forward opened.
                        if (baseTest != null && m_audiometerState.IsMaskingPresented)
                        {
                            baseTest.IsMaskingPresented = true;
                        }
                    }
                }
            }
        }

        public bool ShowAllowedBoneOutput
        {
            get { return m_wasBoneOutput; }
            set { SetProperty(value, ref m_wasBoneOutput); }
        }

        public bool ShowMicrophoneSelection
        {
            get { return m_dualMicrophones; }
            private set { SetProperty(value, ref m_dualMicrophones); }
        }

        public double VuMeterLevel => m_talkForward.InputVuMeterLevel;

        public IAudiometer Audiometer
        {
            get { return m_audiometer; }
            set
            {
                // Stored and handed to the TalkForward object without a change notification.
                m_audiometer = value;
                if (m_talkForward != null)
                {
                    m_talkForward.Audiometer = value;
                }
            }
        }

        public int MicrophoneIndex
        {
            // These pass-throughs write to the TalkForward object directly. Their change
            // notifications reach the view only through the forwarding handler, while the dialog
            // is shown.
            get { return m_talkForward.MicrophoneIndex; }
            set { m_talkForward.MicrophoneIndex = value; }
        }

        public double InputGain
        {
            get { return m_talkForward.InputGain; }
            set { m_talkForward.InputGain = value; }
        }

        public double Level
        {
            get { return m_talkForward.Level; }
            set { m_talkForward.Level = value; }
        }

        public bool SaveDefaultOutputLevel
        {
            get { return m_talkForward.SaveDefaultLevel; }
            set { m_talkForward.SaveDefaultLevel = value; }
        }

        public bool HaveInputVuMeter => m_talkForward.HaveInputVuMeter;

        /// <summary>
        /// Input gain controls apply only when the model reports a gain range.
        /// </summary>
        public bool HaveInputGain => m_talkForward.InputGainRange != null;

        public Tuple<double, double> InputGainRange => m_talkForward.InputGainRange;

        public Tuple<double, double> LevelRange => m_talkForward.LevelRange;

        protected override FrameworkElement GenerateView()
        {
            return new TalkForwardView(this);
        }
    }
}
