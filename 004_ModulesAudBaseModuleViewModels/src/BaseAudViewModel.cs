/*
 * Base view model for audiometry modules: the constructor reads the audiometry, general and
 * calibration settings and builds the file and CD player view models, and activation then fetches
 * the module's hardware. Setting Hardware runs Construct, which ties the standard to the core,
 * creates the monitors view model when the audiometer has a monitor and adds the action buttons
 * once, then points the players, talk-forward view and custom signal manager at the new
 * audiometer. The calibration checks compare the transducer's last calibration plus
 * CalibrationPeriod months with today. Calibrate pauses the selected test around its dialog.
 * CommandExecuter handles monitor, talk-forward and plot commands only while setup is not shown.
 */
using Cores.AudCalibration.ViewModels;
using Seldavex.MvvmTools.Commands;
using Seldavex.MvvmTools.Helpers.Implementations;
using Seldavex.MvvmTools.Helpers.Interfaces;
using Seldavex.MvvmTools.Services;
using JetBrains.Annotations;
using Modules.AudModule.Helpers;
using Modules.BaseModule;
using Modules.BaseModule.ViewModels.Common;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Media;
using Common.Config.Suite;
using Common.Config.Suite.Aud;
using Common.Config.TestSettings.Aud;
using Common.Config.TestSettings.Aud.Common;
using Common.Config.TestSettings.Common;
using Common.Config.TestSettings;
using Common.Icons;
using Common.Interfaces.Core.Aud;
using Common.Interfaces.Core.Common;
using Common.Interfaces.Enums;
using Common.Interfaces.Hardware;
using Common.Interfaces.ModuleInterface;
using Common.Interfaces.Playlists;
using Common.Interfaces.Setup;
using Common.Localization.Properties;
using Common.Playlists;
using Common.SuiteTools;
using Cores.Core.Aud;

namespace Modules.AudBaseModule.ViewModels
{
    public class BaseAudViewModel : BaseModuleViewModel
    {
        #region Constructor

        public BaseAudViewModel(Module module) : base(module)
        {
            m_audCore = global::Cores.Core.Aud.AudCore.Register();
            m_audSettings = ModuleController.SettingsManager.GetSetting<AudSettings>();
            m_generalSettings = ModuleController.SettingsManager.GetSetting<GeneralSettings>();
            m_calibrationSettings = ModuleController.SettingsManager.GetSetting<CalibrationSettings>();
            m_inputCalibrationSettings = new InputCalibrationSettings();
            EarsideController.MakeDefaultEarside();
            m_playlistManager = new PlaylistManager(PlaylistManagerKey);
            // Both players start without a MediaPlayer; the Hardware setter gives them the
            // audiometer's wave and CD players once a device is set.
            m_filePlayerViewModel = new MediaPlayerViewModel(
                ModuleController.DialogHelper,
                m_playlistManager,
                m_audSettings.GeneralSpeechSettings.SpeechMaterialSettings,
                PlaylistType.SpeechFile)
            {
                ShowChannelSide = true
            };
            m_cdPlayerViewModel = new MediaPlayerViewModel(PlaylistType.CompactDisc)
            {
                ShowChannelSide = true
            };
            LevelWarningConverter.WarningLevel = m_audSettings.GeneralAudSettings.HighLevelWarningLimit;
        }

        /// <summary>
        /// Runs from the Hardware setter each time a new non-null device is set, so the settings
        /// handler is removed before it is added to keep a single subscription. The monitors view
        /// model is made only the first time an audiometer with a monitor arrives.
        /// </summary>
        protected virtual void Construct(IAudiometer audiometer)
        {
            m_audSettings.GeneralAudSettings.PropertyChanged -= OnGeneralAudSettingsPropertyChanged;
            m_audSettings.GeneralAudSettings.PropertyChanged += OnGeneralAudSettingsPropertyChanged;
            // The Hardware setter has already stored the new device, so the monitor settings get
            // that device here.
            m_audSettings.GeneralAudSettings.MonitorSettings.Hardware = Hardware;
            // Copies the standard now; OnGeneralAudSettingsPropertyChanged keeps the core in step
            // on later changes.
            m_audCore.Standard = m_audSettings.GeneralAudSettings.Standard;
            if (audiometer?.Monitor != null && m_monitorsViewModel == null)
            {
                m_monitorsViewModel = new MonitorsViewModel(m_audSettings.GeneralAudSettings.MonitorSettings, audiometer.Monitor);
                m_monitorsViewModel.PropertyChanged += OnMonitorsViewModelPropertyChanged;
            }
            // Added once, by this class or a subclass's override, and after the monitors view
            // model is set up, because the monitor button is added only when it exists.
            if (!m_actionButtonsAdded)
            {
                AddActionButtons();
                m_actionButtonsAdded = true;
            }
        }

