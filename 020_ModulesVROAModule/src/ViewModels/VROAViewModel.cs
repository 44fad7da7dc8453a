/*
 * Runs the VROA module screen: it loads the common and VROA settings, builds the three test view
 * models and lists them as the module's tests, and adds the video, log and calibration actions.
 * Activate and Deactivate bracket the remote presentation server and IP broadcaster, which run
 * only when presentation is not local. While the module is active, changes to the common settings
 * restart them. Several bound flags, such as IsTraditionalVraLoggingEnabled,
 * IsRemoteClientConnected and IsLiveVideoEnabled, are computed on read, and change events from the
 * test view models, the remote server and the settings re-raise them. It also opens the live video
 * window, handles calibration, and reports video reward telemetry.
 */
using Modules.BaseModule.ViewModels.Common;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using Common.Config;
using Common.Config.Suite;
using Common.Config.TestSettings.Common;
using Common.Interfaces.Core.Aud;
using Common.Interfaces.Enums;
using Common.Interfaces.Hardware;
using Common.Localization.Properties;
using Common.SettingsUi.ViewModels;
using Common.SuiteTools;
using Modules.BaseModule;
using Modules.VROAModule.Base;
using Modules.VROAModule.Base.Remote;
using Modules.VROAModule.ViewModels.Setup;
using Modules.VROAModule.Views;
using Modules.AudBaseModule.ViewModels;
using System.Linq;
using System.Windows.Data;
using Seldavex.MvvmTools.Commands;
using Seldavex.MvvmTools.Helpers.Implementations;
using Seldavex.MvvmTools.Interfaces;
using Common.Icons;
using Common.Interfaces.ModuleInterface;
using Common.Interfaces.Setup;
using Cores.AudCalibration.ViewModels;

using AccessLevel = Common.Interfaces.Enums.AccessLevel;
using Task = System.Threading.Tasks.Task;

namespace Modules.VROAModule.ViewModels
{
    public class VROAViewModel : BaseAudViewModel
    {
        /// <summary>
        /// The selection getters compare SelectedTest against these instances by reference to
        /// decide which kind of test is active.
        /// </summary>
        private readonly IVROATestViewModel m_vraTestViewModel;
        private readonly TraditionalVRATestViewModel m_traditionalVRATestViewModel;
        private readonly ScreeningVRATestViewModel m_screeningVRATestViewModel;

        protected VRAVideoViewModel m_vraVideoViewModel;

        private readonly VRAPlaylistManager m_vraPlaylistManager;

        private VRARemoteServer m_remoteServer;
        private IPBroadcaster m_ipBroadcaster;
        private VROASetupViewModel m_setupViewModel;
        private ManualCommand m_calibrateCommand;
        private AuxControlViewModel m_auxControlViewModel;
        private readonly WindowsPositionSettings m_windowsPositionSettings;

        public VROAViewModel(Module module)
            : base(module)
        {
            VRACommonSettings = m_moduleController.SettingsManager.GetSetting<VRACommonSettings>();
            VROASettings = m_moduleController.SettingsManager.GetSetting<VROASettings>();
            m_windowsPositionSettings = m_moduleController.SettingsManager.GetSetting<WindowsPositionSettings>();

            SettingsViewModelFactory.Resources.Add(VRAResources.ResourceManager);

            // A single playlist manager is created here and handed out through VraPlaylistManager
            // for the life of this view model.
            m_vraPlaylistManager = new VRAPlaylistManager(false);
            
            //************************************ TEST VIEWMODELS***************************************
            m_vraTestViewModel = new IVROATestViewModel(m_moduleController, this);
            m_traditionalVRATestViewModel = new TraditionalVRATestViewModel(m_moduleController, this);
            m_screeningVRATestViewModel = new ScreeningVRATestViewModel(m_moduleController, this);

            // Needed so that IsTraditionalVraLoggingEnabled is re-raised when logging is switched
            // on that test while it is already selected.
            m_traditionalVRATestViewModel.PropertyChanged += OnTraditionalVRATestViewModelPropertyChanged;

            //************ TEST LISTS *******************
            ShownTestSettings = VROASettings.ShownTestSettings;
            // The order of adding fixes the order of Tests, which AddActionButtons walks to let
            // each VRA test add its own buttons.
            Tests.Add(m_vraTestViewModel);
            Tests.Add(m_traditionalVRATestViewModel);
            Tests.Add(m_screeningVRATestViewModel);
        }

