/*
 * Runs a two-channel alternating tone test: channel 0 (SignalChannel) feeds the left ear and
 * channel 1 (MaskingChannel) the right, at one shared frequency. Activate gets the audiometer,
 * sets up both channels and subscribes to channel and output events, which keep m_levels,
 * m_frequency and m_soundStatus in step with the hardware. While started, a DispatcherTimer flips
 * both channels, and Test(false) arms a countdown that stops after a few inaudible transitions.
 * Store appends the current frequency and both levels to the curve in the Ablb data set that
 * UpdateDataSet finds or creates.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Threading;
using Common.Config.TestSettings;
using Common.Data.Aud.Ablb;
using Common.Data.Aud.Audiometry;
using Common.Data.Aud.Common;
using Common.Data.Common;
using Common.Data.Helpers;
using Common.Interfaces.Core.Aud;
using Common.Interfaces.Core.Common;
using Common.Interfaces.Data;
using Common.Interfaces.Enums;
using Common.Interfaces.ModuleInterface;
using Common.SelviTixUiElements.Module.ViewModels.Aud.Audiometry.Audiogram;
using Common.SelviTixUiElements.Module.ViewModels.Aud.Ablb;
using Seldavex.MvvmTools.Collections;
using Seldavex.MvvmTools.Collections.Interfaces;
using Seldavex.MvvmTools.Commands;

using Seldavex.MvvmTools.Helpers.Implementations;
using Modules.AudBaseModule.ViewModels;
using Modules.AudModule.ViewModels.Common;

using Modules.AudModule.Views.Ablb;


namespace Modules.AudModule.ViewModels.Ablb
{
	internal class AblbTestViewModel : BaseDualToneTestViewModel, IAblbTestViewModel, IAblbDataViewModel
	{
		private AblbGraphViewModel m_ablbGraphViewModel;
		private readonly ConverterObservableCollection<AudiometryCurveData, AudiogramCurveViewModel> m_audiogramCurveViewModels;
		private AudiometryDataSet m_dataSet;
		private AblbDataSet m_ablbDataSet;
		private AblbCurveData m_ablbCurveData;

		public AblbTestViewModel(IModuleController moduleController, AudViewModel audViewModel)
			: base(TestId.Ablb, moduleController, audViewModel)
		{
			// m_dataSet is still null here, so the collection starts with no source; the DataSet
			// setter attaches the audiometry curves later.
			m_audiogramCurveViewModels = new ConverterObservableCollection<AudiometryCurveData, AudiogramCurveViewModel>(m_dataSet?.Data,
				curve =>
					new AudiogramCurveViewModel(curve, base.AudSettings));
			StoreCommand = new ManualCommand(Store);
			DeleteCurrentPointCommand = new GenericManualCommand<AblbDataPoint>(DeletePoint);
			// Both ears use the default level until the channels report their own Level.
			m_levels[0] = m_levels[1] = AudiometryGeneralSettings.DefaultLevel;
		}

		protected override IDataSet IDataSet
		{
			get { return m_ablbDataSet; }
		}
		
		/// <summary>
		/// Needs UpdateDataSet to have run and an output to be selected. The first store creates
		/// the curve; later stores append to it, recording m_levels[0] as left and m_levels[1] as
		/// right, and the transducer is overwritten each time.
		/// </summary>
		private void Store()
		{
			if (AblbCurveData == null)
			{
				AblbCurveData = new AblbCurveData();
				if (m_ablbDataSet.FirstOrDefault(x => x == AblbCurveData) == null)
				{
					m_ablbDataSet.Add(AblbCurveData);
				}
			}
			AblbCurveData.TransducerData = new TransducerData(m_outputsViewModel.SelectedOutputViewModel.Transducer, Earside.Both);
			var dataPoint = new AblbDataPoint {Frequency = m_frequency };
			AblbCurveData.Add(dataPoint);
			dataPoint.LevelLeft = m_levels[0];
			dataPoint.LevelRight = m_levels[1];
		}

		/// <summary>
		/// Ignores the caller's units and always passes 5.
		/// </summary>
		protected override int RoundLevel(double value, double? min, double? max, int? units = null)
		{
			return base.RoundLevel(value, min, max, 5);
		}

		protected override void Test(bool test)
		{
			if( !IsTestActionEnabled )
			{
				return;
			}
			//Utilize IsStarted to start and stop test functionality
			if (test)
			{
				// A start while already running acts as a stop.
				if( m_isStarted )
				{
					Stop();
					return;
				}
				// Null m_maxCount means no countdown. Presenting only the left channel makes each
				// tick's inversion alternate the ears: left on and right off, then left off and
				// right on.
				m_isStarted = true;
				m_counter = 0;
				m_maxCount = null;
				m_timer.Start();
				using( new SuspendUpdate( m_audiometer ) )
				{
					SignalChannel.IsSignalPresented = true;
					MaskingChannel.IsSignalPresented = false;
				}
			}
			else
			{
				// Holding Ctrl keeps the test running; otherwise a countdown of inaudible
				// transitions is armed, 6 if the pulse period is below 300 (e.g. 250) and 4
				// otherwise.
				if( !KeyboardHelper.IsCtrlDown )
				{
					m_counter = 0;
					m_maxCount = AudSettings.AblbSettings.PulsePeriod < 300 ? 6 : 4;
				}
			}
		}

		protected override void Stop()
		{
			// The timer is stopped even when the test was not started.
			m_timer.Stop();
			if( !m_isStarted )
			{
				return;
			}
			m_isStarted = false;
			using( new SuspendUpdate( m_audiometer ) )
			{
				SignalChannel.IsSignalPresented = false;
				MaskingChannel.IsSignalPresented = false;
			}
		}

		public override void UpdateDataSet(ISession session)
		{
			// A null session falls back to the first Aud session.
			if (session == null)
			{
				session = m_moduleController.Sessions.FirstOrDefault(m => m.ModuleId == ModuleId.Aud);
			}

			DataSet = (AudiometryDataSet)session.FirstOrDefault(n => n.TestId==TestId.Audiometry);

			m_ablbDataSet = (AblbDataSet)session.FirstOrDefault(n => n.TestId == TestId.Ablb);

			// A missing Ablb set is created and added to the session; its first curve, or null,
			// becomes AblbCurveData.
			if (m_ablbDataSet == null)
			{
				m_ablbDataSet = new AblbDataSet();
				session.Add(m_ablbDataSet);
			}
			AblbCurveData = m_ablbDataSet.FirstOrDefault();
		}

		private void OutputsViewModelOnPropertyChanged(object sender, PropertyChangedEventArgs propertyChangedEventArgs)
		{
			if (propertyChangedEventArgs.PropertyName == "SelectedOutputViewModel")
			{
				if (m_outputsViewModel != null)
				{
					// A frequency not calibrated for left-ear tones moves to the first calibrated
					// one above it, or to the last listed one if none is above: with 250, 500,
					// 1000, a current 750 becomes 1000, and 8000 also becomes 1000 because
					// FirstOrDefault yields 0.
					var frequencies = m_outputsViewModel.SelectedOutputViewModel.Transducer.Calibration?.GetCalibratedFrequencies(Earside.Left, SignalType.Tone);
					if (frequencies != null && !frequencies.Contains(m_frequency))
					{
						int newFrequency = frequencies.FirstOrDefault(n => n > m_frequency);

						if (newFrequency == 0)
						{
							newFrequency = frequencies.LastOrDefault();
						}
						Frequency = newFrequency;
					}
					m_audiometer.Channels[0].OutputChannel = m_outputsViewModel.CreateOutputChannel(Earside.Left);
					m_audiometer.Channels[1].OutputChannel = m_outputsViewModel.CreateOutputChannel(Earside.Right);
					OnPropertyChanged("Transducer");
				}
			}
		}

		private void OnSignalChannelPropertyChanged( object sender, PropertyChangedEventArgs e )
		{
			// This is the only place m_levels changes; the LeftLevel and RightLevel setters write
			// to the hardware and rely on this event. The level is truncated to int.
			if( "Level" == e.PropertyName )
			{
				int channel = ( (ISignalChannel)sender ).Index;
				m_levels[channel] = (int)( (ISignalChannel)sender ).Level;
				OnPropertyChanged(channel == 0 ? "LeftLevel" : "RightLevel");
			}
			else if( "IsSoundAudible" == e.PropertyName )
			{
				int channel = ( (ISignalChannel)sender ).Index;
				if (channel == 0)
				{
					SoundStatusLeft = m_audiometer.Channels[channel].IsSoundAudible;
				}
				else
				{
		      SoundStatusRight = m_audiometer.Channels[channel].IsSoundAudible;
				}
				// A channel turning inaudible counts toward the countdown and, while running,
				// starts the timer again.
				if ( !m_soundStatus[channel] )
				{
					if( m_maxCount != null)
					{
						m_counter++;
						if( m_counter >= m_maxCount )
						{
							Stop();
						}
					}

					if( m_isStarted )
					{
						m_timer.Start();
					}
				}
				// The combined notification comes here only from channel 1; the SoundStatus
				// setters also raise it when a status changes.
				if (channel == 1)
				{
					OnPropertyChanged("IsSoundAudible");
				}
			}
			else if( "IsSignalPresented" == e.PropertyName )
			{
				int channel = ((ISignalChannel) sender).Index;
				if (channel == 1)
				{
					OnPropertyChanged("IsSignalPresented");
				}
			}
			else if( "Frequency" == e.PropertyName )
			{
				int channel = ( (ISignalChannel)sender ).Index;
				// Either channel's frequency becomes the shared m_frequency.
				m_frequency = m_audiometer.Channels[channel].Frequency;
				OnPropertyChanged( "Frequency" );
			}
		}

		public IObservableCollection<AudiogramCurveViewModel> AudiogramCurveViewModels { get { return m_audiogramCurveViewModels; } }

		/// <summary>
		/// Index 0 is the left (signal) channel and 1 the right (masking) channel.
		/// </summary>
		private readonly int[] m_levels = new int[2];
		public int LeftLevel
		{
			get { return m_levels[0]; }
			set
			{
				if (m_audiometer == null || m_audiometer.Channels[0].Level == value)
				{
					return;
				}
				m_audiometer.Channels[0].Level = value;
			}
		}

		public int RightLevel
		{
			get { return m_levels[1]; }
			set
			{
				if (m_audiometer == null || m_audiometer.Channels[1].Level == value)
				{
					return;
				}
				m_audiometer.Channels[1].Level = value;
			}
		}

		private readonly bool[] m_soundStatus = new bool[2];
		public bool SoundStatusLeft
		{
			get { return m_soundStatus[0]; }
			set
			{
				if (SetProperty(value, ref m_soundStatus[0], "SoundStatusLeft"))
				{
					OnPropertyChanged("IsSoundAudible");
				}
			}
		}
		public bool SoundStatusRight
		{
			get { return m_soundStatus[1]; }
			set
			{
				if (SetProperty(value, ref m_soundStatus[1], "SoundStatusRight"))
				{
				OnPropertyChanged("IsSoundAudible");
				}
			}
		}

		public AblbCurveData AblbCurveData
		{
			get { return m_ablbCurveData; }
			set
			{
				SetProperty(value, ref m_ablbCurveData, "AblbCurveData");
			}
		}
		
		public AudiometryDataSet DataSet
		{
			get { return m_dataSet; }
			set
			{
				if (m_dataSet == value)
				{
					return;
				}
				m_dataSet = value;
				// A null data set leaves the previous curves as the collection source.
				if (m_dataSet != null)
				{

					m_audiogramCurveViewModels.BaseCollection = m_dataSet.Data;
				}
				OnPropertyChanged("DataSet");
			}

		}
		public IObservableCollection<AudiogramCurveViewModel> OverlayAudiogramCurveViewModels { get { return null; } }

		/// <summary>
		/// If no audiometer can be obtained, it returns before base activation. The level commands
		/// are refreshed once the audiometer is fetched.
		/// </summary>
		public override void Activate(bool loadDefaults = true)
		{
			if (IsActive)
			{
				return;
			}

			if (m_audiometer == null)
			{
				m_audiometer = m_audViewModel.Hardware.Device.GetInterface<IAudiometer>();
				LevelDownCommand.Update();
				LevelUpCommand.Update();
				Level2DownCommand.Update();
				Level2UpCommand.Update();
			}

			if( m_outputsViewModel == null )
			{
				SetOutputsViewModel();
			}

			if( m_audiometer == null )
			{
				return;
			}

			base.Activate(loadDefaults);
			if( m_audiometer != null )
			{
				using( new SuspendUpdate( m_audiometer ) )
				{
					// Both channels become continuous tones at the shared frequency, with signals
					// off until Test starts.
					SignalChannel.Level = m_levels[0];
					SignalChannel.IsSignalPresented = false;
					SignalChannel.PulseType = PulseType.Continuous;
					SignalChannel.OutputChannel = m_outputsViewModel.CreateOutputChannel(Earside.Left);
					SignalChannel.SignalType = SignalType.Tone;
					SignalChannel.Frequency = m_frequency;
					MaskingChannel.Level = m_levels[1];
					MaskingChannel.IsSignalPresented = false;
					MaskingChannel.PulseType = PulseType.Continuous;
					MaskingChannel.OutputChannel = m_outputsViewModel.CreateOutputChannel(Earside.Right);
					MaskingChannel.SignalType = SignalType.Tone;
					MaskingChannel.Frequency = m_frequency;
					SignalChannel.PropertyChanged += OnSignalChannelPropertyChanged;
					MaskingChannel.PropertyChanged += OnSignalChannelPropertyChanged;
					m_outputsViewModel.PropertyChanged += OutputsViewModelOnPropertyChanged;
				}
			}

			if (PatientResponse != null)
			{
				PatientResponse.IsEnabled = true;
			}
			Level2 = Level;

			if (m_timer == null)
			{
				// Ticks every half pulse period (500 gives 250 ms). Deactivate drops the timer, so
				// each activation builds a new one from the current PulsePeriod with a fresh Tick
				// handler.
				m_timer = new DispatcherTimer{Interval = TimeSpan.FromMilliseconds(AudSettings.AblbSettings.PulsePeriod / 2)};
			}
			m_timer.Tick += (s, e) => ToggleChannels();
			
		}

		public override void Deactivate(bool resetTest)
		{
			// Stop and the unsubscriptions below undo what Activate set up.
			Stop();
			m_timer.Stop();
			m_timer = null;
			base.Deactivate(resetTest);
			if (PatientResponse != null)
			{
				PatientResponse.IsEnabled = false;
			}
			if (m_audiometer != null)
			{
				SignalChannel.PropertyChanged -= OnSignalChannelPropertyChanged;
				MaskingChannel.PropertyChanged -= OnSignalChannelPropertyChanged;
				m_outputsViewModel.PropertyChanged -= OutputsViewModelOnPropertyChanged;
			}
		}

		public override bool IsSignalPresented
		{
			get
			{
				return SignalChannel.IsSignalPresented || MaskingChannel.IsSignalPresented;
			}
			set
			{
				base.IsSignalPresented = value;
			}
		}

		private void ToggleChannels()
		{
			using (new SuspendUpdate(m_audiometer))
			{
				// While started, each channel is inverted; a tick after Stop switches both off.
				SignalChannel.IsSignalPresented = m_isStarted && !SignalChannel.IsSignalPresented;
				MaskingChannel.IsSignalPresented = m_isStarted && !MaskingChannel.IsSignalPresented;
			}
		}

		/// <summary>
		/// Set by Test(true) and cleared only by Stop.
		/// </summary>
		private bool m_isStarted;
		private DispatcherTimer m_timer;
		/// <summary>
		/// Inaudible transitions counted since the countdown was armed.
		/// </summary>
		private int m_counter;
		private int? m_maxCount;

		public override void ClearData()
		{
			// Clears only when a curve exists and has points.
			if ( AblbCurveData?.HasData ?? false )
			{
				AblbCurveData.Clear();
			}
		}

		private void DeletePoint(AblbDataPoint dataPoint)
		{
			// Needs AblbCurveData to be non-null.
			if (AblbCurveData.HasData)
			{
				AblbCurveData.Remove(dataPoint);
			}
		}

		protected override void SetMaskingOutputsViewModel()
		{
			// Both channels take their outputs from the single outputs view model.
			throw new NotSupportedException();
		}

		protected override void CreateSidePanels()
		{
		}
		public AblbGraphViewModel ViewModel
		{
			get
			{
				// Created on first access, with this view model passed for both view-model
				// arguments.
				return m_ablbGraphViewModel ?? (m_ablbGraphViewModel = new AblbGraphViewModel(Earside.Both, this, this));
			}
		}

		/// <summary>
		/// Returns true for each Ablb command handled here and passes all others to the base.
		/// AblbStop and AblbStopSamePass both go through Test(false), which arms the countdown.
		/// </summary>
		public override bool CommandExecuter(Commands command)
		{
			bool rv;
			switch (command)
			{
				case Commands.AblbFrequencyUp:
					FrequencyUpCommand.Execute(null);
					rv = true;
					break;

				case Commands.AblbFrequencyDown:
					FrequencyDownCommand.Execute(null);
					rv = true;
					break;

				case Commands.AblbStart:
					Test(true);
					rv = true;
					break;

				case Commands.AblbStop:
				case Commands.AblbStopSamePass:
					Test(false);
					rv = true;
					break;

				case Commands.AblbDone:
					AudViewModel.BackCommand.Execute(null);
					rv = true;
					break;

				case Commands.AblbFavorLeftStore:
					StoreCommand.Execute(AudStatus.LeftEarFailed);
					rv = true;
					break;

				case Commands.AblbFavorRightStore:
					StoreCommand.Execute(AudStatus.RightEarFailed);
					rv = true;
					break;

				default:
					rv = base.CommandExecuter(command);
					break;
			}
			return rv;
		}

		public ManualCommand StoreCommand { get; }

		public System.Windows.Input.ICommand DeleteCurrentPointCommand { get; }
		protected override FrameworkElement GenerateView()
		{
			return new AblbView(this);
		}

		/// <summary>
		/// Calls are compiled away unless ABLB_DEBUG is defined.
		/// </summary>
		[System.Diagnostics.Conditional("ABLB_DEBUG")]
		private void DebugLine(string s)
		{
		}

		IPatientResponse IAblbTestViewModel.PatientResponse
		{
			get { return base.PatientResponse; }
		}

		GeneralSettings IAblbTestViewModel.GeneralSettings
		{
			get { return base.GeneralSettings; }
		}
	}
}