        /// <summary>
        /// Talk-forward always goes into the main actions, and the monitor button only when a
        /// monitors view model exists. Calibration goes into the extra actions.
        /// </summary>
        protected virtual void AddActionButtons()
        {
            m_actions.Add(
                new BaseAction(
                    Resources.StartTalkForward,
                    new ManualCommand(ShowTalkForward),
                    new TalkForwardIcon())
            );
            if (m_monitorsViewModel != null)
            {
                m_actions.Add(
                    new BaseAction(
                        Resources.ShowMonitorSettings,
                        new ManualCommand(ShowMonitors),
                        new TransducerIcon())
                );
            }
            // Enabled only with real, non-simulated hardware; the Hardware setter calls Update so
            // the enabled state follows device changes.
            m_calibrateCommand = new ManualCommand(Calibrate, () => m_hardware != null && !m_hardware.Device.IsSimulated);
            m_extraActions.Add(
                new BaseAction(
                    Resources.OpenCalibration,
                    m_calibrateCommand,
                    new CalibrationIcon())
            );
        }

        #endregion

        #region Accessors

        public InputCalibrationSettings InputCalibrationSettings => m_inputCalibrationSettings;

        /// <summary>
        /// Null while no hardware is set.
        /// </summary>
        public IAudiometer Audiometer => m_hardware?.Device.GetInterface<IAudiometer>();

        /// <summary>
        /// A screener is a device that allows the screener feature.
        /// </summary>
        public bool IsScreener => m_hardware?.Device.GetInterface<IFeatureControl>()?.IsAllowed(AudFeature.Screener) == true;

        /// <summary>
        /// The summaries of the left and the right ear, made on first use.
        /// </summary>
        public IList<AudSummary> AudSummary => m_audSummary ??= new List<AudSummary>
        {
            new AudSummary(Earside.Left, this),
            new AudSummary(Earside.Right, this)
        };

        public override IHardware Hardware
        {
            get => m_hardware;
            protected set
            {
                // Setting the same device again does nothing, so Construct and the player wiring
                // run once per device change.
                if (value == m_hardware)
                    return;

                m_hardware = value;
                if (m_hardware != null)
                {
                    // Construct runs before the wiring, so the monitors view model and action
                    // buttons exist before the players and talk-forward view get the audiometer.
                    var aud = Audiometer;
                    Construct(aud);
                    if (m_filePlayerViewModel != null)
                        m_filePlayerViewModel.MediaPlayer = aud.WavePlayer;
                    if (m_cdPlayerViewModel != null)
                        m_cdPlayerViewModel.MediaPlayer = aud.CdPlayer;
                    // The CD player is pointed at the drive named in the hardware settings.
                    aud.CdPlayer.Path = m_moduleController.SettingsManager.GetSetting<HardwareSettings>().CdDriveName;
                    if (m_talkForwardViewModel != null)
                        m_talkForwardViewModel.Audiometer = aud;
                    aud.CustomSignalManager = m_audCore.CustomSignalManager;
                }

                // Runs for null as well, so clearing the hardware disables the calibrate command
                // and raises the change.
                m_calibrateCommand?.Update();
                OnPropertyChanged();
            }
        }

        public IAudCore AudCore => m_audCore;

        /// <summary>
        /// Moves the AudioMode listener from the old test to the new one, so CurrentAudioMode
        /// raises its change only for the selected test. It raises the change once more for the
        /// switch itself.
        /// </summary>
        protected override void OnTestSelected(ITest oldTest, ITest newTest)
        {
            if (oldTest != null)
                oldTest.PropertyChanged -= OnSelectedTestPropertyChanged;

            if (newTest != null)
                newTest.PropertyChanged += OnSelectedTestPropertyChanged;

            OnPropertyChanged(nameof(CurrentAudioMode));
        }

        /// <summary>
        /// None when no test is selected, or when the selected test is not a
        /// BaseAudiometryTestViewModel.
        /// </summary>
        public AudioMode CurrentAudioMode => (SelectedTest as BaseAudiometryTestViewModel)?.AudioMode ?? AudioMode.None;


        private void OnSelectedTestPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            if (args.PropertyName == nameof(BaseAudiometryTestViewModel.AudioMode))
                OnPropertyChanged(nameof(CurrentAudioMode));
        }

