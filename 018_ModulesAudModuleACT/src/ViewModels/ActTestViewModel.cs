/*
 * Runs a two-channel, both-ear test on the audiometer and records its results. Activate configures
 * both audiometer channels to play the ActControl's external signal. It also creates the
 * ActControl and its response control once and subscribes to their change notifications. Start and
 * Stop toggle a run: Start drives ActControl and the response control, and the response control's
 * state decides IsTestActionEnabled, which gates stimulation and contrast steps. Results go into
 * ActCurveData, which is added to an ActDataSet held by the session. Once a score exists, a
 * psychometric-function dialog can be opened. A separate demo mode presents stimuli outside a run,
 * and every Stop resets it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;

using Seldavex.MvvmTools.Collections.Interfaces;
using Seldavex.MvvmTools.Commands;
using Seldavex.MvvmTools.Controls;
using Seldavex.MvvmTools.Interfaces;

using Modules.BaseModule.ViewModels.Common;

using Common.Config.TestSettings.Aud.Common;
using Common.Config.TestSettings.Common;

using Common.Data.Aud.ACT;
using Common.Data.Helpers;

using Common.Interfaces.Core.Aud;
using Common.Interfaces.Core.Common;
using Common.Interfaces.Data;
using Common.Interfaces.Enums;
using Common.Interfaces.Hardware;
using Common.Interfaces.ModuleInterface;
using Common.Interfaces.Setup;

using Common.SelviTixUiElements.Module.ViewModels.Aud.ACT;

using Common.Localization.Properties;

using Common.SuiteTools;

using Modules.AudBaseModule.ViewModels;

using Modules.AudModule.ACT.Models;

using Modules.AudModule.ACT.Views;

using Common.Icons;

namespace Modules.AudModule.ACT.ViewModels
{
    /// <summary>
    /// The ACT test view model.
    /// </summary>
    public class ActTestViewModel : BaseAudiometryTestViewModel, IActDataViewModel
    {
        /// <summary>
        /// Help page keys passed to ModuleController.ShowHelp by NCLHelpCommand and
        /// DemoInformationCommand.
        /// </summary>
        private const string NclHelpPage = "Aud.ACT.Guidance";
        private const string DemoInfoHelpPage = "Aud.ACT.Instructions";

        /// <summary>
        /// Created lazily by the ActGraphViewModel getter; the ActControl setter pushes a replaced
        /// control into it only once it exists.
        /// </summary>
        private ActGraphViewModel m_actGraphViewModel;

        private ActControl m_actControl;
        /// <summary>
        /// Created together with the ActControl on the first Activate and reused afterwards; its
        /// IsWaitingForResponse and PatientResponseState changes decide IsTestActionEnabled while a
        /// run is active.
        /// </summary>
        private ActResponseControl m_responseControl;
        private ActDataSet m_actDataSet;
        private ActCurveData m_actCurveData;


        /// <summary>
        /// Starts as Stop, so a Stop call before any demo reaches SetDemoMode(Stop) and returns at
        /// its same-mode guard without touching ActControl.
        /// </summary>
        private DemoMode m_demoMode = DemoMode.Stop;

        private bool m_isStimulateEnabled;

        /// <summary>
        /// Cache for IsFeatureAllowed: null until the first read, then the computed answer is kept
        /// for the life of this instance, so later hardware or license changes are not picked up.
        /// </summary>
        private bool? m_isFeatureAvailable;


        /// <summary>
        /// Kept as a field so UpdateCommands can refresh its can-execute state, which follows
        /// HaveActScore.
        /// </summary>
        private readonly Command m_psychoCommand;

        /// <summary>
        /// Creates a new ACTViewModel
        /// </summary>
        /// <param name="moduleController">IModuleController to use.</param>
        /// <param name="audViewModel">AudViewModel to use.</param>
        public ActTestViewModel(IModuleController moduleController, BaseAudViewModel audViewModel)
            : base(TestId.Act, moduleController, audViewModel)
        {
            m_isLevelBinaural = true;

            // The psychometric action is enabled only while a score exists; its command is created
            // inline and stored in m_psychoCommand at the same time.
            ExtraActions.Add(new BaseAction(Resources.PsychometricFunction,
                m_psychoCommand = new Command(() => ShowPsychoFunction(), () => HaveActScore), new SCurveIcon()));

            StopCommand = new Command(Stop);

            // Contrast steps of +1 and -1 can run only while IsTestActionEnabled is true;
            // MoveContrastLevel additionally bounds the resulting level.
            ContrastLevelUpCommand = new Command(() => MoveContrastLevel(1), () => IsTestActionEnabled);
            ContrastLevelDownCommand = new Command(() => MoveContrastLevel(-1), () => IsTestActionEnabled);

            NCLHelpCommand = new Command(() => ModuleController.ShowHelp(NclHelpPage));
            DemoInformationCommand = new Command(() => ModuleController.ShowHelp(DemoInfoHelpPage));
        }

        public override bool IsFeatureAllowed
        {
            get
            {
                if (m_isFeatureAvailable.HasValue)
                    return m_isFeatureAvailable.Value;

                bool featureAvailable = false;
                // Requires a non-screener, the base permission and an audiometer with more than
                // one channel, since the test drives Channel1 and Channel2; a null audiometer
                // makes the lifted comparison false.
                if (!BaseAudViewModel.IsScreener &&
                    base.IsFeatureAllowed &&
                    BaseAudViewModel.Audiometer?.Channels.Count > 1)
                {
                    // The device feature check is tried first; a null anywhere in the chain
                    // compares unequal to true and counts as not allowed.
                    featureAvailable = ModuleController.GetHardware(ModuleId.Aud)?.Device?.
                                           GetInterface<IFeatureControl>()?.
                                           IsAllowed(TestId.Act) == true;

                    if (!featureAvailable)
                    {
                        // Fallback: a license file in the company data path, named from company
                        // name plus program key with a .lic extension; allowed only if the check
                        // succeeds and the returned dictionary has an "ACT" key.
                        Dictionary<string, dynamic> stuff;
                        featureAvailable =
                            LicenseKey.CheckLicense(null,
                                System.IO.Path.Combine(Configuration.CompanyDataPath,
                                    Configuration.CompanyName + Configuration.ProgramKey + ".lic"), out stuff) &&
                            stuff != null && stuff.ContainsKey("ACT");
                    }
                }
                m_isFeatureAvailable = featureAvailable;

                return featureAvailable;

            }
        }

        private void MoveContrastLevel(int dir)
        {
            // Accepts levels from -4 to 16 inclusive and silently ignores steps outside that
            // range; at 16 a +1 step gives 17, which is rejected, so the level stays 16.
            int newLevel = ActControl.ContrastLevel + dir;

            if (newLevel >= -4 && newLevel <= 16)
                ActControl.ContrastLevel = newLevel;
        }

        /// <summary>
        /// Gets the IDataSet.
        /// </summary>
        protected override IDataSet IDataSet
        {
            // Same backing field as DataSet, exposed to the base through its interface type.
            get { return m_actDataSet; }
        }

        /// <summary>
        /// Gets/sets the DataSet.
        /// </summary>
        public ActDataSet DataSet
        {
            get { return m_actDataSet; }
            set { SetProperty(value, ref m_actDataSet); }
        }

        /// <summary>
        /// Gets/sets the ActCurveData.
        /// </summary>
        public ActCurveData ActCurveData
        {
            get { return m_actCurveData; }

            set
            {
                // Only when the value actually changed is a non-null curve appended, and only if
                // DataSet lacks it, so the assignment in UpdateDataSet from DataSet.FirstOrDefault
                // adds nothing; DataSet must be set before a non-null curve is assigned, and
                // assigning null leaves DataSet unchanged.
                if (SetProperty(value, ref m_actCurveData))
                {
                    // Add the data to the DataSet.
                    if (m_actCurveData != null && !DataSet.Contains(m_actCurveData))
                        DataSet.Add(m_actCurveData);
                }

            }
        }

        /// <summary>
        /// Gets the IsMaskingSupported flag.
        /// </summary>
        public override bool IsMaskingSupported
        {
            // Fixed capability answers: no masking, a second level that exists but is not shown,
            // and both ears at once, matching the two-channel setup in Activate.
            get { return false; }
        }

        /// <summary>
        /// Gets the IsLevel2Supported flag.
        /// </summary>
        public override bool IsLevel2Supported
        {
            get { return true; }
        }

        /// <summary>
        /// Gets the ShowLevel2 flag.
        /// </summary>
        public override bool ShowLevel2
        {
            get { return false; }
        }

        /// <summary>
        /// Gets the Earside.
        /// </summary>
        public override Earside Earside
        {
            get { return Earside.Both; }
        }

        /// <summary>
        /// Gets/sets the ActControl.
        /// </summary>
        public ActControl ActControl
        {
            get { return m_actControl; }
            set
            {
                // Same-instance guard keeps the PropertyChanged handler from being subscribed
                // twice.
                if (m_actControl == value)
                    return;

                // The old control is unsubscribed before the swap so it no longer reaches
                // OnActControlPropertyChanged.
                if (m_actControl != null)
                    m_actControl.PropertyChanged -= OnActControlPropertyChanged;

                m_actControl = value;

                if (m_actControl != null)
                    m_actControl.PropertyChanged += OnActControlPropertyChanged;

                // Only an already created graph needs the update; otherwise the ActGraphViewModel
                // getter passes m_actControl when it builds the graph.
                if (m_actGraphViewModel != null)
                    m_actGraphViewModel.ActTestViewModel = m_actControl;

                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Activates the test.
        /// </summary>
        /// <param name="loadDefault">True to load the test defaults.</param>
        public override void Activate(bool loadDefault = true)
        {
            // Reentry guard; it also keeps the response-control subscription below from being
            // added twice.
            if (IsActive)
                return;

            // Both ears and high-frequency audio mode are forced before the channels are
            // configured, whatever the previous test left.
            m_audViewModel.EarsideController.Earside = Earside.Both;
            AudioMode = AudioMode.HighFreq;

            // The audiometer interface is fetched again when there is none or the hardware
            // changed, and the Level2 commands are refreshed so their can-execute reflects the new
            // audiometer.
            if (m_audiometer == null || m_audiometer.Hardware != m_audViewModel.Hardware)
            {
                m_audiometer = m_audViewModel.Hardware.Device.GetInterface<IAudiometer>();
                Level2DownCommand.Update();
                Level2UpCommand.Update();
            }

            // ActControl and the response control are created only once and reused; the response
            // control is bound to PatientResponse.
            if (m_actControl == null)
            {
                ActControl = new ActControl(this);
                m_responseControl = new ActResponseControl(ActControl, PatientResponse);
            }

            // Added on every activation and removed in Deactivate, so the two must stay paired.
            m_responseControl.PropertyChanged += OnResponseControlPropertyChanged;

            if (m_outputsViewModel == null)
                SetOutputsViewModel();

            using (SuspendUpdate suspend = new SuspendUpdate(m_audiometer))
            {
                m_audiometer.AudioMode = AudioMode;

                // Signal type and level are reset from the general settings only when loadDefault
                // is true; otherwise the earlier values remain.
                if (loadDefault)
                {
                    SignalType = AudiometryGeneralSettings.DefaultSignalType;
                    SetDefaultLevels();
                }

                // Both channels are set alike except for left or right output and input channel 0
                // or 1; both play ActControl.ExternalSignal at 62.5, with presentation off until
                // Start or a demo mode turns it on.
                Channel1.IsSignalPresented = false;
                Channel1.OutputChannel = m_outputsViewModel.CreateOutputChannel(Earside.Left);
                Channel1.PulseType = PulseType.Continuous;
                Channel1.SignalType = SignalType.CarrierAndSidebandCorrelated;
                Channel1.ExternalAudioStream = ActControl.ExternalSignal;
                Channel1.EqualizerType = SpeechEqType.Speech;
                Channel1.InputChannel = 0;
                Channel1.Level = 62.5;

                Channel2.IsSignalPresented = false;
                Channel2.OutputChannel = m_outputsViewModel.CreateOutputChannel(Earside.Right);
                Channel2.PulseType = PulseType.Continuous;
                Channel2.SignalType = SignalType.CarrierAndSidebandCorrelated;
                Channel2.ExternalAudioStream = ActControl.ExternalSignal;
                Channel2.EqualizerType = SpeechEqType.Speech;
                Channel2.InputChannel = 1;
                Channel2.Level = 62.5;
            }

            if (PatientResponse != null)
                PatientResponse.IsEnabled = true;

            // The base activation runs only after the channels are configured.
            base.Activate(loadDefault);

            // TestAudioMode changes are followed only while active; Deactivate removes this
            // handler.
            AudiometryGeneralSettings.PropertyChanged += OnAudiometryGeneralSettingsPropertyChanged;

            CreateDelayedTestTimer();
            ActControl.Activate();

            // StartStopActionEnabled depends on ActControl.IsValid, and the control now exists, so
            // listeners are told to re-read it.
            OnPropertyChanged(nameof(StartStopActionEnabled));

            UpdateCommands();
        }

        /// <summary>
        /// Deactivates the module.
        /// </summary>
        /// <param name="resetTest">True to reset test data.</param>
        public override void Deactivate(bool resetTest)
        {
            // Stop runs first so the run or demo ends and signals are off before the base
            // deactivates.
            Stop();
            base.Deactivate(resetTest);

            // Equalizers are cleared only when an audiometer interface was ever obtained.
            if (m_audiometer != null)
            {
                Channel1.EqualizerType = null;
                Channel2.EqualizerType = null;
            }

            if (m_responseControl != null)
            {
                m_responseControl.PropertyChanged -= OnResponseControlPropertyChanged;
                m_responseControl.Stop();
            }

            if (PatientResponse != null)
                PatientResponse.IsEnabled = false;

            if (AudiometryGeneralSettings.AutoDeactivateSilentKeys)
                AudiometryGeneralSettings.UseSilentKeys = false;

            // On reset, every summary entry drops its output view model.
            if (resetTest)
            {
                foreach (var audSummary in BaseAudViewModel.AudSummary)
                    audSummary.OutputViewModel = null;
            }

            // Null-conditional because the control does not exist if the test was never activated.
            ActControl?.Deactivate();

            AudiometryGeneralSettings.PropertyChanged -= OnAudiometryGeneralSettingsPropertyChanged;
        }


        protected override void SetOutputsViewModel()
        {
            // Built only once, with three restricted output types and a master filter list of the
            // device's AC outputs, which is null when the device or its outputs are missing.
            if (OutputsViewModel == null)
            {
                IObservableCollection<OutputType> outputs = m_audSettings.GeneralAudSettings.TransducerSettings.UsedOutputs;
                BaseAudViewModel baseAudViewModel = m_audViewModel;
                TransducerSettings transducerSettings = m_audSettings.GeneralAudSettings.TransducerSettings;
                List<OutputType> restrictedOutputTypes = new List<OutputType>(3) { OutputType.OTEph, OutputType.OTEphComply, OutputType.OTComplyImpedance };
                List<OutputType> masterFilterOutputTypes = Hardware.Device?.Outputs?.Where(o => o.TransducerType().IsAC()).ToList();
                OutputsViewModel = new OutputsViewModel(outputs, baseAudViewModel, transducerSettings, restrictedOutputTypes, masterFilterOutputTypes);
                // Picks the default output type from the settings, falling back to the first
                // available output, or null if there are none.
                OutputsViewModel.SelectedOutputViewModel = OutputsViewModel.AvailableOutputs.FirstOrDefault(n => n.OutputType == AudiometryGeneralSettings.DefaultOutputType) ??
                                                           OutputsViewModel.AvailableOutputs.FirstOrDefault();
            }
        }

        protected override void SetDefaultLevels()
        {
            Level = AudiometryGeneralSettings.DefaultLevel;
        }

        protected override int RoundLevel(double dbValue, double? min, double? max, int? units = null)
        {
            // Whatever units the caller passes, rounding always uses 1.
            return base.RoundLevel(dbValue, min, max, 1);
        }

        private void OnActControlPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            // Only an ActScore change does something: it notifies HaveActScore and refreshes
            // commands so the psychometric action can enable. The other listed names are ignored.
            switch (args.PropertyName)
            {
                case nameof(ActControl.IsStarted):
                case nameof(ActControl.IsStimulusPlaying):
                case nameof(ActControl.IsStimulating):
                    break;
                case nameof(ActControl.ActScore):
                    OnPropertyChanged(nameof(HaveActScore));
                    UpdateCommands();
                    break;
            }
        }

        private void OnResponseControlPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            switch (args.PropertyName)
            {
                case nameof(ActResponseControl.IsWaitingForResponse):
                case nameof(ActResponseControl.PatientResponseState):
                    // Enabled only while running, not waiting for a response and with no patient
                    // response state; e.g. running, not waiting, PatientResponseState true gives
                    // false. Commands are refreshed only when the value flips.
                    bool test = IsTestActionEnabled;

                    IsTestActionEnabled = IsRunning && !m_responseControl.IsWaitingForResponse && !m_responseControl.PatientResponseState;

                    if (test != IsTestActionEnabled)
                        UpdateCommands();
                    break;
            }
        }

        /// <summary>
        /// Gets the ActGraphViewModel.
        /// </summary>
        public ActGraphViewModel ActGraphViewModel
        {
            // If read before Activate, the graph is built with a null control, and the ActControl
            // setter later fills it in.
            get { return m_actGraphViewModel ?? (m_actGraphViewModel = new ActGraphViewModel(this, m_actControl)); }
        }

        /// <summary>
        /// Clears the DataSet.
        /// </summary>
        public override void ClearData()
        {
            // A null DataSet counts as having no data; the curve is nulled after clearing, so the
            // ActCurveData setter adds nothing back.
            if (DataSet?.HasData ?? false)
            {
                DataSet.Clear();
                ActCurveData = null;
            }
        }

        protected override void CreateSidePanels()
        {
            // Exactly one controls panel is created, on the first call, and selected as the active
            // panel.
            if (m_sidePanels.Count == 0)
            {
                m_sidePanels.Add(new BaseSidePanel(new ControlsIcon(), new Views.SidePanels.Controls(this)));

                ActiveSidePanel = m_sidePanels[0];
            }
        }

        private void OnAudiometryGeneralSettingsPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            switch (args.PropertyName)
            {
                // Only TestAudioMode is handled, converted with the current OutputType.
                case nameof(AudiometryGeneralSettings.TestAudioMode):
                    AudioMode = AudiometryGeneralSettings.TestAudioMode.ToAudioMode(OutputType);
                    break;
            }
        }

        /// <summary>
        /// Empty override: audio mode changes trigger nothing extra in this test.
        /// </summary>
        protected override void OnAudioModeChanged()
        {
        }

        protected override void UpdateOutputType(OutputType outputType)
        {
            // Changing the output stops any run or demo, rebuilds both channel outputs and
            // recomputes the audio mode for the new type. It then updates filters, notifies
            // Transducer and resets the level, all inside one audiometer suspension.
            Stop();
            using (new SuspendUpdate(m_audiometer))
            {
                Channel1.OutputChannel = m_outputsViewModel.CreateOutputChannel(Earside.Left);
                Channel2.OutputChannel = m_outputsViewModel.CreateOutputChannel(Earside.Right);
                AudioMode = AudiometryGeneralSettings.TestAudioMode.ToAudioMode(outputType);

                ActControl.UpdateFilters();
                OnPropertyChanged(nameof(Transducer));
                SetDefaultLevels();
            }
        }

        /// <summary>
        /// Demo states; Stop means no demo is playing and is the initial value.
        /// </summary>
        enum DemoMode
        {
            Noise,
            Signal,
            Combined,
            Stop
        }

        /// <summary>
        /// Gets/sets the IsDemoNoise flag.
        /// </summary>
        public bool IsDemoNoise
        {
            // Each setter ignores the assigned value: any assignment, even false, selects that
            // mode.
            get { return m_demoMode == DemoMode.Noise; }
            set { SetDemoMode(DemoMode.Noise); }
        }

        /// <summary>
        /// Gets/sets the DemoSignal flag.
        /// </summary>
        public bool IsDemoSignal
        {
            get { return m_demoMode == DemoMode.Signal; }
            set { SetDemoMode(DemoMode.Signal); }
        }

        /// <summary>
        /// Gets/sets the IsDemoCombined flag.
        /// </summary>
        public bool IsDemoCombined
        {
            get { return m_demoMode == DemoMode.Combined; }
            set { SetDemoMode(DemoMode.Combined); }
        }

        private void SetDemoMode(DemoMode demoMode)
        {
            // Same-mode guard; it also makes repeated Stop calls cheap.
            if (demoMode == m_demoMode)
                return;

            m_demoMode = demoMode;

            // All three flags are notified because one change can flip two of them.
            OnPropertyChanged(nameof(IsDemoNoise));
            OnPropertyChanged(nameof(IsDemoSignal));
            OnPropertyChanged(nameof(IsDemoCombined));

            // Each non-Stop case calls Stimulate with its own arguments and then turns on
            // presentation on both channels. Stop ends stimulation, turns both channels off and
            // returns early.
            switch (demoMode)
            {
                case DemoMode.Noise:
                    ActControl.Stimulate(noise: false, speech: false);
                    break;
                case DemoMode.Signal:
                    ActControl.Stimulate(noise: true, 16, speech: true);
                break;
                case DemoMode.Combined:
                    ActControl.Stimulate(noise: true, 9, true);
                    break;
                case DemoMode.Stop:
                    ActControl.Stimulate(noise: false, speech: false);
                    Channel1.IsSignalPresented = false;
                    Channel2.IsSignalPresented = false;
                    return;
            }

            Channel1.IsSignalPresented = true;
            Channel2.IsSignalPresented = true;
        }

        /// <summary>
        /// Gets/sets the IsTestActionEnabled
        /// </summary>
        public bool IsTestActionEnabled
        {
            get { return m_isStimulateEnabled; }
            set { SetProperty(value, ref m_isStimulateEnabled); }
        }

        protected override void Test(bool start)
        {
            // Does nothing outside a run or for start false. A start press uses up the enablement
            // before stimulating, so further presses are ignored until the response control's
            // changes enable it again.
            if (!IsRunning)
                return;

            if (start)
            {
                if (!IsTestActionEnabled)
                    return;

                IsTestActionEnabled = false;

                UpdateCommands();

                ActControl.Stimulate(noise: true, speech: false);
            }
        }

        private void Start()
        {
            // Guard, then the previous curve is cleared, the control started and both channels
            // presented. After that the test action is enabled and response tracking begins.
            if (IsRunning)
                return;

            IsRunning = true;
            ActCurveData?.Clear();

            ActControl.StartTest();

            Channel1.IsSignalPresented = true;
            Channel2.IsSignalPresented = true;

            IsTestActionEnabled = true;

            m_responseControl.Start();

            IsRunning = true;
        }

        public void StopTest()
        {
            Stop();
        }

        protected override void Stop()
        {
            // With no run active, only the demo mode is reset.
            if (!IsRunning)
            {
                SetDemoMode(DemoMode.Stop);
                return;
            }

            // Ends the run: signals off, running and test action cleared, control and response
            // tracking stopped, and then any demo reset.
            Channel1.IsSignalPresented = false;
            Channel2.IsSignalPresented = false;

            IsRunning = false;

            IsTestActionEnabled = false;

            ActControl.StopTest();
            m_responseControl.Stop();

            SetDemoMode(DemoMode.Stop);
        }

        public override bool StartStopActionEnabled
        {
            // Start/stop also requires the ActControl to report itself valid.
            get { return base.StartStopActionEnabled && ActControl.IsValid; }
        }

        protected override void StartStop(bool test)
        {
            // Acts only when test is true, toggling between Stop and Start.
            if (test)
            {
                if (IsRunning)
                {
                    Stop();
                    return;
                }

                Start();
            }
        }

        /// <summary>
        /// Updates the DataSet from the session.
        /// </summary>
        /// <param name="session">ISession to use, or null to use the first session.</param>
        public override void UpdateDataSet(ISession session)
        {
            // A null session falls back to the first Aud session; if there is still none, nothing
            // changes.
            if (session == null)
                session = m_moduleController.Sessions.FirstOrDefault(n => n.ModuleId == ModuleId.Aud);

            if (session == null)
                return;

            // The session is stamped with the current hardware name and serial before its data set
            // is looked up.
            session.DeviceName = Hardware.Name;
            session.DeviceSerial = Hardware.Device?.GetInterface<IProductInfo>()?.Serial;

            // The session's existing ACT data set is reused, or a new one is created and added;
            // ActCurveData then becomes its first curve, or null if it has none.
            DataSet = session.FirstOrDefault(d => d.TestId == TestId.Act) as ActDataSet;
            if (DataSet == null)
            {
                DataSet = new ActDataSet();
                session.Add(DataSet);
            }

            ActCurveData = DataSet.FirstOrDefault();
        }

        /// <summary>
        /// Performs a command.
        /// </summary>
        /// <param name="command">The command to perform.</param>
        /// <returns>True if the command was performed, false otherwise.</returns>
        public override bool CommandExecuter(Commands command)
        {
            // Start acts as a test press while running, only if enabled, and otherwise starts a
            // run. Contrast commands run only while enabled but still return true. SpeechPileup
            // and SingleScreen return true without acting, and all other commands go to the base.
            switch (command)
            {
                case Commands.Start:
                    if (IsRunning)
                    {
                        if (IsTestActionEnabled)
                            Test(true);
                    }
                    else
                        Start();
                    return true;
                case Commands.Stop:
                    Stop();
                    return true;
                case Commands.ContrastUp:
                    if (IsTestActionEnabled)
                        ContrastLevelUpCommand?.Execute(null);

                    return true;
                case Commands.ContrastDown:
                    if (IsTestActionEnabled)
                          ContrastLevelDownCommand?.Execute(null);
                    return true;
                case Commands.SpeechPileup:
                    break;
                case Commands.SingleScreen:
                    break;
                default:
                    return base.CommandExecuter(command);
            }

            return true;
        }

        public ICommand StopCommand { get; }
        public ICommand EditLegendItemCommentsCommand { get; }
        public Command ContrastLevelUpCommand { get; }
        public Command ContrastLevelDownCommand { get; }
        public Command NCLHelpCommand { get; }
        public Command DemoInformationCommand { get; }

        /// <summary>
        /// Derived from the control's score, so it is false before the control exists.
        /// </summary>
        public bool HaveActScore => ActControl?.ActScore != null;

        private void ShowPsychoFunction()
        {
            // Guard, then a graph is built from the control's S-curve, score value and responses
            // and shown in a modal dialog.
            if (!HaveActScore)
                return;

            ActPsychoGraphViewModel psychoGraphViewModel = new ActPsychoGraphViewModel(ActControl.GetSCurve(), ActControl.ActScore.Value, ActControl.GetResponses());


            SuiteProps.ShowDialog(new BaseDialogViewModel(psychoGraphViewModel, new PsychometricView(psychoGraphViewModel)){Title = "Psychometric Function"});
        }

        private void UpdateCommands()
        {
            // Refreshes can-execute for the psychometric and both contrast commands after score or
            // enablement changes.
            m_psychoCommand.Update();

            ContrastLevelUpCommand?.Update();
            ContrastLevelDownCommand?.Update();
        }

        protected override FrameworkElement GenerateView()
        {
            // Creates a new view bound to this view model on each call.
            return new ActTestView(this);
        }

        protected override ISetup GenerateSetup()
        {
            // Builds the setup view model from the module controller's settings manager.
            return new ActSetupViewModel(m_moduleController.SettingsManager);
        }
    }
}