        protected override string PlaylistManagerKey
        {
            get { return "VROA"; }
        }

        public bool IsTraditionalVraLoggingEnabled
        {
            // True only while the traditional test is both selected and logging; the log action is
            // bound to it.
            get { return SelectedTest == m_traditionalVRATestViewModel && m_traditionalVRATestViewModel.IsLoggingEnabled; }
        }

        public override SpeechMaterialSettings SpeechMaterialSettings
        {
            get { return VRACommonSettings.SpeechMaterialSettings; }
        }

        #region Action buttons
        protected override void AddActionButtons()
        {
            // Tests that are not BaseVRATestViewModel are skipped by the null-conditional call.
            foreach (var iTest in Tests)
            {
                (iTest as BaseVRATestViewModel)?.AddActionButtons();
            }

            // Binds the monitor video action to IsLiveVideoEnabled, which is raised again whenever
            // the MonitorCamera setting changes.
            Binding listCountCommandBinding = new Binding("IsLiveVideoEnabled") { Source = this };
            m_actions.Add(new BaseAction(Resources.MonitorVideo_WindowTitle,
                new ManualCommand(ShowLiveVideo),
                new VoVideoIcon(), null, listCountCommandBinding));

            Binding logCommandBinding = new Binding("IsTraditionalVraLoggingEnabled") { Source = this };
            m_actions.Add(new BaseAction(VRAResources.VROALogData,
                new ManualCommand(m_traditionalVRATestViewModel.ShowLoggingView),
                new LogIcon(), null, logCommandBinding));

            // The command can run only on a real device; Calibrate also checks for this itself.
            m_calibrateCommand = new ManualCommand(Calibrate, () => !m_hardware.Device.IsSimulated);
            m_extraActions.Add(new BaseAction(Resources.OpenCalibration,
                m_calibrateCommand, new CalibrationIcon(), null, null));

            m_tools = new ToolbarView(this);
        }
        #endregion

        public override IHardware Hardware
        {
            get => m_hardware;
            protected set 
            {
                // to prevent any infinite loops
                if (value == m_hardware)
                {
                    //hardware is already set, don't do anything
                    return;
                }
                // The base setter does the hardware switch, and then a Hardware change notice is
                // raised for bindings on this view model.
                base.Hardware = value;
                OnPropertyChanged("Hardware");
            }
        }

        protected override void ActivateHardware()
        {
            base.ActivateHardware();
        }

        protected override void OnTestSelected(ITest oldTest, ITest newTest)
        {
            // Both flags depend on SelectedTest and are computed on read, so they must be raised
            // again on each selection change.
            OnPropertyChanged("IsTraditionalVRA");
            OnPropertyChanged("IsTraditionalVraLoggingEnabled");
        }

        public bool IsTraditionalVRA
        {
            // True for any selected test other than the first VRA test, so the screening test
            // counts as traditional here.
            get { return SelectedTest != m_vraTestViewModel; }
        }

        private void StartRemoteServer()
        {
            // In local presentation mode nothing is started, whatever EnableIPBroadcast says.
            if (!VRACommonSettings.IsLocalPresentation)
            {
                // The null checks make repeated calls harmless: a running server or broadcaster is
                // left as it is.
                if (RemoteServer == null)
                {
                    RemoteServer = new VRARemoteServer();
                    RemoteServer.StartServer(VRACommonSettings.ControlPortNumber);
                }

                if (VRACommonSettings.EnableIPBroadcast)
                {
                    if (m_ipBroadcaster == null)
                    {
                        m_ipBroadcaster = new IPBroadcaster("$VRA");
                        // The broadcaster uses the control port, not PortNumber.
                        m_ipBroadcaster.StartServer(VRACommonSettings.ControlPortNumber);
                    }
                }
            }
        }