        public MediaPlayerViewModel FilePlayerViewModel
        {
            get
            {
                // The constructor always sets this field, so the rebuild runs only if a subclass
                // has set it to null. It then uses the overridable SpeechMaterialSettings and the
                // current audiometer's wave player.
                if (m_filePlayerViewModel == null)
                {
                    m_filePlayerViewModel = new MediaPlayerViewModel(
                        ModuleController.DialogHelper,
                        m_playlistManager,
                        SpeechMaterialSettings,
                        PlaylistType.SpeechFile)
                    {
                        ShowChannelSide = true,
                        MediaPlayer = Audiometer?.WavePlayer
                    };
                }
                return m_filePlayerViewModel;
            }
        }

        public MediaPlayerViewModel CdPlayerViewModel
        {
            get
            {
                // Rebuilt the same way as the file player, with the current audiometer's CD
                // player, or none when no hardware is set.
                if (m_cdPlayerViewModel == null)
                {
                    m_cdPlayerViewModel = new MediaPlayerViewModel(PlaylistType.CompactDisc)
                    {
                        ShowChannelSide = true,
                        MediaPlayer = Audiometer?.CdPlayer
                    };
                }
                return m_cdPlayerViewModel;
            }
        }

        public AudSettings AudSettings => m_audSettings;

        /// <summary>
        /// The key the module's playlists are kept under.
        /// </summary>
        protected virtual string PlaylistManagerKey => "Audiometry";

        /// <summary>
        /// The speech material the file player offers; a player rebuilt on first use takes it.
        /// </summary>
        public virtual SpeechMaterialSettings SpeechMaterialSettings => m_audSettings.GeneralSpeechSettings.SpeechMaterialSettings;

        /// <summary>
        /// Set after the calibration dialog closed with OK, so the tests read their level ranges anew.
        /// </summary>
        public bool IsRecalibrated
        {
            get => m_isRecalibrated;
            set
            {
                // Raised on every calibration, so the tests read the ranges after each one.
                m_isRecalibrated = value;
                OnPropertyChanged();
            }
        }

        public MonitorsViewModel MonitorsViewModel => m_monitorsViewModel;

        public CalibrationSettings CalibrationSettings => m_calibrationSettings;

        #endregion

        #region Events

        public virtual void ShowTalkForward()
        {
            if (m_talkForwardViewModel == null)
            {
                // Made on first use and then reused; it gets the current audiometer here, and the
                // Hardware setter passes it any later one.
                m_talkForwardViewModel = new TalkForwardViewModel(m_monitorsViewModel, AudSettings.GeneralAudSettings.MonitorSettings, this);
                m_talkForwardViewModel.Audiometer = Audiometer;
            }
            // Works as a toggle: a call while the dialog is shown hides it.
            if (!m_talkForwardViewModel.IsShown)
                SuiteProps.Dialog.ShowDialog(m_talkForwardViewModel);
            else
                m_talkForwardViewModel.IsShown = false;
        }

        /// <summary>
        /// Gets the module's device through the Hardware setter, which runs Construct and wires the
        /// players. It then hands the device to the core, clears the equalization of the first two
        /// channels and activates the audiometer.
        /// </summary>
        protected virtual void ActivateHardware()
        {
            Hardware = ModuleController.GetHardware(ModuleId.Aud);
            if (Hardware != null)
            {
                m_audCore.Hardware = m_hardware;
                var audiometer = Audiometer;
                audiometer.Channels[0].SetEqualization(null);
                audiometer.Channels[1].SetEqualization(null);
                ((Audiometer)audiometer).Activate(true);
            }
            if (m_outputsViewModel == null)
            {
                // Made on the first activation only; later activations keep the chosen output.
                m_outputsViewModel = new OutputsViewModel(
                    m_audSettings.GeneralAudSettings.TransducerSettings, this);
                // Picks the output whose type matches DefaultOutputType, else the first available
                // one, else null when none are available.
                m_outputsViewModel.SelectedOutputViewModel = m_outputsViewModel.AvailableOutputs
                        .FirstOrDefault(n => n.OutputType == m_audSettings.AudiometryGeneralSettings.DefaultOutputType)
                ?? m_outputsViewModel.AvailableOutputs.FirstOrDefault();
            }
        }

        /// <summary>
        /// Hardware stays set, so a later activation that gets the same device skips Construct and
        /// the player wiring through the setter's equality check.
        /// </summary>
        protected virtual void DeactivateHardware()
        {
            if (m_hardware != null)
            {
                Audiometer.Deactivate();
                m_audCore.Hardware = null;
            }
        }

        public override void Activate()
        {
            // The hardware is ready before the base activation runs.
            ActivateHardware();
            base.Activate();
        }

        public override void Deactivate()
        {
            // The device is released before the base deactivation runs.
            DeactivateHardware();
            base.Deactivate();
        }

