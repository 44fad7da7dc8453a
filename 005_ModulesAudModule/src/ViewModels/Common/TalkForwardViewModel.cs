/*
 * Dialog model for talk-forward. It wraps a TalkForward core object built from the monitor
 * settings and forwards level, input gain, the VU meter and their ranges. The core's change
 * notifications are re-raised under the same property names. Showing the dialog snapshots the
 * audiometer state, deactivates the module's selected test and activates talk-forward; hiding it
 * reverses these steps and restores the snapshot. Audiometer has to be assigned before the dialog
 * is shown.
 */
using System.ComponentModel;
using System.Windows;
using Cores.Core.Aud;
using Common.Config.TestSettings.Aud.Common;
using Common.Interfaces.Core.Common;
using Common.Icons;
using Common.Interfaces.Core.Aud;
using Common.Interfaces.Enums;
using Common.Interfaces.Hardware;
using Common.Localization.Properties;
using Seldavex.MvvmTools.Helpers.Implementations;
using Modules.AudModule.Test;
using Modules.AudModule.Views.Common;
// ReSharper disable MemberCanBePrivate.Global

// ReSharper disable once CheckNamespace

namespace Modules.AudModule.ViewModels.Common
{
	public class TalkForwardViewModel : BaseDialogViewModel
	{
		#region fields
		private readonly MonitorsViewModel m_monitorsViewModel;
		private readonly MonitorSettings m_monitorSettings;
		private IAudiometer m_audiometer;
		private readonly BaseAudViewModel m_module;

		private bool m_wasBoneOutput;
		private bool m_dualMicrophones;
		private AudiometerState m_audiometerState;
		private readonly TalkForward m_talkForward;

	    #endregion

		#region constructors

		public TalkForwardViewModel(MonitorsViewModel monitorsViewModel, MonitorSettings monitorSettings, BaseAudViewModel module)
		{
		    m_module = module;
			m_monitorsViewModel = monitorsViewModel;
			m_monitorSettings = monitorSettings;
			m_talkForward = new TalkForward(m_monitorSettings);
			m_title = Resources.TalkForward_String;
			m_icon = new TalkForwardIcon();
		}
		#endregion

		#region private methods

		/// <summary>
		/// Maps the core's property names onto this class's same-named properties so that bindings
		/// refresh; the handler is attached only while the dialog is shown.
		/// </summary>
		void OnTalkForwardPropertyChanged(object sender, PropertyChangedEventArgs args)
		{
			switch (args.PropertyName)
			{
				case nameof(m_talkForward.Level):
					OnPropertyChanged("Level");
					break;
				case nameof(m_talkForward.InputGain):
					OnPropertyChanged("InputGain");
					break;
				case nameof(m_talkForward.VuMeterLevel):
					OnPropertyChanged("VuMeterLevel");
					break;
			}
		}

        #endregion

		#region public properties

		public MonitorsViewModel MonitorsViewModel => m_monitorsViewModel;

		public IMonitor Monitor => MonitorsViewModel.Monitor;

		public MonitorSettings MonitorSettings => m_monitorSettings;

		#endregion

		#region overrides

		/// <summary>
		/// Requests that repeat the current state are ignored, and so is every request while no
		/// audiometer is set.
		/// </summary>
		public override bool IsShown
		{
			set
			{
				if (IsShown == value)
					return;

                if (m_audiometer == null)
                    return;

                if (value)
                {
	                // The core receives the audiometer before it is activated below.
	                m_talkForward.Audiometer = m_audiometer;
                    base.IsShown = true;
	                m_talkForward.PropertyChanged += OnTalkForwardPropertyChanged;
	                var output = m_audiometer.Channels[0].OutputChannel;
                    // Offered when the output type of channel 0 or channel 1 satisfies IsBC; a
                    // missing output counts as false. The code reads two channels by index.
                    ShowAllowedBoneOutput = (output?.OutputType.IsBC() ?? false) || (m_audiometer.Channels[1].OutputChannel?.OutputType.IsBC() ?? false);
					// Microphone selection is shown only for audiometers with more than one
					// microphone.
					ShowMicrophoneSelection = m_audiometer.MicrophoneNumber > 1;


					// Inside a SuspendUpdate scope on the audiometer, the state is captured before
					// the test is deactivated and talk-forward is switched on, so Restore later
					// returns to the settings from before the dialog.
					using (new SuspendUpdate(m_audiometer))
					{
						m_audiometerState = new AudiometerState(m_audiometer);
						m_module.SelectedTest.Deactivate();
						m_talkForward.IsActive = true;
					}
				}
                else
                {
                    base.IsShown = false;
                    m_talkForward.PropertyChanged -= OnTalkForwardPropertyChanged;
					using (new SuspendUpdate(m_audiometer))
					{
                        // Reverse order: the test is reactivated, talk-forward is switched off,
                        // then the snapshot is restored; the second argument is true when channel
                        // 0's signal type is a microphone.
                        m_module.SelectedTest.Activate();
						m_talkForward.IsActive = false;
						m_audiometerState.Restore(m_audiometer, m_audiometer.Channels[0]?.SignalType.IsMicrophone() ?? false);
					}
				}
			}
		}

		public bool ShowAllowedBoneOutput
		{
			// Backed by m_wasBoneOutput.
			get => m_wasBoneOutput;
	        set => SetProperty(value, ref m_wasBoneOutput);
        }

		public bool ShowMicrophoneSelection
        {
            get => m_dualMicrophones;
	        private set => SetProperty(value, ref m_dualMicrophones);
        }

		public double VuMeterLevel => m_talkForward.VuMeterLevel;

	    #endregion

		#region ITalkForwardPage Member
		public IAudiometer Audiometer
		{
			get => m_audiometer;
	        set
			{
				// The core is updated immediately, even while the dialog is shown.
				m_audiometer = value;
				if (m_talkForward!=null)
					m_talkForward.Audiometer = value;
			}
		}

	    /// <summary>
	    /// Plain pass-through to the core; the change notification arrives through
	    /// OnTalkForwardPropertyChanged while the dialog is shown.
	    /// </summary>
	    public double InputGain
	    {
		    get => m_talkForward.InputGain;
		    set => m_talkForward.InputGain = value;
	    }

	    public double Level
	    {
		    get => m_talkForward.Level;
		    set => m_talkForward.Level = value;
	    }

	    public bool HaveInputVuMeter => m_talkForward.HaveInputVuMeter;

	    public bool HaveInputGain => m_talkForward.HaveInputGain;

	    public double InputGainMin => m_talkForward.InputGainMin;

	    public double InputGainMax => m_talkForward.InputGainMax;

	    public double LevelMin => m_talkForward.LevelMin;

	    public double LevelMax => m_talkForward.LevelMax;

	    #endregion

		#region Abstract Method Implementation

		protected override FrameworkElement GenerateView()
		{
			return new TalkForwardView(this);
		}

		#endregion

	}
}
