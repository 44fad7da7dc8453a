/*
 * Drives the HIT module: it loads the HIT settings, shares one hearing-aid manager through
 * SuiteProps, owns a HitControl whose HitCore does the measuring, and adds toolbar actions for
 * calibration, box verification and a data table. The constructor only wires events and defaults.
 * Activate then sets Hardware, whose setter passes it to HitControl, rebuilds the test list and
 * subscribes to HitCore so its CanStart changes refresh the availability properties. Hearing-aid
 * name, voltage and serial are kept per ear in a two-slot array picked by the current Earside.
 * Each calibration dialog deactivates the selected test while it is open and activates it again
 * afterwards.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;
using Cores.Core.Aud;
using Cores.Hit;
using Cores.RemHit;
using Seldavex.MvvmTools.Commands;
using Seldavex.MvvmTools.Converters;
using Seldavex.MvvmTools.Helpers.Implementations;
using Common.Config.TestSettings;
using Common.Config.TestSettings.Aud;
using Common.Config.TestSettings.Aud.ToneAudiometry;
using Common.Config.TestSettings.Common;
using Common.Config.TestSettings.Hit;
using Common.Config.TestSettings.Hit.Common;
using Common.Config.TestSettings.Rem;
using Common.Config.TestSettings.Rem.Common;
using Common.Config.TestSettings.Rem.Fitting;
using Common.Data.Aud.Audiometry;
using Common.Data.Hit.Common;
using Common.Data.Rem.Common;
using Common.Icons;
using Common.Interfaces.Core.Aud;
using Common.Interfaces.Core.Common;
using Common.Interfaces.Core.Hit;
using Common.Interfaces.Core.RemHit;
using Common.Interfaces.Data;
using Common.Interfaces.Enums;
using Common.Interfaces.Hardware;
using Common.Interfaces.ModuleInterface;
using Common.Interfaces.Playlists;
using Common.Playlists;
using Common.Interfaces.Setup;
using Common.Localization.Properties;
using Common.SelviTixUiElements.Module.ViewModels.Aud.Audiometry.Audiogram;
using Common.SelviTixUiElements.Module.ViewModels.Common;
using Common.SelviTixUiElements.Module.ViewModels.Hit;
using Common.SelviTixUiElements.Module.ViewModels.Rem;
using Common.SuiteTools;
using Common.TargetCalculator;
using Modules.BaseModule;
using Modules.BaseModule.ViewModels;
using Modules.BaseModule.ViewModels.Aud;
using Modules.BaseModule.ViewModels.Common;
using Modules.BaseModule.ViewModels.RemHit;
using Modules.HitModule.ViewModels.Common;
using Modules.HitModule.ViewModels.Fitting;
using Modules.HitModule.ViewModels.Tests;
using Modules.RemModule.ViewModels;
using Modules.RemModule.ViewModels.RemCommon;

namespace Modules.HitModule.ViewModels
{
    #region

    /// <summary>
    /// Through IRemViewModel, HitCore and RemHitCore both return the same HitControl.HitCore
    /// object, each typed as a different interface.
    /// </summary>
    public class HitModuleViewModel : BaseModuleViewModel, IRemViewModel
    {
        #region Fields

        private readonly HitControl m_hitControl;
        private readonly EarsideController m_earsideController = new EarsideController();
        private readonly HearingAidViewModel m_hearingAidViewModel = new HearingAidViewModel();
        /// <summary>
        /// One slot per ear, indexed by (int)Earside.Index(). SetHearingAidInfo creates each slot
        /// on first use, and the constructor fills both slots by passing Earside.Both.
        /// </summary>
        private readonly HearingAidInfo[] m_hearingAidInfo = new HearingAidInfo[2];

        /// <summary>
        /// Written only by the Hardware setter, so it stays null until Activate sets Hardware for
        /// the first time.
        /// </summary>
        private IHardware m_hardware;

        private readonly HearingAidManager m_hearingAidManager;
        private readonly GeneralSettings m_generalSettings;
        private readonly HitSettings m_hitSettings;
        private readonly MeasurementSettings m_measurementSettings;
        private readonly GeneralHitSettings m_generalHitSettings;
        /// <summary>
        /// Loaded the first time the GeneralRemSettings property is read, not in the constructor.
        /// </summary>
        private GeneralRemSettings m_generalRemSettings;

        /// <summary>
        /// Set by the CanCalibrate getter when the key override is held. Nothing in this class sets
        /// it back to false, so once set it lasts for the life of this instance.
        /// </summary>
        private bool m_forceCanCalibrate;

        private SimpleAudTestViewModel m_audTestViewModel;
        private HitTestWrapperViewModel m_hitTestViewModel;
        /// <summary>
        /// The only effect of Init is to set this flag. Later calls return early.
        /// </summary>
        private bool m_hasBeenInited;

        #endregion Fields

        #region Constructor

        public HitModuleViewModel(Module module) : base(module)
        {
            AudCore.Register();

            m_generalSettings = m_moduleController.SettingsManager.GetSetting<GeneralSettings>();
            m_hitSettings = m_moduleController.SettingsManager.GetSetting<HitSettings>();
            m_measurementSettings = m_hitSettings.MeasurementSettings;
            m_generalHitSettings = m_hitSettings.GeneralHitSettings;
            // The handler rebuilds the module title when Standard changes. The
            // measurement-settings handler is empty.
            m_generalHitSettings.PropertyChanged += OnGeneralHitSettingsPropertyChanged;
            m_measurementSettings.PropertyChanged += OnMeasurementSettingsPropertyChanged;

            EarsideController.MakeDefaultEarside();
            EarsideController.PropertyChanged += OnEarsideControllerPropertyChanged;


            // Hearing aids
            m_hearingAidManager = SuiteProps.Resolve<HearingAidManager>();
            if (m_hearingAidManager == null)
            {
                m_hearingAidManager = new HearingAidManager();
                SuiteProps.Register<HearingAidManager>(m_hearingAidManager);
            }
            m_hearingAidManager.PropertyChanged += OnHearingAidManagerPropertyChanged;
            m_hearingAidViewModel.PropertyChanged += OnHearingAidViewModelPropertyChanged;
            // The lambda reads SelectedHearingAid when the command runs, so it uses the selection
            // at that moment, not the one at construction.
            HearingAidSetupCommand = new Command(() => ShowSetup(HearingAidViewModel.SelectedHearingAid));
            // Both is dual-side, so both array slots get filled here. This must happen before
            // HearingAidInfo or HearingAidSerial is read, because both of them index the array.
            SetHearingAidInfo(Earside.Both);
            // End Hearing aids

            // Hit
            PlaylistManager = new PlaylistManager("HIT");
            // Uses the dispatcher of the running WPF Application. If there is no
            // Application.Current, the dispatcher is null.
            m_hitControl = new HitControl(m_hitSettings, PlaylistManager)
            {
                Dispatcher = Application.Current?.Dispatcher
            };
            // Runs after m_hitControl exists, so the circuit type and the HFA and AGC frequencies
            // reach HitControl.HearingAid. Its voltage step does nothing yet because the module is
            // not active.
            UpdateHearingAid();
            // End Hit

            TargetCalculatorManager = SuiteProps.Resolve<TargetCalculatorManager>() ?? new TargetCalculatorManager();

            // Actions
            // Microphone Corrections
            m_extraActions.Add(new BaseAction(Resources.HitModuleViewModel_HitModuleViewModel_Open_mic_corrections,
                                              new ManualCommand(ShowMicCorections),
                                              new CalibrationIcon(),
                                              null,
                                              new Binding("CanLoadCalibration")
                                              {
                                                  Source = this
                                              }
                                              )
                              );
            // Coupler Calibration
            m_extraActions.Add(new BaseAction(Resources.HitModuleViewModel_HitModuleViewModel_Open_coupler_calibration,
                                              new ManualCommand(ShowCouplerCalibration),
                                              new CouplerIcon(),
                                              null,
                                              new Binding("CanCalibrate")
                                              {
                                                  Source = this
                                              }
                                              )
                              );
            // Speaker Calibration
            m_extraActions.Add(new BaseAction(Resources.HitModuleViewModel_HitModuleViewModel_Open_speaker_calibration,
                                              new ManualCommand(ShowSpeakerCalibration),
                                              new SpeakerIcon(),
                                              null,
                                              new Binding("CanCalibrate")
                                              {
                                                  Source = this
                                              }
                                              )
                              );
            // Tone Sweep Calibration
            m_extraActions.Add(new BaseAction(Resources.HitModuleViewModel_HitModuleViewModel_Open_Tone_Sweep_calibration,
                                              new ManualCommand(ShowToneSweepCalibration),
                                              new SignalToneSweepIcon(),
                                              null,
                                              new Binding("CanCalibrate")
                                              {
                                                  Source = this
                                              }
                                              )
                              );
            // HitBox Verification
            m_extraActions.Add(new BaseAction(Resources.HitModuleViewModel_HitModuleViewModel_Open_HitBox_Verification,
                                              new ManualCommand(ShowHitBoxVerification),
                                              new CheckedIcon(),
                                              null,
                                              null
                                              )

                              );
            // DataTable
            m_extraActions.Add(new BaseAction(null,
                                              new ManualCommand(ShowDataTable),
                                              new TableIcon(),
                                              null,
                                              new Binding("IsDataTableVisible")
                                              {
                                                  Source = this
                                              })
                              );

            // A change in either access level can flip CanCalibrate, CanLoadCalibration and
            // IsDataTableVisible, which the extra actions are bound to.
            AccessManager.PropertyChanged += OnAccessManagerPropertyChanged;

            // If no shown tests are saved, it seeds four defaults: audiometry, HIT, fitting and
            // MPO. A list that already has entries is left as it is.
            if (m_hitSettings.ShownTestSettings.TestsToShow.Count == 0)
            {
                m_hitSettings.ShownTestSettings.TestsToShow.Add(TestId.Audiometry);
                m_hitSettings.ShownTestSettings.TestsToShow.Add(TestId.Hit);
                m_hitSettings.ShownTestSettings.TestsToShow.Add(TestId.HitFitting);
                m_hitSettings.ShownTestSettings.TestsToShow.Add(TestId.HitMPO);
            }
            // Assigned only after the defaults above, so the general setup always sees at least
            // one test.
            ShownTestSettings = m_hitSettings.ShownTestSettings;
        }

        /// <summary>
        /// Changing Earside switches HearingAidInfo to the other array slot, so the info and the
        /// serial must both be re-read.
        /// </summary>
        private void OnEarsideControllerPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Earside")
            {
                OnPropertyChanged("HearingAidInfo");
                OnPropertyChanged("HearingAidSerial");
            }
        }

        /// <summary>
        /// IsDataTableVisible depends on the id of the selected test, so the availability
        /// notifications are raised after base switches tests.
        /// </summary>
        protected override void OnTestSelected(ITest oldTest, ITest newTest)
        {
            base.OnTestSelected(oldTest, newTest);
            UpdateCommands();
        }
        #endregion Constructor

        #region Properties, Indexers

        #region Implementation of IModuleViewModel

        public override IEarsideController EarsideController => m_earsideController;

        #endregion

        #endregion Properties, Indexers

        #region Methods
        /// <summary>
        /// Subscribed in the Hardware setter. A change in CanStart affects CanCalibrate and
        /// CanLoadCalibration.
        /// </summary>
        private void OnHitCorePropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            if (args.PropertyName == "CanStart")
            {
                UpdateCommands();
            }
        }

        /// <summary>
        /// Only raises change notifications. The values are recomputed by the getters when the
        /// Binding objects (Source = this) on the extra actions read them again.
        /// </summary>
        private void UpdateCommands()
        {
            OnPropertyChanged("CanCalibrate");
            OnPropertyChanged("CanLoadCalibration");
            OnPropertyChanged("IsDataTableVisible");
        }

        /// <summary>
        /// Runs on every hardware change and rebuilds the list from scratch. Audiometry comes
        /// first, then the HIT wrapper. Fitting and MPO are added only when the HIT wrapper is not
        /// ApiOnly, and MPO is given the fitting view model. The HIT wrapper is then selected.
        /// </summary>
        private void CreateTests()
        {
            Tests.Clear();
            m_hitTestViewModel = new HitTestWrapperViewModel(this);
            Tests.Add(m_audTestViewModel = new SimpleAudTestViewModel(m_moduleController));
            Tests.Add(m_hitTestViewModel);
            // Forwards DataSet changes from the new audiometry test as AudDataSet.
            m_audTestViewModel.PropertyChanged += OnAudDataSetPropertyChanged;

            if (m_hitTestViewModel.ApiOnly == false)
            {
                var fittingTestVM = new HitFittingTestWrapperViewModel(TestId.HitFitting, this);

                Tests.Add(fittingTestVM);
                Tests.Add(new HitFittingTestWrapperViewModel(TestId.HitMPO, this, fittingTestVM));
            }
            // HitTestViewModel returns m_hitTestViewModel, which was assigned above. This
            // selection also triggers OnTestSelected.
            SelectedTest = HitTestViewModel;
        }

        private void Init()
        {
            if (m_hasBeenInited)
            {
                return;
            }
            m_hasBeenInited = true;
        }

        #region AudDataSet

        /// <summary>
        /// Needs CreateTests to have run; until hardware is set, m_audTestViewModel is null.
        /// </summary>
        public IDataSet AudDataSet => m_audTestViewModel.DataSet;

        private void OnAudDataSetPropertyChanged(object sender, PropertyChangedEventArgs agrs)
        {
            if (agrs.PropertyName == "DataSet")
            {
                OnPropertyChanged("AudDataSet");
            }
        }

        #endregion AudDataSet

        /// <summary>
        /// Property names that this switch does not list cause no notifications.
        /// </summary>
        private void OnAccessManagerPropertyChanged(object sender, PropertyChangedEventArgs agrs)
        {
            switch (agrs.PropertyName)
            {
                case "CurrentAccessLevel":
                case "HighestAccessLevel":
                    OnPropertyChanged("CanCalibrate");
                    OnPropertyChanged("CanLoadCalibration");
                    OnPropertyChanged("IsDataTableVisible");
                    break;
            }
        }

        /// <summary>
        /// Permission comes from HighestAccessLevel, or from the latched key override. Even with
        /// permission, the result also needs RemHitCore.CanStart, and it is false when there is no
        /// core. Example: a user without calibrate rights holds Ctrl+Shift+Tab (as KeyboardHelper
        /// reports it) plus C when a binding reads this. The flag latches and a change is raised,
        /// and later reads return CanStart.
        /// </summary>
        public bool CanCalibrate
        {
            get
            {
                bool canCalibrate = AccessManager.HighestAccessLevel.CanCalibrate();
                if (canCalibrate == false && m_forceCanCalibrate == false)
                {
                    m_forceCanCalibrate = KeyboardHelper.IsCtrlShiftTabDown && KeyboardHelper.IsKeyDown(Key.C);
                    if (m_forceCanCalibrate)
                    {
                        // Raising the change inside the getter makes bound controls read again. On
                        // that second read the flag is already true, so this branch is skipped and
                        // no loop happens.
                        OnPropertyChanged("CanCalibrate");
                    }
                }
                if (canCalibrate || m_forceCanCalibrate)
                {
                    return RemHitCore?.CanStart ?? false;
                }
                return false;
            }
        }

        /// <summary>
        /// Delegates to IsReady with the flags false and true, for the given ear. Without a core
        /// the answer is false.
        /// </summary>
        public bool CanStartTest(Earside earside)
        {
            return RemHitCore?.IsReady(earside, false, true) ?? false;
        }

        /// <summary>
        /// True only for the fitting and MPO tests, the two tests whose wrapper
        /// CreateDataTableViewModel can cast.
        /// </summary>
        public bool IsDataTableVisible
        {
            get
            {
                var id = SelectedTest?.TestId;

                return id == TestId.HitFitting || id == TestId.HitMPO;
            }
        }

        /// <summary>
        /// Unlike CanCalibrate, this uses CurrentAccessLevel instead of HighestAccessLevel and has
        /// no keyboard override. It still needs CanStart.
        /// </summary>
        public bool CanLoadCalibration =>
            AccessManager.CurrentAccessLevel.CanLoadCalibration() && (RemHitCore?.CanStart ?? false);


        /// <summary>
        /// Precondition: SelectedTest must be a HitFittingTestWrapperViewModel or the cast throws,
        /// which is why ShowDataTable checks the test id first. Each visible HIT curve is wrapped
        /// in HitToRemTranslation so the REM data table can show it next to the fitting targets.
        /// </summary>
        protected virtual RemDataTableViewModel CreateDataTableViewModel()
        {
            var fittingVM = ((HitFittingTestWrapperViewModel)SelectedTest).FittingTestViewModel;
            IList<IRemCurveViewModel> lightCurves = null;
            var lastHfaCurves = fittingVM.VisibleHitCurves.Select(v => (IRemCurveViewModel)new HitToRemTranslation(v.CurveData as HitProbeCurveData, fittingVM.TestId, ((HitCurveViewModel)v).CurveType, v.Earside, v.Interpolation, v.SmoothIndex)).ToList();
            return new RemDataTableViewModel(fittingVM.TestId, lastHfaCurves, fittingVM.Targets, null, lightCurves);
        }

        /// <summary>
        /// Adds the left audiogram, then the right. Nothing is added for a side with no common
        /// audiogram, or when the data set is not an AudiometryDataSet. The list passed in is
        /// appended to, not cleared.
        /// </summary>
        private  void AudiogramFromDataSet(IList<AudiogramCurveViewModel> audiogram, IDataSet audDataSet, Earside earside)
        {
            var audSettings = HitTestViewModel.ModuleController.SettingsManager.GetSetting<AudSettings>();

            var rightAudiogram = (audDataSet as AudiometryDataSet)?.GetCommonAudiogram(Earside.Right);
            var leftAudiogram = (audDataSet as AudiometryDataSet)?.GetCommonAudiogram(Earside.Left);

            var leftAudiogramViewModel = leftAudiogram != null ? new AudiogramCurveViewModel(leftAudiogram, audSettings) : null;
            if (leftAudiogramViewModel != null)
            {
                audiogram.Add(leftAudiogramViewModel);
            }
            var rightAudiogramViewModel = rightAudiogram != null ? new AudiogramCurveViewModel(rightAudiogram, audSettings) : null;
            if (rightAudiogramViewModel != null)
            {
                audiogram.Add(rightAudiogramViewModel);
            }
        }

        /// <summary>
        /// Repeats the IsDataTableVisible test, so a call from a stale binding cannot reach the
        /// cast in CreateDataTableViewModel.
        /// </summary>
        protected virtual void ShowDataTable()
        {
            var id = SelectedTest?.TestId;

            if (id == TestId.HitFitting || id == TestId.HitMPO)
            {
                RemDataTableViewModel.ShowDialog(CreateDataTableViewModel());
            }
        }

        /// <summary>
        /// Deactivates the selected test for the duration of the modal dialog. This dialog
        /// reactivates it with false, while the speaker and mic dialogs pass true.
        /// </summary>
        private void ShowHitBoxVerification()
        {
            SelectedTest?.Deactivate(true);
            SuiteProps.ShowDialog(new HitBoxVerificationViewModel(HitControl));
            SelectedTest?.Activate(false);
        }

        private void ShowToneSweepCalibration()
        {
            SelectedTest?.Deactivate(true);
            SuiteProps.ShowDialog(new ToneSweepCalibrationViewModel(HitControl, GeneralHitSettings.MaxCalibrationFrequency));
            SelectedTest?.Activate(false);
        }

        /// <summary>
        /// Holding Ctrl+R when it opens chooses the reference-response calibration with
        /// Earside.None; otherwise the coupler-response calibration opens. Any exception is shown
        /// in a message box, and the test is reactivated in both cases.
        /// </summary>
        private void ShowCouplerCalibration()
        {
            SelectedTest?.Deactivate(true);
            try
            {
                if (KeyboardHelper.IsCtrlDown && KeyboardHelper.IsKeyDown(Key.R))
                {
                    SuiteProps.Dialog.ShowDialog(new ReferenceResponseCalibrationViewModel(HitCore, Earside.None));
                }
                else
                {
                    SuiteProps.Dialog.ShowDialog(new CouplerResponseCalibrationViewModel(HitCore, HitCore.HitCalibration, GeneralHitSettings.MaxCalibrationFrequency));
                }
            }
            catch (Exception e)
            {
                SuiteProps.MessageBox(e.Message, MessageBoxButton.OK);
            }
            SelectedTest?.Activate(false);
        }

        /// <summary>
        /// The full calibration dialog needs CanCalibrate, and needs Ctrl and Shift to be either
        /// both held or both released. For example, Ctrl alone opens the entry dialog instead, and
        /// that path leaves the selected test active. HitCalibration is cast to IRemHitCalibration
        /// for the full dialog.
        /// </summary>
        public void ShowMicCorections()
        {
            if (CanCalibrate && KeyboardHelper.IsCtrlDown == KeyboardHelper.IsShiftDown)
            {
                SelectedTest?.Deactivate(true);
                SuiteProps.Dialog.ShowDialog(new HitMicCalibrationViewModel(HitCore, (IRemHitCalibration)HitCore.HitCalibration));
                SelectedTest?.Activate(true);
            }
            else
            {
                SuiteProps.Dialog.ShowDialog(new HitMicCalibrationEntryViewModel(HitCore.HitCalibration));
            }
        }

        #endregion Methods

        #region Implementation of IRemViewModel

        public HitControl HitControl => m_hitControl;

        public IHitCore HitCore => HitControl?.HitCore;

        public IRemHitCore RemHitCore => HitControl?.HitCore;

        #endregion

        /// <summary>
        /// Assigning the same reference does nothing. The order matters: HitControl gets the
        /// hardware first, then the tests are rebuilt. The handler is removed before it is added,
        /// so setting hardware again on the same HitCore does not subscribe twice.
        /// </summary>
        public override IHardware Hardware
        {
            get { return m_hardware; }

            protected set
            {
                if (value == m_hardware)
                {
                    return;
                }
                m_hardware = value;
                m_hitControl.Hardware = m_hardware;
                CreateTests();
                m_hitControl.HitCore.PropertyChanged -= OnHitCorePropertyChanged;
                m_hitControl.HitCore.PropertyChanged += OnHitCorePropertyChanged;
                UpdateCommands();
                OnPropertyChanged("Hardware");
            }
        }

        /// <summary>
        /// Same pattern as the other calibrations, but shown through ModuleController.DialogHelper
        /// and reactivated with true.
        /// </summary>
        public void ShowSpeakerCalibration()
        {
            SelectedTest?.Deactivate(true);
            ModuleController.DialogHelper.ShowDialog(new HitSpeakerCalibrationViewModel(m_hitControl.HitCore, GeneralHitSettings.MaxCalibrationFrequency));
            SelectedTest?.Activate(true);
        }

        private void OnMeasurementSettingsPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
        }

        /// <summary>
        /// The title is the short localized HIT module name, followed by the current standard in
        /// parentheses.
        /// </summary>
        private void UpdateTitle()
        {
            ModuleController.ModuleTitle = EnumLocalizationConverter.Convert(ModuleId.Hit, "short") +
                                           string.Format(" ({0})", GeneralHitSettings.Standard);
        }

        private void OnGeneralHitSettingsPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            if (args.PropertyName == "Standard")
            {
                UpdateTitle();
            }
        }

        public MeasurementSettings MeasurementSettings => m_measurementSettings;

        public GeneralHitSettings GeneralHitSettings => m_generalHitSettings;

        internal HitTestWrapperViewModel HitTestViewModel => m_hitTestViewModel;

        public GeneralSettings GeneralSettings => m_generalSettings;


        /// <summary>
        /// Reads the slot for the current Earside. The slots for both sides exist from the
        /// constructor on.
        /// </summary>
        public HearingAidInfo HearingAidInfo => m_hearingAidInfo[(int)Earside.Index()];

        public HearingAidManager HearingAidManager => m_hearingAidManager;

        public HearingAidSettings SelectedHearingAid => m_hearingAidViewModel.SelectedHearingAid;

        public HearingAidViewModel HearingAidViewModel => m_hearingAidViewModel;

        public ICommand HearingAidSetupCommand { get; }

        /// <summary>
        /// The setter writes straight into the current ear's HearingAidInfo, so each ear keeps its
        /// own serial, and equal values raise nothing.
        /// </summary>
        public string HearingAidSerial
        {
            get { return HearingAidInfo?.Serial; }
            set
            {
                if (value == HearingAidInfo.Serial)
                {
                    return;
                }
                HearingAidInfo.Serial = value;
                OnPropertyChanged("HearingAidSerial");
            }
        }

        /// <summary>
        /// A dual side such as Both recurses once for Left and once for Right. A single side
        /// creates its slot if it is missing, then copies the name and voltage. The serial is not
        /// touched, so a typed serial survives a change of hearing aid.
        /// </summary>
        private void SetHearingAidInfo(Earside earside)
        {
            if (earside.IsLikeDualSide())
            {
                SetHearingAidInfo(Earside.Left);
                SetHearingAidInfo(Earside.Right);
                return;
            }

            int index = (int)earside.Index();
            if (m_hearingAidInfo[index] == null)
            {
                m_hearingAidInfo[index] = new HearingAidInfo();
            }

            m_hearingAidInfo[index].Name = SelectedHearingAid.Name;
            m_hearingAidInfo[index].Voltage = SelectedHearingAid.Voltage;
        }

        /// <summary>
        /// Pushes the selected aid's circuit type and HFA and AGC frequencies to HitControl,
        /// applies its voltage when active, and refreshes the current ear's info. Then it notifies
        /// that the selection changed.
        /// </summary>
        private void UpdateHearingAid()
        {
            if (HitControl?.HearingAid != null)
            {
                HitControl.HearingAid.CircuitType = SelectedHearingAid.CircuitType;
                HitControl.HearingAid.HfaFrequencies = SelectedHearingAid.HfaFrequencies;
                HitControl.HearingAid.AgcFrequencies = SelectedHearingAid.AgcTestFrequencies;
            }

            UpdateVoltage();

            SetHearingAidInfo(Earside);
            OnPropertyChanged("SelectedHearingAid");
        }

        private void OnHearingAidSettingsPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
        }

        /// <summary>
        /// Only forwards the notification. It does not call UpdateHearingAid.
        /// </summary>
        private void OnHearingAidViewModelPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            if (args.PropertyName == "SelectedHearingAid")
            {
                OnPropertyChanged("SelectedHearingAid");
            }
        }

        /// <summary>
        /// A change to one side's hearing aid is applied only while that side is the current
        /// Earside. For example, a LeftHearingAid change while Right is selected is ignored.
        /// </summary>
        private void OnHearingAidManagerPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            switch (args.PropertyName)
            {
                case "LeftHearingAid":
                    if (Earside == Earside.Left)
                    {
                        UpdateHearingAid();
                    }
                    break;

                case "RightHearingAid":
                    if (Earside == Earside.Right)
                    {
                        UpdateHearingAid();
                    }
                    break;
            }
        }

        #region Overrides of IModuleViewModel
        /// <summary>
        /// Does nothing while the module is inactive. Otherwise it sets the battery simulator's
        /// voltage to the selected aid's voltage, if HitCore has a simulator.
        /// </summary>
        private void UpdateVoltage()
        {
            if (!IsActive)
            {
                return;
            }

            if (SelectedHearingAid != null)
            {
                HitCore.BatterySimulator?.SetVoltage(SelectedHearingAid.Voltage);
            }
        }

        /// <summary>
        /// Hardware is set first, so the tests and the HitCore subscription exist before anything
        /// else. UpdateVoltage comes last, after base.Activate, because it does nothing while
        /// IsActive is false.
        /// </summary>
        public override void Activate()
        {
            if (IsActive)
            {
                return;
            }
            Hardware = ModuleController.GetHardware(ModuleId.Hit);
            UpdateTitle();

            EarsideController.MakeDefaultEarside();
            Init();

            HitControl.Activate();
            base.Activate();
            UpdateVoltage();
        }

        /// <summary>
        /// Calls base first, then HitControl, the reverse of the order Activate uses.
        /// </summary>
        public override void Deactivate()
        {
            if (!IsActive)
            {
                return;
            }
            base.Deactivate();
            HitControl.Deactivate();
        }

        /// <summary>
        /// A change of ear reapplies the battery voltage and notifies the serial, so bindings read
        /// the other ear's slot.
        /// </summary>
        public override Earside Earside
        {
            get { return base.Earside; }
            set
            {
                if (base.Earside == value)
                {
                    return;
                }
                base.Earside = value;
                UpdateVoltage();
                OnPropertyChanged("HearingAidSerial");
                OnPropertyChanged("HearingAidSettings");
                OnPropertyChanged("Earside");
            }
        }

        /// <summary>
        /// When setup opens while the hearing-aid view model is on a single side, it is moved to
        /// the module's current ear. A dual side is left as it is.
        /// </summary>
        public override bool IsShowingSetup
        {
            get { return base.IsShowingSetup; }
            set
            {
                if (value == IsShowingSetup)
                {
                    return;
                }
                base.IsShowingSetup = value;
                if (IsShowingSetup && !HearingAidViewModel.Earside.IsLikeDualSide())
                {
                    HearingAidViewModel.Earside = Earside;
                }
            }
        }

        public override ISession[] Session => base.Session;

        #endregion

        public TargetCalculatorManager TargetCalculatorManager { get; }

        public FittingSettings FittingSettings => TargetCalculatorManager.FittingSettings;

        public HitSettings HitSettings => m_hitSettings;

        /// <summary>
        /// Read from RemSettings the first time it is accessed and cached in the field after that.
        /// </summary>
        public GeneralRemSettings GeneralRemSettings => m_generalRemSettings ?? (m_generalRemSettings = m_moduleController.SettingsManager.GetSetting<RemSettings>().GeneralRemSettings);

        public ISignalsViewModel SignalsViewModel => m_hitTestViewModel?.HitSignalsViewModel;

        public IPlaylistManager PlaylistManager { get; }

        /// <summary>
        /// While setup is showing, every command goes straight to the base handler. Otherwise the
        /// reference-curve toggle and the ear toggle are handled here and return true. The ear
        /// toggle gives Right for Left and Left for anything else, so Both becomes Left.
        /// </summary>
        protected override bool CommandExecuter(Commands command)
        {
            if (!IsShowingSetup)
            {
                switch (command)
                {
                    case Commands.ToggleShowReferenceCurve:
                        {
                            HitSettings.GeneralHitSettings.ShowReferenceCurve = !HitSettings.GeneralHitSettings.ShowReferenceCurve;
                            return true;
                        }
                    case Commands.ToggleEarside:
                        {
                            Earside = Earside == Earside.Left ? Earside.Right : Earside.Left;
                            return true;
                        }

                    case Commands.OpenSamplingModule:
                        {
                            // The sampling test (059) runs on the REM module's view model and its
                            // REM settings, which this module lacks; the command goes on to the
                            // base handler only.
                            break;
                        }
                }
            }

            return base.CommandExecuter(command);
        }

        /// <summary>
        /// In setup the help comes from the selected setup. For the HIT wrapper it comes from the
        /// wrapper's inner selected test. Otherwise it comes from the selected test, or is null
        /// when no test is selected.
        /// </summary>
        protected override string HelpFile
        {
            get
            {
                if (IsShowingSetup)
                {
                    return SelectedSetup.HelpFile;
                }

                // For the Hit wrapper, the help file comes from its inner selected test. It is null
                // when none is selected.
                var ss = SelectedTest as HitTestWrapperViewModel;
                if (ss != null)
                {
                    return ss.SelectedTest?.HelpFile;
                }

                return SelectedTest?.HelpFile;
            }
        }

        #region Overrides of BaseModuleViewModelL

        /// <summary>
        /// The general setup edits the same ShownTestSettings object that the constructor seeded.
        /// </summary>
        protected override ISetup GenerateGeneralSetup()
        {
            return new HitGeneralSetupViewModel(ShownTestSettings, this);
        }

        #endregion

        #region Nested Types

        /// <summary>
        /// Adapts a HIT curve view model to IRemCurveViewModel. Frequencies and Levels map to X and
        /// Y. Name, DataPoints, Range and IsDashed are never assigned here, so they keep their
        /// default null or false.
        /// </summary>
        private class HitToRemTranslation : FrequencyCurveViewModel, IRemCurveViewModel
        {
            private readonly BaseRemCurveData m_baseRemTranslation;

            public HitToRemTranslation(HitProbeCurveData hitDataCurve, TestId testId, HitCurveType curveType, Earside earside, InterpolationMethod interpolate = InterpolationMethod.Linear, int smoothIndex = 0) : base(hitDataCurve, testId, curveType, earside, interpolate, smoothIndex)
            {
                // The REM signal level is copied from the HIT curve's condition level once, when
                // the object is built. SignalLevel reads the live value each time.
                m_baseRemTranslation = new BaseRemCurveData { Conditions = new RemCurveConditions { SignalLevel = HitCurveData.Conditions.Level } };
            }

            #region Overrides of IRemCurveViewModel

            public string Name { get; }

            public double[] Frequencies => X;

            public double[] Levels => Y;

            public double? SignalLevel => HitCurveData.Conditions.Level;

            public BaseRemCurveData BaseRemCurveData => m_baseRemTranslation;

            public ProbePoint[] DataPoints { get; }

            public RangePoint[] Range { get; }

            public bool IsDashed { get; }

            public bool ShowDots { get; set; }

            public bool IsBins { get; set; }
            /// <summary>
            /// Ignores shortFormat and always returns Description.
            /// </summary>
            public string ToDescription(bool shortFormat = false)
            {
                return Description;
            }

            #endregion
        }

        #endregion
    }
    #endregion
}
