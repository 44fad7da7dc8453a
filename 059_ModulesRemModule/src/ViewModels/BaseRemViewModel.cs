/*
 * Runs the REM (real-ear measurement) part of the module. It binds hardware to a single REM core
 * that all instances share, and it keeps a target calculator fed with the fitting settings, the
 * audiogram and the measured REUR/RECD curves. Setting Hardware to a non-null value builds the
 * audiometry test and the device-dependent actions, and creates or rebinds the static core.
 * Activation must run first. It assigns the hardware and subscribes to the core, the audiometry
 * test and the session collection, and deactivation undoes these in reverse before clearing
 * Hardware. REUR and RECD data come from the current session when present, otherwise from the
 * first stored REM session for that ear.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using Seldavex.MvvmTools.Collections.Interfaces;
using Seldavex.MvvmTools.Commands;
using Seldavex.MvvmTools.Extensions;
using Seldavex.MvvmTools.Helpers.Implementations;
using Seldavex.MvvmTools.Interfaces;
using Microsoft.Win32;
using Modules.BaseModule.ViewModels;
using Modules.BaseModule.ViewModels.Aud;
using Modules.BaseModule.ViewModels.Common;
using Modules.BaseModule.ViewModels.RemHit;
using Modules.RemModule.Views.RemCommon;
using Modules.RemModule.Views.RemCommon.Sampling;
using Modules.RemModule.ViewModels.Sampling;
using Modules.RemModule.ViewModels.RemCommon;
using Cores.Core.Aud;
using Cores.Core.Rem;
using Common.Config.Suite;
using Common.Config.TestSettings;
using Common.Config.TestSettings.Aud;
using Common.Config.TestSettings.Common;
using Common.Config.TestSettings.Rem;
using Common.Config.TestSettings.Rem.Common;
using Common.Config.TestSettings.Rem.Fitting;
using Common.Data.Aud.Audiometry;
using Common.Data.Rem;
using Common.Data.Rem.Common;
using Common.Data.Rem.ReXr;
using Common.Data.Rem.Recd;
using Common.Icons;
using Common.Interfaces.Core.Common;
using Common.Interfaces.Core.Rem;
using Common.Interfaces.Core.RemHit;
using Common.Interfaces.Data;
using Common.Interfaces.Enums;
using Common.Interfaces.Hardware;
using Common.Interfaces.ModuleInterface;
using Common.Interfaces.Playlists;
using Common.Interfaces.Setup;
using Common.Interfaces.Targets;
using Common.Localization.Properties;
using Common.SelviTixUiElements.Module.ViewModels.Rem;
using Common.Playlists;
using Common.SuiteTools;
using Common.TargetCalculator;
using Seldavex.MvvmTools.Helpers.Interfaces;

namespace Modules.RemModule.ViewModels
{
    /// <summary>
    /// Base class for REM module using rem hit core.
    /// </summary>
    public abstract class BaseRemViewModel : BaseModuleViewModel, IRemViewModel
    {
        /// <summary>
        /// Assigned only through the Hardware setter. It is reset to null on deactivation and when
        /// core setup throws.
        /// </summary>
        protected IHardware m_hardware;
        /// <summary>
        /// Static, so every instance of every derived view model shares one core. It is created on
        /// the first non-null hardware assignment, and later assignments only replace its Hardware.
        /// Clearing Hardware leaves the core pointing at the previous device.
        /// </summary>
        protected static IRemCore m_remCore;
        /// <summary>
        /// Taken from the device each time a non-null hardware is assigned. It can be null when the
        /// device lacks the interface.
        /// </summary>
        protected IRemHitCalibration m_remCalibration;
        /// <summary>
        /// Owned by this view model. The TargetCalculator setter disposes the previous instance
        /// before storing a new one.
        /// </summary>
        protected ITargetCalculator m_targetCalculator;
        /// <summary>
        /// Created lazily through the abstract CreateSignalsViewModel on the first read of
        /// RemSignalsViewModel.
        /// </summary>
        protected RemSignalsViewModel m_signalsViewModel;
        protected FittingSidePanelViewModel m_fittingSidePanelViewModel;
        protected OverlaySidePanelViewModel m_overlaySidePanelViewModel; // Overlay side panel view model.
        protected SimpleAudTestViewModel m_audTestViewModel;
        protected IPlaylistManager m_playlistManager;
        protected bool m_useCoupler;
        protected bool m_isHitBoxAvailable;
        /// <summary>
        /// Created on the first OpenSamplingModule command and reused afterwards.
        /// </summary>
        protected SamplingTestViewModel m_samplingTestViewModel;
        /// <summary>
        /// Created once, on the first activation whose core exposes a probe state monitor. Later
        /// activations only toggle IsActive.
        /// </summary>
        protected ProbeStateMonitorViewModels m_probeStateMonitorViewModels;

        #region Construct / destruct

        /// <summary>
        /// Hardware is not known yet, so the test list and the device-dependent actions wait for
        /// Construct. The three actions bound to CanStart are enabled only when the selected REM
        /// test can start, while the on-top action is always enabled.
        /// </summary>
        public BaseRemViewModel(Modules.BaseModule.Module module) : base(module)
        {
            AudCore.Register();
            TargetCalculatorManager = SuiteProps.Resolve<TargetCalculatorManager>() ?? new TargetCalculatorManager();
            GeneralSettings = m_moduleController.SettingsManager.GetSetting<GeneralSettings>();
            RemSettings = m_moduleController.SettingsManager.GetSetting<RemSettings>();
            AudSettings = m_moduleController.SettingsManager.GetSetting<AudSettings>();

            // add Actions.
            m_actions.Add(new BaseAction(Resources.On_Top_window, new ManualCommand(OpenOnTopWindow), new OnTopIcon()));
            m_actions.Add(new BaseAction(Resources.Tube_Calibration, new ManualCommand(ShowTubeCalibration), new TubeCalibrationIcon(), new Binding("CanStart") { Source = this }));
            m_actions.Add(new BaseAction(Resources.ProbeGuide_Desc, new ManualCommand(ShowProbeGuide), new ProbeGuideIcon(), new Binding("CanStart") { Source = this }));
            m_actions.Add(new BaseAction(Resources.Speaker_Calibration, new ManualCommand(ShowSpeakerCalibration), new SpeakerIcon(), new Binding("CanStart") { Source = this }));
        }

        /// <summary>
        /// Reads m_hardware.Device, so it must run only after a non-null hardware is stored, as the
        /// Hardware setter does. It runs its body once per instance.
        /// </summary>
        protected virtual void Construct()
        {
            // The audiometry test doubles as the "already built" flag, so repeated hardware
            // assignments never add the test or the actions twice.
            if (m_audTestViewModel != null) return;

            // add tests.
            m_audTestViewModel = new SimpleAudTestViewModel(m_moduleController);
            Tests.Add(m_audTestViewModel);

            // add extra Actions.
            if (m_hardware.Device.GetInterface<IProbeMonitor>() != null) m_extraActions.Add(new BaseAction(Resources.Probe_Monitor, new ManualCommand(ShowProbeMonitor), new TransducerIcon()));
            // Enablement follows CanShowCalibration, which combines the current access level with
            // CanStart.
            m_extraActions.Add(new BaseAction(Resources.Microphone_Calibration, new ManualCommand(ShowMicCalibration), new CalibrationIcon(), null, new Binding("CanShowCalibration") { Source = this }));

            // The pairing action appears only when the device supports pairing. It is decided on
            // the first Construct and never revisited for later hardware.
            IRemProbeStateMonitor probeStateMonitor = m_hardware.Device.GetInterface<IRemProbeStateMonitor>();
            if (probeStateMonitor != null && probeStateMonitor.IsPairingSupported)
            {
                m_extraActions.Add(new BaseAction(Resources.Pair, new ManualCommand(PairProbes), new WirelessIcon()));
            }
        }

        #endregion

        #region Overrides of BaseModuleViewModel
        /// <summary>
        /// Assigning the same instance is a no-op, and so is assigning null when the value is
        /// already null. A non-null assignment builds tests and actions, then creates or updates
        /// the shared core.
        /// </summary>
        public override IHardware Hardware
        {
            get { return m_hardware; }
            protected set
            {
                if (value == m_hardware) return;
                m_hardware = value;
                if (m_hardware != null)
                {
                    try
                    {
                        // Runs before the core exists, so the audiometry test and actions are in
                        // place even if core creation throws afterwards.
                        Construct();
                        m_remCalibration = m_hardware.Device.GetInterface<IRemHitCalibration>();
                        // Only the first instance to receive hardware creates the core. It uses
                        // that instance's settings, playlist manager and current ear side, and the
                        // WPF dispatcher when an Application is running.
                        if (m_remCore == null)
                        {
                            m_remCore = new RemCore(2, MeasurementSettings, GeneralRemSettings, PlaylistManager)
                            {
                                Hardware = m_hardware,
                                ActiveEarside = Earside,
                                Dispatcher = Application.Current?.Dispatcher
                            };
                        }
                        else
                        {
                            m_remCore.Hardware = m_hardware;
                        }

                        // Falls back to true when no HardwareSettings are stored.
                        m_remCore.UseProbeLEDs = m_moduleController.SettingsManager.GetSetting<HardwareSettings>()?.ShowEarsideOnLed ?? true;
                    }
                    catch (Exception)
                    {
                        // Clearing the field means a retry with the same hardware is not swallowed
                        // by the equality check above. No PropertyChanged is raised, because the
                        // exception is rethrown.
                        m_hardware = null;
                        throw;
                    }
                }
                // Raised for null assignments too, such as the one at the end of CommonDeactivate.
                OnPropertyChanged(nameof(Hardware));
            }
        }


        /// <summary>
        /// Only the core's CanStart change matters. It refreshes CanStart, CanCalibrate and
        /// CanShowCalibration together, because the latter two depend on CanStart.
        /// </summary>
        private void OnRemCorePropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            if (args.PropertyName == nameof(IRemHitCore.CanStart)) UpdateCommands();
        }

        /// <summary>
        ///     Gets the rem hit core.
        /// </summary>
        public IRemHitCore RemHitCore => m_remCore;

        /// <summary>
        /// Null until some instance has received non-null hardware. Callers such as CanStart use
        /// null-conditional access for that reason.
        /// </summary>
        public IRemCore RemCore => m_remCore;

        /// <summary>
        /// Rem hit signals view model.
        /// </summary>
        public ISignalsViewModel SignalsViewModel => RemSignalsViewModel;

        /// <summary>
        /// Lazily built through the derived class's factory, then cached.
        /// </summary>
        public RemSignalsViewModel RemSignalsViewModel => m_signalsViewModel ?? (m_signalsViewModel = CreateSignalsViewModel());

        /// <summary>
        /// Created on first use, which is usually when the core is constructed with it.
        /// </summary>
        public IPlaylistManager PlaylistManager => m_playlistManager ?? (m_playlistManager = new PlaylistManager("REM"));

        #endregion

        //Displays the dialog for speaker calibration
        public void ShowSpeakerCalibration()
        {
            // The selected test is paused while the speaker calibration dialog is shown and
            // resumed once ShowDialog returns.
            SelectedTest?.Deactivate(true);
            SuiteProps.Dialog.ShowDialog(new SpeakerCalibrationViewModel(m_remCore.SpeakerCalibrationManager, this));
            SelectedTest?.Activate(true);
        }

        #region Calibration
        /// <summary>
        /// Latches to true once the key chord is seen. Nothing shown resets it for the lifetime of
        /// the instance.
        /// </summary>
        private bool m_forceCanCalibrate;
        /// <summary>
        /// Gets value indicating if calibration can be performed (by current user).
        /// </summary>
        public bool CanCalibrate
        {
            get
            {
                // Checks the highest access level, unlike CanShowCalibration, which checks the
                // current one.
                bool canCalibrate = AccessManager.HighestAccessLevel.CanCalibrate();
                if (!canCalibrate && !m_forceCanCalibrate)
                {
                    // Sampled on each read while calibration is not allowed. Holding
                    // Ctrl+Shift+Tab with C at the moment a binding reads the property unlocks
                    // calibration until the instance is discarded.
                    m_forceCanCalibrate = KeyboardHelper.IsCtrlShiftTabDown && KeyboardHelper.IsKeyDown(Key.C);
                    // Notifies from inside the getter so other bindings re-read the now unlocked
                    // value.
                    if (m_forceCanCalibrate) OnPropertyChanged(nameof(CanCalibrate));
                }
                // Even with permission, calibration stays disabled unless the selected REM test
                // can start.
                return (canCalibrate || m_forceCanCalibrate) && CanStart;
            }
        }

        /// <summary>
        /// False when no test is selected, when the selected test is not an REM LSM test, or when
        /// the core does not exist yet. Otherwise it asks the core whether it is ready for both
        /// ears in dual-plot mode, or for the active ear alone.
        /// </summary>
        public bool CanStart
        {
            get
            {
                if (SelectedTest != null &&
                    SelectedTest.TestId.IsRemLsm())
                {
                    // SelectedTest is known to be non-null here, which UseDualPlot requires.
                    return RemCore?.IsReady(UseDualPlot ? Earside.Both : Earside, false, false) ?? false;
                }
                return false;
            }
        }

        /// <summary>
        /// Uses the current access level, so it can change on login switches that CanCalibrate
        /// ignores.
        /// </summary>
        public bool CanShowCalibration => AccessManager.CurrentAccessLevel.CanLoadCalibration() && CanStart;

        /// <summary>
        /// Refreshes both calibration flags, because each depends on an access level.
        /// </summary>
        protected override void OnAccessLevelChanged(AccessLevel accessLevel)
        {
            OnPropertyChanged(nameof(CanCalibrate));
            OnPropertyChanged(nameof(CanShowCalibration));
        }

        //Displays the dialog for mic calibration
        public void ShowMicCalibration()
        {
            // The full calibration dialog opens only when calibration is allowed and Ctrl and
            // Shift are either both held or both released. For example, with permission and only
            // Ctrl held, the manual-entry dialog opens instead.
            if (CanCalibrate && KeyboardHelper.IsCtrlDown == KeyboardHelper.IsShiftDown)
            {
                SelectedTest?.Deactivate(true);
                SuiteProps.Dialog.ShowDialog(new RemMicCalibrationViewModel(m_remCore, m_remCalibration));
                SelectedTest?.Activate(true);
            }
            else
            {
                // The manual-entry dialog opens without pausing the selected test.
                SuiteProps.Dialog.ShowDialog(new RemMicManualEnterDialogViewModel(m_remCore, m_remCalibration));
            }
        }
        #endregion

        /// <summary>
        /// The interface is looked up again on each call, so it follows the currently assigned
        /// hardware.
        /// </summary>
        private void PairProbes()
        {
            var probeStateMonitor = m_hardware.Device.GetInterface<IRemProbeStateMonitor>();
            probeStateMonitor?.ShowPairing();
        }

        #region Target Calculator
        /// <summary>
        /// Reading this creates the fitting side panel on first access.
        /// </summary>
        public string FittingPrescription => FittingSidePanelViewModel.FittingPrescription;

        public FittingPrescriptionType FittingPrescriptionType => FittingSidePanelViewModel.FittingPrescriptionType;

        /// <summary>
        /// The enum name is passed as the lookup key to the name-based overload.
        /// </summary>
        public ITargetCalculator CreateTargetCalculator(FittingPrescriptionType type)
        {
            return CreateTargetCalculator(type.ToString());
        }

        /// <summary>
        /// Update target calculator with current data.
        /// </summary>
        /// <param name="calc">Target calculator.</param>
        public void UpdateTargetCalculator(ITargetCalculator calc = null)
        {
            // With no argument, the current calculator is updated. Without one, there is nothing
            // to do.
            if (calc == null) calc = TargetCalculator;
            if (calc == null) return;
            bool doUpdate = false;
            // All inputs are assigned inside a Suppressor scope. doUpdate records whether any
            // input differed, or whether SetReug/SetRecd reported a change, and is handed to
            // UpdateOnUnsuppress before the scope closes.
            using (var suppressor = new Suppressor(calc, true))
            {
                if (calc.Settings != FittingSidePanelViewModel.FittingSettings)
                {
                    calc.Settings = FittingSidePanelViewModel.FittingSettings;
                    doUpdate = true;
                }
                if (calc.DataSet != AudDataSet)
                {
                    calc.DataSet = AudDataSet;
                    doUpdate = true;
                }
                // Index 0 and 1 are mapped to the two ears by ToEarside, matching the two-slot
                // layout used for sessions and measurements.
                for (int i = 0; i < 2; i++)
                {
                    var earside = i.ToEarside();
                    // When the panel selects predicted REUR, null is passed so that no measured
                    // gain is applied. Otherwise the gain is computed from the REUR curve, which
                    // may itself be null if none is stored.
                    if (calc.SetReug(earside, FittingSidePanelViewModel.UsePredictedReur ? null : GetReurCurveData(earside)?.CalcGain()))
                        doUpdate = true;
                    var recd = GetRecdCurveData(earside);
                    // Both the computed RECD values and the source curve are passed. With no RECD
                    // stored, both are null.
                    if (calc.SetRecd(earside, recd?.CalcRecd(), recd))
                        doUpdate = true;
                }
                suppressor.UpdateOnUnsuppress(doUpdate);
            }
        }

        /// <summary>
        /// Create target calculator by name.
        /// </summary>
        private ITargetCalculator CreateTargetCalculator(string name)
        {
            // A name that maps to FittingPrescriptionType.None yields null without asking the
            // manager to create anything.
            var type = TargetCalculatorManager.GetFittingPrescriptionType(name);
            if (type == FittingPrescriptionType.None)
                return null;
            ITargetCalculator calc = TargetCalculatorManager.CreateCalculator(name);
            if (calc == null)
            {
                return null;
            }
            // A new calculator is filled with the current fitting settings, audiogram and curve
            // data before it is returned.
            UpdateTargetCalculator(calc);
            return calc;
        }

        /// <summary>
        /// Update target calculators after data changed or target calculator setting changed.
        /// </summary>
        protected void UpdateTargetCalculators()
        {
            // The calculator is replaced when there is none or when the chosen prescription maps
            // to a different fitting type. Otherwise it is updated in place. Replacing goes
            // through the TargetCalculator setter, which disposes the old one. A null result from
            // creation leaves TargetCalculator null.
            if (m_targetCalculator == null || m_targetCalculator.FittingType != TargetCalculatorManager.GetFittingPrescriptionType(FittingPrescription))
                TargetCalculator = CreateTargetCalculator(FittingPrescription);
            else UpdateTargetCalculator(m_targetCalculator);
        }


        /// <summary>
        /// After the base handling, the current calculator is refreshed so targets follow changed
        /// measurement data.
        /// </summary>
        protected override void OnDataUpdated()
        {
            base.OnDataUpdated();
            UpdateTargetCalculator(null);
        }
        #endregion

        #region Commands / Actions
        /// <summary>
        /// Show the probe monitor dialog.
        /// </summary>
        public void ShowProbeMonitor()
        {
            // No test is paused here. Any exception from lookup or the dialog is shown as an error
            // box rather than propagated.
            try
            {
                IProbeMonitor monitor = m_hardware.Device.GetInterface<IProbeMonitor>();
                if (monitor != null) SuiteProps.ShowDialog(new ProbeMonitorViewModel(RemSettings.ProbeMonitorSettings, monitor));
            }
            catch (Exception ex)
            {
                SuiteProps.ErrorMessageBox(ex.Message);
            }
        }

        /// <summary>
        /// Start probe tube calibration dialog. Ctrl+R starts reference response calibration dialog.
        /// </summary>
        public void ShowTubeCalibration()
        {
            // Ctrl+R is read when the command runs. Because exceptions are caught and shown in a
            // message box, the selected test is always reactivated afterwards.
            SuiteProps.StartWaitCursor();
            SelectedTest?.Deactivate(true);
            try
            {
                if (KeyboardHelper.IsCtrlDown && KeyboardHelper.IsKeyDown(Key.R))
                {
                    SuiteProps.ShowDialog(new ReferenceResponseCalibrationViewModel(RemCore, Earside));
                }
                else
                {
                    SuiteProps.ShowDialog(new ProbeResponseCalibrationViewModel(RemCore, RemCalibration));
                }
            }
            catch (Exception ex)
            {
                SuiteProps.MessageBox(ex.Message, MessageBoxButton.OK);
            }
            SelectedTest?.Activate(true);
        }

        /// <summary>
        /// Start probe guide dialog.
        /// </summary>
        public void ShowProbeGuide()
        {
            // Same pause, catch and resume pattern as tube calibration, so a failing dialog still
            // reactivates the test.
            SuiteProps.StartWaitCursor();
            SelectedTest?.Deactivate(true);
            try
            {
                SuiteProps.ShowDialog(new ProbeGuideViewModel(RemCore, Earside));
            }
            catch (Exception ex)
            {
                SuiteProps.MessageBox(ex.Message, MessageBoxButton.OK);
            }
            SelectedTest?.Activate(true);
        }
        #endregion

        #region Measurement   
        /// <summary>
        /// Left measurement.
        /// </summary>
        public IMeasurement LeftMeasurement => RemCore.Measurement[0];

        /// <summary>
        /// Right measurement.
        /// </summary>
        public IMeasurement RightMeasurement => RemCore.Measurement[1];

        /// <summary>
        /// Left rms measurement.
        /// </summary>
        public IRmsMeasurement LeftRmsMeasurement => RemCore.RmsMeasurement[0];

        /// <summary>
        /// Right rms measurement.
        /// </summary>
        public IRmsMeasurement RightRmsMeasurement => RemCore.RmsMeasurement[1];

        /// <summary>
        /// Null when no core has been created yet.
        /// </summary>
        internal ILevelRegulator LevelRegulator => m_remCore?.LevelRegulator;

        protected void SetProbeLed(bool on = true)
        {
        }
        #endregion

        #region Activation / Deactivation
        /// <summary>
        /// Order matters here. Assigning Hardware runs Construct and creates the core, which the
        /// audiogram update and the core calls below rely on. Each handler is removed before it is
        /// added, so repeated activation never subscribes twice.
        /// </summary>
        public virtual void CommonActivate()
        {
            Hardware = ModuleController.GetHardware(ModuleId.Rem);
            // REM works on a single ear side, so the ear side controller is switched to
            // single-side mode on entry.
            EarsideController.MakeSingleEarside();
            // The audiogram of the current audiometry session, taken again when the open sessions change.
            m_audTestViewModel.UpdateDataSet();
            // Runs after the data set refresh so the calculator is built from the current
            // audiogram.
            UpdateTargetCalculators();
            m_audTestViewModel.PropertyChanged -= OnAudDataSetPropertyChanged; // just in case.
            m_audTestViewModel.PropertyChanged += OnAudDataSetPropertyChanged;
            ModuleController.Sessions.CollectionChanged -= OnSessionsCollectionChanged;
            ModuleController.Sessions.CollectionChanged += OnSessionsCollectionChanged;
            RemCore.Activate();
            RemCore.PropertyChanged -= OnRemCorePropertyChanged;
            RemCore.PropertyChanged += OnRemCorePropertyChanged;
            // The view model is created at most once. Later activations reuse it and only switch
            // it back on.
            if (m_probeStateMonitorViewModels == null && RemCore.ProbeStateMonitor != null)
            {
                m_probeStateMonitorViewModels = new ProbeStateMonitorViewModels(RemCore.ProbeStateMonitor);
            }
            if (m_probeStateMonitorViewModels != null)
            {
                m_probeStateMonitorViewModels.IsActive = true;
            }
            RemCore.TestSignal.Activate();
            if (m_hardware?.Device != null)
            {
                SetProbeLed();
            }
            // The stored probe monitor level and enable state are pushed to the device on every
            // activation. CommonDeactivate disables the monitor again.
            var monitor = m_hardware.Device.GetInterface<IProbeMonitor>();
            if (monitor != null)
            {
                monitor.Level = RemSettings.ProbeMonitorSettings.Level;
                monitor.IsEnabled = RemSettings.ProbeMonitorSettings.IsEnabled;
            }
            UpdateCommands();
            // True only when Hit hardware exists and is not simulated. Missing hardware or a
            // missing device gives null, and null == false is false.
            IsHitBoxAvailable = ModuleController.GetHardware(ModuleId.Hit)?.Device?.IsSimulated == false; // as rem module uses only left remote control.
        }

        /// <summary>
        /// Module-specific activation runs before the base, so the hardware and core are ready when
        /// the base activates.
        /// </summary>
        public override void Activate()
        {
            CommonActivate();
            base.Activate();
        }

        /// <summary>
        /// Undoes CommonActivate in roughly reverse order. Clearing Hardware last leaves the shared
        /// core alive, still holding the previous device.
        /// </summary>
        public virtual void CommonDeactivate()
        {
            RemCore.TestSignal.Deactivate();
            if (m_probeStateMonitorViewModels != null)
                m_probeStateMonitorViewModels.IsActive = false;
            // Null-conditional here, unlike in activation, so deactivating without hardware does
            // not throw at this point.
            var monitor = m_hardware?.Device?.GetInterface<IProbeMonitor>();
            if (monitor != null)
                monitor.IsEnabled = false;
            if (m_hardware?.Device != null)
            {
                SetProbeLed(false);
            }
            RemCore.PropertyChanged -= OnRemCorePropertyChanged;
            RemCore.Deactivate();
            m_audTestViewModel.PropertyChanged -= OnAudDataSetPropertyChanged;
            ModuleController.Sessions.CollectionChanged -= OnSessionsCollectionChanged;
            Hardware = null;
        }

        /// <summary>
        /// Mirror of Activate: the base deactivates first, then the core and the subscriptions are
        /// released.
        /// </summary>
        public override void Deactivate()
        {
            base.Deactivate();
            CommonDeactivate();
        }
        #endregion

        #region Overrides of BaseModuleViewModel
        /// <summary>
        /// CanStart depends on which test is selected, so every test change refreshes the start and
        /// calibration flags.
        /// </summary>
        protected override void OnTestSelected(ITest oldTest, ITest newTest)
        {
            base.OnTestSelected(oldTest, newTest);
            UpdateCommands();
        }

        /// <summary>
        /// Raises change notifications for the three flags together. Both calibration flags include
        /// CanStart, so they must be refreshed with it.
        /// </summary>
        private void UpdateCommands()
        {
            OnPropertyChanged(nameof(CanStart));
            OnPropertyChanged(nameof(CanCalibrate));
            OnPropertyChanged(nameof(CanShowCalibration));
        }
        #endregion

        #region Overrides of BaseModuleViewModel

        /// <summary>
        /// Setting the ear side forwards it to the shared core when one exists.
        /// </summary>
        public override Earside Earside
        {
            get { return base.Earside; }
            set
            {
                base.Earside = value;
                // Reads back base.Earside, so the core receives whatever value the base actually
                // stored.
                if (RemCore != null) RemCore.ActiveEarside = Earside;
                SetProbeLed();
            }
        }

#endregion

        #region Side panels
        /// <summary>
        /// Created lazily, and subscribed exactly once at creation, so prescription changes reach
        /// the target calculator.
        /// </summary>
        public FittingSidePanelViewModel FittingSidePanelViewModel
        {
            get
            {
                if (m_fittingSidePanelViewModel == null)
                {
                    m_fittingSidePanelViewModel = CreateFittingSidePanelViewModel();
                    m_fittingSidePanelViewModel.PropertyChanged += OnFittingSidePanelViewModelPropertyChanged;
                }

                return m_fittingSidePanelViewModel;
            }
        }

        /// <summary>
        /// Created lazily through the derived class's factory and cached.
        /// </summary>
        public OverlaySidePanelViewModel OverlaySidePanelViewModel
        {
            get
            {
                if (m_overlaySidePanelViewModel == null)
                {
                    m_overlaySidePanelViewModel = CreateOverlaySidePanelViewModel();
                }

                return m_overlaySidePanelViewModel;
            }
        }

        /// <summary>
        /// A new prescription may change the fitting type, so the calculator may be recreated, and
        /// the forwarded prescription properties are raised. Toggling UsePredictedReur with the
        /// type unchanged takes the update-in-place path, which re-feeds REUG as null or measured.
        /// </summary>
        private void OnFittingSidePanelViewModelPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            switch (args.PropertyName)
            {
                case nameof(FittingSidePanelViewModel.FittingPrescription):
                    UpdateTargetCalculators();
                    OnPropertyChanged(nameof(FittingPrescription));
                    OnPropertyChanged(nameof(FittingPrescriptionType));
                    break;
                case nameof(FittingSidePanelViewModel.UsePredictedReur):
                    UpdateTargetCalculators();
                    break;
            }
        }

        /// <summary>
        /// The derived classes supply the concrete signal and side-panel view models and the on-top
        /// window.
        /// </summary>
        protected abstract RemSignalsViewModel CreateSignalsViewModel();
        protected abstract void OpenOnTopWindow();
        protected abstract OverlaySidePanelViewModel CreateOverlaySidePanelViewModel();
        protected abstract FittingSidePanelViewModel CreateFittingSidePanelViewModel();
        #endregion


        #region Properties
        /// <summary>
        /// The instance comes from the suite resolver when one is registered, otherwise a new one
        /// is created here.
        /// </summary>
        public TargetCalculatorManager TargetCalculatorManager { get; }

        public GeneralSettings GeneralSettings { get; }

        public AudSettings AudSettings { get; }

        public RemSettings RemSettings { get; }

        public FittingSettings FittingSettings => TargetCalculatorManager.FittingSettings;

        /// <summary>
        /// Gets measurement settings which are common for all fitting systems, i.e. REIG, REIR, etc.
        /// </summary>
        public MeasurementSettings MeasurementSettings => RemSettings.MeasurementSettings;

        /// <summary>
        /// Gets general rem settings.
        /// </summary>
        public GeneralRemSettings GeneralRemSettings => RemSettings.GeneralRemSettings;

        /// <summary>
        /// Sound level of "short" stimulation signal.
        /// For probe, it is shaped pass-band noise (220YA)
        /// For other options, it is the Real Ear Pink Noise (Styrene White Box)
        /// </summary>
        public virtual ISignalSettings SignalSettings => RemSettings.SignalRemSettings;

        /// <summary>
        /// Sound level of "long" stimulation signal.
        /// For probe, it is 50B
        /// For other options, it is REAL pink noise
        /// </summary>
        public virtual ISignalSettings ReurSignalSettings => RemSettings.SignalReurSettings;

        public FFSpeakerSettings FreeFieldSettings => GeneralRemSettings.FFSpeakerSettings;

        /// <summary>
        /// A new calculator is subscribed for TargetsUpdated. The old one is unsubscribed and
        /// disposed, so it must not be used after replacement.
        /// </summary>
        public ITargetCalculator TargetCalculator
        {
            get { return m_targetCalculator; }
            private set
            {
                if (value == m_targetCalculator) return;
                if (m_targetCalculator != null)
                {
                    m_targetCalculator.TargetsUpdated -= OnTargetCalculatorTargetsUpdated;
                    m_targetCalculator.Dispose();
                }
                m_targetCalculator = value;
                if (m_targetCalculator != null) m_targetCalculator.TargetsUpdated += OnTargetCalculatorTargetsUpdated;
                OnPropertyChanged(nameof(TargetCalculator));
            }
        }

        /// <summary>
        /// Re-raises the current calculator's TargetsUpdated, so listeners need not follow
        /// calculator replacement.
        /// </summary>
        public event Action<IList<FittingCurveType>> TargetsUpdated;

        /// <summary>
        /// Forwards the updated curve types unchanged. Nothing happens when there are no
        /// subscribers.
        /// </summary>
        private void OnTargetCalculatorTargetsUpdated(IList<FittingCurveType> fittingCurveTypes)
        {
            TargetsUpdated?.Invoke(fittingCurveTypes);
        }

        /// <summary>
        /// Get REUR data for earside.
        /// </summary>
        /// <param name="earside">Earside.</param>
        /// <returns>REUR curve data.</returns>
        public RemCurveData GetReurCurveData(Earside earside)
        {
            // Looks in the current session slot for the ear, takes the first REUR data set and its
            // first curve. Only when that yields nothing does it fall back to stored sessions.
            var curveData = (Session[earside.Index()]?.FirstOrDefault(d => d.TestId == TestId.REUR.ToDataSetId()) as ReXrDataSet)?.FirstOrDefault();
            if (curveData != null) return curveData;
            return FindStoredReurCurveData(ModuleController, earside);
        }

        /// <summary>
        /// The REUR of the ear in the first stored REM session that holds one; null when none does.
        /// </summary>
        public static RemCurveData FindStoredReurCurveData(IModuleController moduleController, Earside earside)
        {
            // Null when Sessions is null, when no REM session for that ear holds REUR, or when the
            // matching data set is not a ReXrDataSet.
            return (moduleController.Sessions?
                    .FirstOrDefault(s => s.ModuleId == ModuleId.Rem && s.Earside == earside &&
                                         s.Any(d => d.TestId == TestId.REUR.ToDataSetId()))?
                    .FirstOrDefault(d => d.TestId == TestId.REUR.ToDataSetId()) as ReXrDataSet)?.FirstOrDefault();
        }

        /// <summary>
        /// Get Recd data for earside.
        /// </summary>
        /// <param name="earside">Earside.</param>
        /// <returns>RECD curve data.</returns>
        public RecdCurveData GetRecdCurveData(Earside earside)
        {
            // Same current-session-then-stored-session lookup as REUR. RECD data sets are matched
            // on TestId.RECD directly rather than through ToDataSetId.
            var curveData = (Session[earside.Index()]?.FirstOrDefault(d => d.TestId == TestId.RECD) as RecdDataSet)?.FirstOrDefault();
            if (curveData != null) return curveData;
            return (ModuleController.Sessions?
                    .FirstOrDefault(s => s.ModuleId == ModuleId.Rem && s.Earside == earside &&
                                         s.Any(d => d.TestId == TestId.RECD))?
                    .FirstOrDefault(d => d.TestId == TestId.RECD) as RecdDataSet)?.FirstOrDefault();
        }

        /// <summary>
        /// A dual side counts as having REUR when either ear has it. For example, if only the left
        /// ear has REUR, Both returns true.
        /// </summary>
        public bool HaveReur(Earside earside)
        {
            if (earside.IsDualSide())
            {
                return HaveReur(Earside.Left) || HaveReur(Earside.Right);
            }
            return GetReurCurveData(earside) != null;
        }

        /// <summary>
        /// Same either-ear rule as HaveReur. A found curve also needs its own HaveRecd flag set.
        /// </summary>
        public bool HaveRecd(Earside earside)
        {
            if (earside.IsDualSide())
            {
                return HaveRecd(Earside.Left) || HaveRecd(Earside.Right);
            }
            return GetRecdCurveData(earside)?.HaveRecd ?? false;
        }

        /// <summary>
        /// Null when HaveRecd is false. Otherwise the saved curve is wrapped with the current
        /// interpolation and smoothing settings.
        /// </summary>
        public RecdCurveViewModel CreateRecdCurveViewModel(Earside earside)
        {
            return HaveRecd(earside)
                ? new RecdCurveViewModel(GetRecdCurveData(earside), RecdCurveType.Saved, earside, GeneralRemSettings.InterpolationMethod, GeneralRemSettings.SmoothIndex) : null;
        }

        /// <summary>
        /// Gets or sets value indicating if the RECD coupler correction is applied to the measurement for each earside.
        /// </summary>
        public bool UseCoupler
        {
            get { return m_useCoupler; }
            set
            {
                // Changing the flag pushes RECD to the core for both ears: the computed RECD when
                // enabled, or null when disabled. An ear without stored RECD also gets null.
                // RemCore must exist when this is set.
                if (value == m_useCoupler) return;
                m_useCoupler = value;
                for (int i = 0; i < 2; ++i)
                    RemCore.SetRecd(i.ToEarside(), m_useCoupler ? GetRecdCurveData(i.ToEarside())?.CalcRecd() : null);
                OnPropertyChanged(nameof(UseCoupler));
            }
        }

        public IRemHitCalibration RemCalibration => m_remCalibration;


        public SimpleAudTestViewModel SimpleAudTestViewModel => m_audTestViewModel;

        public ProbeStateMonitorViewModels ProbeStateMonitorViewModels => m_probeStateMonitorViewModels;

        /// <summary>
        /// Only a DataSet change matters. The calculator is rebuilt or updated, and AudDataSet is
        /// re-raised for bindings.
        /// </summary>
        private void OnAudDataSetPropertyChanged(object sender, PropertyChangedEventArgs agrs)
        {
            if (agrs.PropertyName == nameof(SimpleAudTestViewModel.DataSet))
            {
                UpdateTargetCalculators();
                OnPropertyChanged(nameof(AudDataSet));
            }
        }

        /// <summary>
        /// Opening or closing sessions can change which audiogram is current, so the audiometry
        /// test re-reads it. If DataSet changes as a result, the handler above updates the targets.
        /// </summary>
        private void OnSessionsCollectionChanged(object sender, NotifyCollectionChangedEventArgs args)
        {
            m_audTestViewModel.UpdateDataSet();
        }

        /// <summary>
        /// Gets aud data set.
        /// </summary>
        public AudiometryDataSet AudDataSet => m_audTestViewModel?.DataSet;

        /// <summary>
        /// Gets or sets value indicating if HitBox is used.
        /// </summary>
        public bool IsHitBoxAvailable
        {
            // SetProperty stores the value and notifies listeners.
            get { return m_isHitBoxAvailable; }
            set { SetProperty(value, ref m_isHitBoxAvailable); }
        }

        #endregion
        #region Save / Load

        /// <summary>
        /// Special save method for RECD saves text file besides hard xml file.
        /// because the text file could be loaded directly into noah4.
        /// </summary>
        protected override void SaveToFile()
        {
            // The RECD text option appears only when the RECD test is selected and at least one
            // ear has RECD. Every other case uses the base save.
            if (SelectedTest?.TestId == TestId.RECD && HaveRecd(Earside.Both))
            {
                // save RECD into additional text file.
                var exportImport = SuiteProps.Resolve<IFileExportImport>();
                // The export format's filter is extended with a RECD text entry.
                var fileDlg = new SaveFileDialog() { DefaultExt = exportImport.DefaultExtension, Filter = exportImport.DefaultFilter + "|RECD (*.txt)|*.txt" };
                // A cancelled dialog returns without saving anything.
                if (!(fileDlg.ShowDialog() ?? false)) return;
                var ext = Path.GetExtension(fileDlg.FileName);
                // A .txt or .csv name is written as plain RECD text. Any other extension is saved
                // through the regular export for all sessions.
                if (ext.EqualsNoCase(".txt") || ext.EqualsNoCase(".csv")) // save RECD into text.
                {
                    using (var sw = new StreamWriter(fileDlg.FileName))
                    {
                        // For each ear with RECD, the output is a heading line, one "frequency,
                        // gain" line per point, and a blank line. An ear without RECD is skipped.
                        for (int i = 0; i < 2; i++) // left / right.
                        {
                            var earside = i.ToEarside();
                            var recdData = GetRecdCurveData(earside)?.CalcRecd();
                            if (recdData != null)
                            {
                                sw.WriteLine("RECD " + earside.ToString());
                                foreach (var p in recdData)
                                    sw.WriteLine(string.Format("{0,4:#}, {1,0:0.0}", p.Frequency, p.Gain)); //2K,   2.2
                                sw.WriteLine(""); // 1 empty line.
                            }
                        }
                    }
                }
                else exportImport.Save(fileDlg.FileName, Sessions);
            }
            else base.SaveToFile();
        }

        #endregion

        /// <summary>
        /// Reads the flag from the audiometry view settings, from the selected REM core test
        /// itself, or from the general REM settings, in that order. SelectedTest must not be null.
        /// </summary>
        protected virtual bool UseDualPlot
        {
            get
            {
                if (SelectedTest.TestId == TestId.Audiometry) return AudSettings.AudiometryViewSettings.UseDualPlot;
                if (SelectedTest is BaseRemCoreTestViewModel test)
                    return test.UseDualPlot;
                else return GeneralRemSettings.UseDualPlot;
            }
            // Writes to the same source the getter reads, so a toggle reads and writes one place.
            set
            {
                if (SelectedTest.TestId == TestId.Audiometry) AudSettings.AudiometryViewSettings.UseDualPlot = value;
                else if (SelectedTest is BaseRemCoreTestViewModel test)
                {
                    test.UseDualPlot = value;
                }
                else GeneralRemSettings.UseDualPlot = value;
            }
        }


        /// <summary>
        /// Commands are handled only while setup is not shown. A true return stops handling here,
        /// while unhandled commands and those that break reach the base executer.
        /// </summary>
        protected override bool CommandExecuter(Commands command)
        {
            if (!IsShowingSetup)
            {
                switch (command)
                {
                    case Commands.ToggleSingleDualPlot:
                        UseDualPlot = !UseDualPlot;
                        return true;
                    case Commands.UseSinglePlot:
                        UseDualPlot = false;
                        return true;
                    case Commands.UseDualPlot:
                        UseDualPlot = true;
                        return true;
                    case Commands.ToggleShowReferenceCurve:
                        GeneralRemSettings.ShowReferenceCurve = !GeneralRemSettings.ShowReferenceCurve;
                        return true;
                    case Commands.ShowProbeMonitor:
                        ShowProbeMonitor();
                        return true;
                    case Commands.CalibrateTube:
                        ShowTubeCalibration();
                        return true;
                    case Commands.ProbeGuide:
                        ShowProbeGuide();
                        return true;
                    // OnTopMode and OpenSamplingModule break instead of returning, so the base
                    // executer also sees these commands.
                    case Commands.OnTopMode:
                        OpenOnTopWindow();
                        break;
                    case Commands.ToggleEarside:
                        // Any ear side other than Left, including Right or a dual side, switches
                        // to Left. Left switches to Right.
                        Earside = Earside == Earside.Left ? Earside.Right : Earside.Left; // toggle between Left and Right.
                        return true;
                    case Commands.OpenSamplingModule:
                        // The sampling test is created once and reused on later requests.
                        if (m_samplingTestViewModel == null) m_samplingTestViewModel = new SamplingTestViewModel(this);
                        SelectedTest = m_samplingTestViewModel;
                        break;
                }
            }
            return base.CommandExecuter(command);
        }
    }
}