        private void StopRemoteServer()
        {
            // Both stops are null-safe, so this can run when nothing was started; RemoteServer is
            // cleared through its setter, which hands the change to ReplaceProperty with the
            // ClientCount handler.
            RemoteServer?.StopServer();
            RemoteServer = null;
            m_ipBroadcaster?.Stop();
            m_ipBroadcaster = null;
        }

        public override void Activate()
        {
            // The IsActive guard keeps the settings handler from being subscribed twice and the
            // server from being started again.
            if (IsActive)
            {
                return;
            }

            StartRemoteServer();

            VRACommonSettings.PropertyChanged += OnCommonSettingsPropertyChanged;

            base.Activate();

            // Falls back to the first available output when the default type is not among them,
            // and to null when the list is empty.
            m_outputsViewModel.SelectedOutputViewModel =
                m_outputsViewModel.AvailableOutputs.FirstOrDefault(n => n.OutputType ==
                                                                        VRACommonSettings.DefaultOutputType) ??
                m_outputsViewModel.AvailableOutputs.FirstOrDefault();
            
            if (VRACommonSettings.ScreenSettings.KeepScreenOn)
            {
                // With ES_CONTINUOUS, the Windows execution-state flags stay in force for this
                // thread until another call changes them, keeping the display and system from
                // sleeping.
                NativeWindowsHelper.SetThreadExecutionState(NativeWindowsHelper.EXECUTION_STATE.ES_CONTINUOUS
                                                            | NativeWindowsHelper.EXECUTION_STATE.ES_AWAYMODE_REQUIRED
                                                            | NativeWindowsHelper.EXECUTION_STATE.ES_DISPLAY_REQUIRED
                                                            | NativeWindowsHelper.EXECUTION_STATE.ES_SYSTEM_REQUIRED);
            }
        }

        public override void Deactivate()
        {
            if (!IsActive)
            {
                return;
            }

            // Unsubscribing before stopping means later settings changes made while inactive
            // cannot start the server again.
            VRACommonSettings.PropertyChanged -= OnCommonSettingsPropertyChanged;

            StopRemoteServer();

            // The video view model is created only on first use, so the window is closed only if
            // it was ever shown.
            if (m_vraVideoViewModel != null)
            {
                SuiteProps.Dialog.CloseWindow(m_vraVideoViewModel);
            }

            base.Deactivate();
        }

        private void OnTraditionalVRATestViewModelPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            if (args.PropertyName == "IsLoggingEnabled")
            {
                OnPropertyChanged("IsTraditionalVraLoggingEnabled");
            }
        }