        /// <summary>
        /// Simulated devices never warn. An uncalibrated transducer warns once per session.
        /// Otherwise the warning shows when the calibration is overdue, or once a day within the
        /// warning window. Example: calibrated 11 months ago, CalibrationPeriod 12 and
        /// CalibrationWarningPeriod 45: the due date is about a month away, which is before today
        /// plus 45 days, so the warning shows unless one already showed today.
        /// </summary>
        public void CheckCalibration(ITransducer transducer)
        {
            if (m_hardware.Device.IsSimulated)
            {
                return;
            }
            var calibration = transducer.Calibration;

            // Sets HasBeenWarned after the dialog, so later calls stop at the HasBeenWarned check,
            // unless the transducer is uncalibrated and not yet warned this session.
            void _ShowWarning()
            {
                var viewModel = new CalibrationMessageDialogViewModel(m_calibrationSettings)
                {
                    Transducer = transducer
                };
                SuiteProps.Dialog.ShowDialog(viewModel);
                calibration.HasBeenWarned = true;
            }

            if (!calibration.IsCalibrated() && !calibration.HasBeenWarnedInSession)
            {
                _ShowWarning();
                return;
            }

            if (calibration.HasBeenWarned)
                return;
            // The due date is the last calibration time plus CalibrationPeriod months.
            var calibrationAlert = transducer.Calibration.GetTime().AddMonths(m_calibrationSettings.CalibrationPeriod);
            var today = DateTime.Now;
            // Today moved forward by CalibrationWarningPeriod days; a due date before it lies
            // inside the warning window.
            var pretendToday = today.Date.AddDays(m_calibrationSettings.CalibrationWarningPeriod);

            // An overdue calibration warns even when a warning already showed today.
            if (calibrationAlert.CompareTo(today.Date) < 0)
            {
                _ShowWarning();
                return;
            }
            // Inside the window, a LastWarningTime on today's date suppresses a second warning
            // that day.
            if (calibration.LastWarningTime.HasValue)
            {
                var lastWarning = calibration.LastWarningTime.Value;
                if (lastWarning.Date == DateTime.Today)
                    return;
            }
            if (calibrationAlert.CompareTo(pretendToday) < 0)
            {
                _ShowWarning();
            }
        }
        /// <summary>
        /// A transducer counts as calibrated when it has a calibration; with DenyExpired set, only
        /// until it is due (the last calibration plus CalibrationPeriod months).
        /// </summary>
        public bool IsCalibrated(ITransducer transducer)
        {
            var calibration = transducer?.Calibration;
            if (calibration == null || !calibration.IsCalibrated())
                return false;
            // Example: with CalibrationPeriod 12 and a calibration 13 months old, this gives false
            // with DenyExpired set and true without it.
            return !m_calibrationSettings.DenyExpired
                   || DateTime.Now.Date < calibration.GetTime().AddMonths(m_calibrationSettings.CalibrationPeriod);
        }

        /// <summary>
        /// Masking needs a second channel on the audiometer, and a device that does not deny it.
        /// </summary>
        public bool IsMaskingSupported => Audiometer?.Channels.Count > 1
                                          && m_hardware.Device.GetInterface<IFeatureControl>()?.IsDenied(AudFeature.Masking) != true;

        public OutputsViewModel OutputsViewModel => m_outputsViewModel;

        /// <summary>
        /// True only when a monitors view model exists and it has a monitor.
        /// </summary>
        public bool HaveMonitors => m_monitorsViewModel?.Monitor != null;

        public void ShowMonitors()
        {
            if (HaveMonitors)
                m_moduleController.DialogHelper.ShowDialog(m_monitorsViewModel);
        }

        /// <summary>
        /// Whether the user may calibrate (else calibration information is shown).
        /// </summary>
        protected virtual bool CanCalibrate => m_accessManager.HighestAccessLevel.CanCalibrate();

        /// <summary>
        /// The selected test is deactivated before the dialog and activated again after it, so it
        /// does not run while calibrating. Simulated devices return before the test is touched.
        /// </summary>
        internal void Calibrate()
        {
            if (m_hardware.Device.IsSimulated)
                return;
            SelectedTest?.Deactivate(false);
            // IsRecalibrated takes the dialog's OK result; a cancel sets it to false and still
            // raises the change.
            if (CanCalibrate)
                IsRecalibrated = SuiteProps.Dialog.ShowDialog(new TransducerSelectViewModel(m_hardware, ModuleController.SettingsManager, OutputsViewModel?.Transducer)).IsOK();
            else
                SuiteProps.Dialog.ShowDialog(new CalibrationInfoViewModel(m_calibrationSettings));
            SelectedTest?.Activate(false);
        }

        private void OnGeneralAudSettingsPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            if (args.PropertyName == nameof(GeneralAudSettings.Standard))
                m_audCore.Standard = m_audSettings.GeneralAudSettings.Standard;
        }

        /// <summary>
        /// While the monitors dialog is shown, the keyboard overrider gets handlers that return
        /// false, and Escape hides the dialog. When the dialog closes, the flags are set back and
        /// both handlers are cleared.
        /// </summary>
        private void OnMonitorsViewModelPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            if (args.PropertyName == nameof(IDialogViewModel.IsShown))
            {
                var keyboardOverrider = SeldavexServiceProvider.Resolve<IKeyboardOverrider>();
                if (m_monitorsViewModel.IsShown)
                {
                    keyboardOverrider.OverrideKeyUp = key =>
                    {
                        return false;
                    };
                    keyboardOverrider.OverrideKeyDown = (key, repeat) =>
                    {
                        if (key.Key == System.Windows.Input.Key.Escape) m_monitorsViewModel.IsShown = false;
                        return false;
                    };
                    keyboardOverrider.Disable = true;
                    keyboardOverrider.PreviewMode = false;
                }
                else
                {
                    keyboardOverrider.Disable = false;
                    keyboardOverrider.PreviewMode = true;
                    keyboardOverrider.OverrideKeyDown = null;
                    keyboardOverrider.OverrideKeyUp = null;
                }
            }
        }
        #endregion

        #region Commands

        /// <summary>
        /// Commands handled here return true. While setup is shown, or for any other command, the
        /// base class decides. The toggles flip the stored view setting, so two presses restore it.
        /// </summary>
        protected override bool CommandExecuter(Commands commands)
        {
            if (!IsShowingSetup)
            {
                switch (commands)
                {
                    case Commands.ShowMonitor:
                        ShowMonitors();
                        return true;
                    case Commands.ShowTalkForward:
                        ShowTalkForward();
                        return true;
                    case Commands.UseSinglePlot:
                        AudSettings.AudiometryViewSettings.UseDualPlot = false;
                        return true;
                    case Commands.UseDualPlot:
                        AudSettings.AudiometryViewSettings.UseDualPlot = true;
                        return true;
                    case Commands.ToggleSingleDualPlot:
                        AudSettings.AudiometryViewSettings.UseDualPlot = !AudSettings.AudiometryViewSettings.UseDualPlot;
                        return true;
                    case Commands.ToggleShowBananaCurve:
                        AudSettings.AudiometryViewSettings.ShowSpeechBanana = !AudSettings.AudiometryViewSettings.ShowSpeechBanana;
                        return true;
                    case Commands.ToggleShowPhonemes:
                        AudSettings.AudiometryViewSettings.ShowSpeechPhonemes = !AudSettings.AudiometryViewSettings.ShowSpeechPhonemes;
                        return true;
                    case Commands.ToggleShowHearingLossLevel:
                        AudSettings.AudiometryViewSettings.ShowHearingLoss = !AudSettings.AudiometryViewSettings.ShowHearingLoss;
                        return true;
                }
            }
            return base.CommandExecuter(commands);
        }

        #endregion

        #region Fields

        /// <summary>
        /// Set through Hardware so that Construct and the player wiring run.
        /// </summary>
        protected IHardware m_hardware;
        protected IAudCore m_audCore;

        protected readonly AudSettings m_audSettings;
        protected readonly GeneralSettings m_generalSettings;
        protected readonly CalibrationSettings m_calibrationSettings;
        protected readonly InputCalibrationSettings m_inputCalibrationSettings;

        protected OutputsViewModel m_outputsViewModel;
        protected MonitorsViewModel m_monitorsViewModel;
        protected TalkForwardViewModel m_talkForwardViewModel;

        protected readonly global::Common.Playlists.PlaylistManager m_playlistManager;
        protected MediaPlayerViewModel m_filePlayerViewModel;
        protected MediaPlayerViewModel m_cdPlayerViewModel;

        /// <summary>
        /// Kept so the Hardware setter can refresh whether calibration is enabled.
        /// </summary>
        private ManualCommand m_calibrateCommand;
        /// <summary>
        /// Keeps AddActionButtons to one run across repeated Construct calls.
        /// </summary>
        private bool m_actionButtonsAdded;
        /// <summary>
        /// Built on the first read of AudSummary, with one entry for each ear.
        /// </summary>
        private IList<AudSummary> m_audSummary;
        private bool m_isRecalibrated;

        #endregion
    }
}