        private void OnCommonSettingsPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            switch (args.PropertyName)
            {
                // Example: switching to remote presentation with EnableIPBroadcast true starts
                // both the server and the broadcaster on ControlPortNumber; switching back stops
                // and clears both.
                case "IsLocalPresentation":
                    if (VRACommonSettings.IsLocalPresentation)
                    {
                        m_remoteServer?.StopServer();
                        m_remoteServer = null;
                        m_ipBroadcaster?.Stop();
                        m_ipBroadcaster = null;
                    }
                    else
                    {
                        StartRemoteServer();
                    }
                    break;
                case "ControlPortNumber":
                    //restart server
                    StopRemoteServer();
                    StartRemoteServer();
                    break;
                case "EnableIPBroadcast":
                    // The broadcaster is always dropped first and recreated only when broadcast is
                    // on and presentation is remote, so turning broadcast off leaves the remote
                    // server running.
                    if (m_ipBroadcaster != null)
                    {
                        m_ipBroadcaster.Stop();
                        m_ipBroadcaster = null;
                    }
                    if (VRACommonSettings.EnableIPBroadcast && !VRACommonSettings.IsLocalPresentation)
                    {
                        m_ipBroadcaster = new IPBroadcaster("$VRA");
                        m_ipBroadcaster.StartServer(VRACommonSettings.ControlPortNumber);
                    }
                        
                    break;
                case "MonitorCamera":
                    // IsLiveVideoEnabled is computed from MonitorCamera, so its binding must be
                    // told to read it again.
                    OnPropertyChanged("IsLiveVideoEnabled");
                    break;
            }

        }

        public VRAPlaylistManager VraPlaylistManager
        {
            get { return m_vraPlaylistManager; }
        }

        public VROASettings VROASettings { get; }
        public VRACommonSettings VRACommonSettings { get; }

        public VRARemoteServer RemoteServer
        {
            get { return m_remoteServer; }

            set
            {
                // ReplaceProperty receives OnVRARemoteServerPropertyChanged along with the new
                // server, and that handler raises IsRemoteClientConnected when ClientCount
                // changes.
                ReplaceProperty(value, ref m_remoteServer, OnVRARemoteServerPropertyChanged);
            }
        }

        public bool IsRemoteClientConnected
        {
            // False when no server exists, which is always the case in local presentation mode.
            get { return m_remoteServer != null && m_remoteServer.ClientCount > 0; }
        }

        private void OnVRARemoteServerPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "ClientCount")
            {
                OnPropertyChanged("IsRemoteClientConnected");
            }
        }

        public bool IsLiveVideoEnabled =>
            VROASetupViewModel.IsValidCameraName(VRACommonSettings.MonitorCamera);

        private void ShowLiveVideo()
        {
            // The same video view model is reused each time the window is opened.
            if (m_vraVideoViewModel == null)
            {
                m_vraVideoViewModel = new VRAVideoViewModel(this);
            }

            SuiteProps.Dialog.ShowWindow(m_vraVideoViewModel, (window, isOpen) =>
            {
                if (isOpen)
                {
                    // An empty Rect is treated as no saved position, so the window opens where the
                    // dialog service places it.
                    if (m_windowsPositionSettings.MonitorVideoWindowPosition.Position != new System.Windows.Rect())
                    {
                        SuiteProps.Dialog.SetPosition(window, m_windowsPositionSettings.MonitorVideoWindowPosition.Position, true);
                    }
                    m_vraVideoViewModel.Activate();
                }
                else
                {
                    // On close, the window position is stored in the settings before the video
                    // view model is deactivated, so the next opening can restore it.
                    m_windowsPositionSettings.MonitorVideoWindowPosition.Position = SuiteProps.Dialog.GetPosition(window);
                    m_vraVideoViewModel.Deactivate();
                }
            }, false);
        }

        protected override void ShowSetup(bool show, ISetup selectedSetup = null)
        {
            if (show)
            {
                // The setup view model exists only after GenerateGeneralSetup has run, so the
                // filter is skipped before that.
                m_setupViewModel?.FilterSetups();
            }
            
            base.ShowSetup(show, selectedSetup);
        }

        protected override void OnTestsToShowCollectionChanged(object sender, NotifyCollectionChangedEventArgs args)
        {
            base.OnTestsToShowCollectionChanged(sender, args);
        }

        /// <summary>
        /// Hides the base command with one that calls this class's ShowTalkForward; each read
        /// creates a new Command.
        /// </summary>
        public new Command TalkForwardCommand => new Command(ShowTalkForward);

        public override void ShowTalkForward()
        {
            // Reward tests show their aux control instead of the base talk-forward behaviour.
            if (SelectedTest is BaseVRARewardTestViewModel selectedTest)
            {
                selectedTest.ShowAuxControl();
            }
            else
            {
                base.ShowTalkForward();
            }
        }

        protected override bool CanCalibrate
        {
            get
            {
                // Technician level or lower can never calibrate; above that, a writable
                // calibration storage is required, and a missing hardware or interface also gives
                // false.
                if (m_accessManager.CurrentAccessLevel <= AccessLevel.Technician)
                    return false;
                var calibrationStorage = m_hardware?.Device.GetInterface<IAudiometerCalibrationStorage>();
                return calibrationStorage != null && !calibrationStorage.IsReadOnly;
            }
        }

        internal void Calibrate()
        {
            if (m_hardware.Device.IsSimulated)
            {
                return;
            }

            if (CanCalibrate)
            {
                SuiteProps.StartWaitCursor();
                // The selected test is deactivated while the transducer dialog is open and
                // activated again afterwards, whatever the dialog result.
                SelectedTest.Deactivate(false);
                IList<OutputType> allowedHeadphones = null;
                // When the base class would not allow calibration, only the FF and Playback
                // outputs are offered; otherwise null is passed for the allowed list.
                if (!base.CanCalibrate)
                    allowedHeadphones = new List<OutputType> { OutputType.FF, OutputType.Playback };

                TransducerSelectViewModel transducerSelectViewModel =
                    new TransducerSelectViewModel(m_hardware, m_moduleController.SettingsManager,
                        OutputsViewModel?.Transducer, allowedHeadphones);
                bool result = SuiteProps.Dialog.ShowDialog(transducerSelectViewModel).IsOK();
                SelectedTest.Activate(false);
                // IsRecalibrated is set from whether the dialog closed with OK.
                IsRecalibrated = result;
            }
            else
            {
                // Without permission or a writable storage, a read-only calibration info dialog is
                // shown instead.
                SuiteProps.Dialog.ShowDialog(new CalibrationInfoViewModel(m_calibrationSettings));
            }
        }

        public AuxControlViewModel AuxControlViewModel
        {
            get { return m_auxControlViewModel;}
        }

        internal void CreateAuxControlViewModel()
        {
            if (m_auxControlViewModel == null)
            {
                // Created once and kept; it edits the common AuxControlSettings instance and uses
                // the monitors view model.
                m_auxControlViewModel = new AuxControlViewModel(VRACommonSettings.AuxControlSettings, m_monitorsViewModel);
            }
        }

        /// <summary>
        /// TelemetryMetrics reports this count only when it is above zero.
        /// </summary>
        internal int m_videoRewardPlayed = 0;

        protected override IList<(string, object)> TelemetryMetrics
        {
            get
            {
                var dictionary = new Dictionary<string, object>();
                // Example: in remote mode with 2 rewards played, the dictionary holds Presentation
                // "Remote" and RewardsPlayed "2", with no screen or rendering entries.
                dictionary["Presentation"] = VRACommonSettings.IsLocalPresentation ? "Local" : "Remote";
                if (m_videoRewardPlayed > 0)
                {
                    dictionary["RewardsPlayed"] = $"{m_videoRewardPlayed}";
                }
                if (VRACommonSettings.IsLocalPresentation)
                {
                    if (VRACommonSettings.ScreenSettings.Screens != null)
                    {
                        // Select is lazy, so the screen strings are produced only when the
                        // telemetry consumer enumerates the value.
                        dictionary["Screens"] = VRACommonSettings.ScreenSettings.Screens.Select(s => s.ToString());
                    }
                    dictionary["Rendering"] = VRACommonSettings.ScreenSettings.ForceSoftwareRendering ? "Software" : "Hardware";
                }

                // All metrics go out as one entry named VideoRewards whose value is the whole
                // dictionary.
                return new List<(string, object)>() { ("VideoRewards", dictionary) };
            }
        }

        protected override ISetup GenerateGeneralSetup()
        {
            // The setup view model is created on the first call and reused after that, which also
            // makes it available to ShowSetup for filtering.
            return m_setupViewModel ?? (m_setupViewModel = new VROASetupViewModel(this));
        }
    }
}
