/*
 * Builds the printable view of real-ear (REM) or live speech map (LSM) measurements for one or
 * both ears, combining REM sessions, an audiometry session, prescription targets, audiogram
 * overlays, MPO curves and a speech banana into collections a graph binds to. Settings are read in
 * Load, and sessions arrive through the Sessions setter. Both paths, and changes to TestId, curve
 * type, earside or ShowMpo, funnel into UpdateCurves, which rebuilds every visible curve from
 * scratch. Target curves are produced lazily per input level from the current target calculator
 * and are refreshed whenever that calculator is replaced. Subclasses supply the settings view, the
 * gain-type check and the graph and legend hooks.
 */
using Common.Config.TestSettings.Aud;
using Common.Config.TestSettings.Rem;
using Common.Config.TestSettings.Rem.Common;
using Common.Config.TestSettings.Rem.Fitting;
using Common.Config.TestSettings.Rem.Lsm;
using Common.Data.Aud.Audiometry;
using Common.Data.Helpers.Calc;
using Common.Data.Rem.Common;
using Common.Data.Rem.Lsm;
using Common.Data.Rem.Mpo;
using Common.Data.Rem.Recd;
using Common.Data.Rem.ReXr;
using Common.Interfaces.Core.Aud;
using Common.Interfaces.Core.Common;
using Common.Interfaces.Core.Rem;
using Common.Interfaces.Data;
using Common.Interfaces.Enums;
using Common.Interfaces.Setup;
using Common.Interfaces.Targets;
using Common.SelviTixUiElements.Module.ViewModels.Aud.Audiometry.Audiogram;
using Common.SelviTixUiElements.Module.ViewModels.Common;
using Common.SelviTixUiElements.Module.ViewModels.Rem;
using Common.Print.Data.Enums;
using Common.Print.ViewModels.Standard;
using Common.TargetCalculator;
using Seldavex.MvvmTools.Collections;
using Seldavex.MvvmTools.Collections.Interfaces;
using Seldavex.MvvmTools.Commands;
using Seldavex.MvvmTools.Converters;
using Seldavex.MvvmTools.Extensions;
using Seldavex.MvvmTools.Helpers.Implementations;
using Newtonsoft.Json;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;


namespace Common.Print.ViewModels.Rem
{
    /// <summary>
    /// With opt-in JSON serialization, only members marked JsonProperty are written here:
    /// RemCurveType, LsmCurveType, ShowMpo and TestId. The ShouldSerialize methods below further
    /// limit the two curve types to the active mode.
    /// </summary>
    [Serializable]
    [JsonObject(MemberSerialization.OptIn)]
    public abstract class RemDataPrintElementViewModel : PrintElementEarsideViewModel, IRemDataViewModel
    {
        #region Fields

        /// <summary>
        /// Three-way mode flag taken from the constructor: false means REM tests only, true means
        /// LSM only, and null means both are offered.
        /// </summary>
        private readonly bool? m_supportLsm;
        /// <summary>
        /// The currently shown test. SupportLsm only sets what can be chosen, while IsRem and IsLsm
        /// are derived from this value, so it decides which curves and settings are used.
        /// </summary>
        protected TestId m_testId;
        private readonly List<TestId> m_remTestIds;
        private readonly List<TestId> m_testIds;
        protected RemCurveType m_remCurveType;
        protected LsmCurveType m_lsmCurveType;

        protected ISession m_audSession;
        /// <summary>
        /// One REM session per ear, with index 0 for the left ear and index 1 for the right ear,
        /// filled by the Sessions setter. Either slot may stay null when no matching session
        /// exists.
        /// </summary>
        protected ISession[] m_remSession = new ISession[2];
        protected ITargetCalculator m_targetCalculator;
        protected readonly ObservableCollection<AudiogramCurveViewModel> m_audiogramCurveViewModels = new ObservableCollection<AudiogramCurveViewModel>();
        protected SpeechBananaTransform m_speechBananaTransform;
        protected readonly ObservableCollection<IRemCurveViewModel> m_visibleRemCurves = new ObservableCollection<IRemCurveViewModel>();
        /// <summary>
        /// Per-ear target collections, also indexed 0 for left and 1 for right. Each maps input
        /// levels to target curve view models through a converter set up in the constructor.
        /// </summary>
        protected readonly ConverterObservableCollection<int, ITargetCurveViewModel>[] m_targets = new ConverterObservableCollection<int, ITargetCurveViewModel>[2];
        /// <summary>
        /// Single view over both per-ear target collections. The Targets property exposes this, so
        /// the graph sees left and right targets together.
        /// </summary>
        protected MergingObservableCollection<ITargetCurveViewModel> m_mergedTargets;

        /// <summary>
        /// Hands out curve colours by curve create time. It is reset at the start of each
        /// UpdateCurves pass so that colour assignment starts over with every rebuild.
        /// </summary>
        protected readonly ColorPool m_colorPool = new ColorPool();
        protected bool? m_showMpo;
        protected bool m_useShowMpo;
        #endregion

        #region Abstract Members

        /// <summary>
        /// Creates the settings view.
        /// </summary>
        protected abstract Control CreateSettingsView();

        /// <summary>
        /// Whether the shown curve type is a gain curve type.
        /// </summary>
        [CloneIgnore]
        protected abstract bool IsGainCurveType { get; }

        #endregion

        #region Constructors

        /// <summary>
        /// With the default null argument the element offers REM and LSM and starts on REAR.
        /// Passing false gives REM tests only, starting on REAR, and passing true gives
        /// LiveSpeechMap only.
        /// </summary>
        public RemDataPrintElementViewModel(bool? supportLsm = null)
        {
            m_remTestIds = new List<TestId>(10)
            {
                TestId.REUR,
                TestId.REUG,
                TestId.REIG,
                TestId.REAR,
                TestId.REAG,
                TestId.REOR,
                TestId.REOG,
                TestId.RECD,
                TestId.MPO
            };
            // Starting curve types before UpdateCurveTypes runs. For the REAR start, Output is
            // already in the allowed list, so the setter is not triggered.
            m_remCurveType = RemCurveType.Output;
            m_lsmCurveType = LsmCurveType.Spectrum;
            RemCurveTypes = new ObservableCollection<RemCurveType> { RemCurveType.Gain };
            LsmCurveTypes = new ObservableCollection<LsmCurveType> { LsmCurveType.Ltas, LsmCurveType.Spectrum };
            // These get-only virtual properties can be assigned only here in the base constructor.
            // StartY of the graph is later taken from DefaultLevelStart in UpdateCurves.
            DefaultLevelStart = 20;
            DefaultLevelRange = 120;
            GroupId = PrintElementGroupId.Rem;

            m_supportLsm = supportLsm;
            if (m_supportLsm == false)
            {
                m_testId = TestId.REAR;
                m_testIds = m_remTestIds;
            }

            if (m_supportLsm == true)
            {
                m_testId = TestId.LiveSpeechMap;
                m_testIds = new List<TestId>(1)
                {
                    TestId.LiveSpeechMap
                };
            }

            if (m_supportLsm == null)
            {
                m_testIds = m_remTestIds;
                // m_testIds is the same list instance as m_remTestIds, so this Add also appends
                // the LSM test to m_remTestIds; both then hold ten entries.
                m_testIds.Add(TestId.LiveSpeechMap);
                m_testId = TestId.REAR;
            }

            m_earside = Earside.Left;

            // The converter reads TestId when it is called, not when the collection is built, so
            // the targets follow test changes. Each created view model captures the target
            // calculator that is current at that moment, which is why the collections are rebuilt
            // with Update when the calculator changes.
            m_targets[0] = new ConverterObservableCollection<int, ITargetCurveViewModel>(null, inputLevel => CreateTargetCurveViewModel(ToFittingCurveType(TestId), Earside.Left, inputLevel));
            m_targets[1] = new ConverterObservableCollection<int, ITargetCurveViewModel>(null, inputLevel => CreateTargetCurveViewModel(ToFittingCurveType(TestId), Earside.Right, inputLevel));
            m_mergedTargets = new MergingObservableCollection<ITargetCurveViewModel>(
                new List<IObservableCollection<ITargetCurveViewModel>>
                {
                    m_targets[0],
                    m_targets[1]
                });

            // Runs before any settings are loaded. Any curve-type change it causes reaches
            // UpdateCurves, which returns early because RemSettings is still null.
            UpdateCurveTypes();
            m_speechBananaTransform = new SpeechBananaTransform();
            // Links target refreshes to calculator replacement. See
            // OnRemPrintElementViewModelPropertyChanged.
            PropertyChanged += OnRemPrintElementViewModelPropertyChanged;
        }

        #endregion

        #region Properties

        #region TaskFittingTest

        /// <summary>
        /// Whether this view model supports Lsm.
        /// </summary>
        public bool SupportLsm => m_supportLsm != false;

        /// <summary>
        /// Whether this view model supports Rem.
        /// </summary>
        public bool SupportRem => m_supportLsm != true;

        /// <summary>
        /// Whether this view model supports both Rem and Lsm.
        /// </summary>
        public bool SupportRemLsm => m_supportLsm == null;

        /// <summary>
        /// Whether this view model is Lsm or not (Rem)
        /// </summary>
        public bool IsLsm => m_testId.IsFittingLSM();

        /// <summary>
        /// Whether this view model is Rem or not (Lsm)
        /// </summary>
        public bool IsRem => !IsLsm;

        /// <summary>
        /// Gets the rem graph view model.
        /// </summary>
        [CloneIgnore]
        public RemGraphViewModel RemGraphViewModel { get; protected set; }

        /// <summary>
        /// Gets the types of the rem curves to choose from.
        /// </summary>
        [CloneIgnore]
        public ObservableCollection<RemCurveType> RemCurveTypes { get; }

        /// <summary>
        /// Gets the type of the lsm curves to show.
        /// </summary>
        [CloneIgnore]
        public ObservableCollection<LsmCurveType> LsmCurveTypes { get; }

        /// <summary>
        /// Gets OR set the type of the rem curves to show.
        /// </summary>
        [JsonProperty]
        public RemCurveType RemCurveType
        {
            get => m_remCurveType;
            set
            {
                // Equal values return without rebuilding curves or raising a notification.
                if (value == m_remCurveType) return;
                m_remCurveType = value;
                // UpdateCurves rebuilds m_visibleRemCurves first. The loop then applies the new
                // type to the freshly created REM curves, and MPO curves are skipped because they
                // always stay in Spl.
                UpdateCurves();
                foreach (var curve in m_visibleRemCurves)
                {
                    if (curve is ReXrCurveViewModel viewModel && viewModel.TestId != TestId.MPO)
                    {
                        viewModel.CurveType = m_remCurveType;
                    }
                }

                OnPropertyChanged("RemCurveType");
            }
        }

        [JsonProperty]
        public LsmCurveType LsmCurveType
        {
            get => m_lsmCurveType;
            set
            {
                if (value == m_lsmCurveType) return;
                m_lsmCurveType = value;
                // As with RemCurveType, the curves are rebuilt first and the new LSM type is then
                // pushed onto each LSM curve in the rebuilt list.
                UpdateCurves();

                foreach (var curve in VisibleRemCurves)
                {
                    if (curve is LsmCurveViewModel viewModel)
                    {
                        viewModel.LsmCurveType = m_lsmCurveType;
                    }
                }

                OnPropertyChanged("LsmCurveType");
            }
        }

        /// <summary>
        /// Newtonsoft's ShouldSerialize convention: only the curve type of the active mode is
        /// written. A REM element therefore never stores an LSM curve type, and an LSM element
        /// never stores a REM curve type.
        /// </summary>
        public bool ShouldSerializeLsmCurveType() => IsLsm;

        public bool ShouldSerializeRemCurveType() => IsRem;


        /// <summary>
        /// In LSM mode the testId argument is ignored and only LsmCurveType is mapped. In REM mode
        /// the mapping depends on both RemCurveType and the given test.
        /// </summary>
        protected FittingCurveType ToFittingCurveType(TestId testId)
        {
            return IsLsm
                ? LsmCurveType.ToFittingCurveType()
                : RemCurveType.ToFittingCurveType(testId);
        }

        protected virtual int DefaultLevelStart { get; }
        protected virtual int DefaultLevelRange { get; }
        #endregion

        /// <summary>
        /// The order matters. Settings must be read before anything else, because UpdateCurves and
        /// the overlay properties return early or dereference RemSettings.
        /// </summary>
        public override bool Load(bool printing)
        {
            base.Load(printing);

            RemSettings = SettingsManager.GetSetting<RemSettings>();
            AudSettings = SettingsManager.GetSetting<AudSettings>();
            FittingSettings = SettingsManager.GetSetting<FittingSettings>();

            // A true setting in the settings turns the MPO overlay on. Otherwise the value
            // restored from JSON or set earlier stays in place, so a false setting never clears
            // it.
            if (MpoOverlaySettings?.ShowMpo == true)
            {
                ShowMpo = true;
            }

            // Update contents.
            UpdateGraphView(true);
            UpdateLegend(true);
            UpdateCurves();

            // The interactive settings view is created only once, and never while printing.
            if (!printing && SettingsView == null)
            {
                SettingsView = CreateSettingsView();
            }

            // Runs after the curves have been built. If RemCurveType or LsmCurveType falls back to
            // a default here, that setter triggers a second UpdateCurves pass.
            UpdateCurveTypes();

            return true;
        }

        #endregion

        #region Audiometry

        public IObservableCollection<IRemCurveViewModel> VisibleRemCurves => m_visibleRemCurves;
        /// <summary>
        /// No live curves exist for a print element. CloneTo checks this property for null before
        /// copying from it.
        /// </summary>
        public IObservableCollection<IRemCurveViewModel> LiveRemCurves => null;
        public IObservableCollection<ITargetCurveViewModel> Targets => m_mergedTargets;
        public IObservableCollection<AudiogramCurveViewModel> Audiograms => m_audiogramCurveViewModels;
        public IObservableCollection<IRemCurveViewModel> MpoCurves => null;

        #endregion

        #region Event Handlers

        protected override void OnEarsideChanged()
        {
            // Before Load or before content exists there is nothing to redraw.
            if (Content == null || RemSettings == null) return;
            UpdateGraphView();
            UpdateCurves();
        }

        private void OnRemPrintElementViewModelPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            // TargetCalculator's setter goes through SetProperty. A change notification with this
            // name makes both ears rebuild their target view models, so they pick up the new
            // calculator.
            if (args.PropertyName == "TargetCalculator")
            {
                m_targets[0].Update();
                m_targets[1].Update();
            }
        }

        #endregion

        #region Target Curves

        public AudiometryDataSet AudDataSet
        {
            get
            {
                // Takes the first Audiometry data set of the audiometry session. The result is
                // null when there is no session, no such data set, or a data set of another type.
                return m_audSession?.FirstOrDefault(n => n.TestId == TestId.Audiometry) as AudiometryDataSet;
            }
        }

        public ITargetCalculator TargetCalculator
        {
            get => m_targetCalculator;
            protected set => SetProperty(value, ref m_targetCalculator);
        }

        /// <summary>
        /// Builds a calculator for the prescription type configured for the current TestId. It is
        /// fed the fitting settings, the audiogram, and for each ear the first REUR curve as
        /// frequency and gain points. An ear with no REUR data passes null for that ear.
        /// </summary>
        protected void UpdateTargetCalculators()
        {
            if (Content == null || RemSettings == null) return;

            for (int i = 0; i < 2; i++)
            {
                if (Content == null || RemSettings == null) return;

                var tc = TargetCalculatorManager.CreateTargetCalculator(FittingSettings.GetPrescriptionType(TestId));
                if (tc != null)
                {
                    tc.Settings = FittingSettings;
                    tc.DataSet = AudDataSet;

                    for (int j = 0; j < 2; j++)
                    {
                        // j is 0 for the left ear and 1 for the right ear, matching m_remSession.
                        // The cast means a REUR data set of another type would throw here instead
                        // of being skipped.
                        tc.SetReug(j.ToEarside(), 
                            ((ReXrDataSet)m_remSession[j]?.FirstOrDefault(n => n.TestId == TestId.REUR))?.FirstOrDefault()?.Points.Select(p => new GainPoint(p.Frequency, p.Gain)).ToList(), 
                            PredictionType.Undefined);
                    }
                }

                // Assigning through the property raises the change notification that refreshes
                // both target collections. A null calculator, when none exists for the
                // prescription type, is stored as well.
                TargetCalculator = tc;
            }
        }

        #endregion

        #region Curves

        /// <summary>
        /// Both lists are cleared first and then refilled for the active mode only, so the list of
        /// the other mode stays empty. The final notification refreshes bindings even when the
        /// selected value did not change.
        /// </summary>
        protected virtual void UpdateCurveTypes()
        {
            RemCurveTypes.Clear();
            LsmCurveTypes.Clear();
            if (IsRem)
            {
                UpdateRemCurveTypes();

                OnPropertyChanged("RemCurveType");
            }
            else
            {
                LsmCurveTypes.Add(LsmCurveType.Ltas);
                LsmCurveTypes.Add(LsmCurveType.Spectrum);

                // Example: a restored LsmCurveType outside Ltas and Spectrum falls back to
                // Spectrum. That assignment runs the LsmCurveType setter and rebuilds the curves.
                if (!LsmCurveTypes.Contains(LsmCurveType))
                {
                    LsmCurveType = LsmCurveType.Spectrum;
                }

                OnPropertyChanged("LsmCurveType");
            }
        }

        /// <summary>
        /// Fills RemCurveTypes with the types that fit the current REM test and keeps the selected
        /// type if it is still allowed. It returns with an empty list for LSM or TestId.None.
        /// </summary>
        private void UpdateRemCurveTypes()
        {
            RemCurveTypes.Clear();
            if (!IsRem || TestId == TestId.None) return;

            RemCurveType defaultValue;
            switch (TestId)
            {
                case TestId.REUR:
                case TestId.REAR:
                case TestId.REOR:
                    RemCurveTypes.Add(RemCurveType.Output);
                    RemCurveTypes.Add(RemCurveType.Spl);
                    defaultValue = RemCurveType.Output;
                    break;
                case TestId.REOG:
                    RemCurveTypes.Add(RemCurveType.Gain);
                    defaultValue = RemCurveType.Gain;
                    break;
                case TestId.REUG:
                    RemCurveTypes.Add(RemCurveType.Gain);
                    defaultValue = RemCurveType.Gain;
                    break;
                case TestId.REAG:
                    RemCurveTypes.Add(RemCurveType.Gain);
                    defaultValue = RemCurveType.Gain;
                    break;
                case TestId.REIG:
                case TestId.RECD:
                    RemCurveTypes.Add(RemCurveType.Gain);
                    defaultValue = RemCurveType.Gain;
                    break;
                case TestId.MPO:
                    RemCurveTypes.Add(RemCurveType.Spl);
                    defaultValue = RemCurveType.Spl;
                    break;
                default:
                    // Reached only by a REM test id outside the listed cases.
                    throw new ArgumentOutOfRangeException();
            }

            // Example: moving from REAR with Output selected to REIG leaves only Gain in the list.
            // Output is not in it, so RemCurveType becomes Gain through the setter and the curves
            // are rebuilt.
            if (!RemCurveTypes.Contains(RemCurveType))
            {
                RemCurveType = defaultValue;
            }

            // The MPO toggle is offered only for REAR when the selected type is Spl-like, as
            // reported by IsLikeSpl.
            UseShowMpo = TestId == TestId.REAR && RemCurveType.IsLikeSpl();
        }

        /// <summary>
        /// The unaided REUR curve can be overlaid only for REIG, REOR and REOG, each controlled by
        /// its own settings flag. Every other test returns false.
        /// </summary>
        protected bool ShowReur
        {
            get
            {
                switch (TestId)
                {
                    case TestId.REIG:
                        return RemSettings.ReigSettings.ShowReur;

                    case TestId.REOR:
                    case TestId.REOG:
                        return RemSettings.ReorSettings.ShowReur;
                }

                return false;
            }
        }

        /// <summary>
        /// Whether to show the MPO or not.
        /// Null shows nothing.
        /// </summary>
        [JsonProperty]
        public bool? ShowMpo
        {
            get => m_showMpo;
            set
            {
                // The curves are rebuilt only when SetProperty reports a real change. Setting the
                // value to false or null removes the MPO curves on that rebuild.
                if (SetProperty(value, ref m_showMpo))
                {
                    UpdateCurves();
                }
            }
        }

        public bool UseShowMpo
        {
            get => m_useShowMpo;
            set => SetProperty(value, ref m_useShowMpo);
        }

        /// <summary>
        /// REM tests read their audiogram overlay flags from the REAR settings and LSM reads them
        /// from the LiveSpeechMap settings.
        /// </summary>
        protected IRemThresholdOverlaySettings ThresholdOverlaySettings => IsRem ? (IRemThresholdOverlaySettings)RemSettings.RearSettings : LsmSettings.LiveSpeechMapSettings;

        /// <summary>
        /// Target levels and flags come from the REIG settings for REIG, from the REAR settings for
        /// every other REM test, and from the LiveSpeechMap settings for LSM.
        /// </summary>
        protected IRemTargetOverlaySettings TargetOverlaySettings => IsRem ? TestId == TestId.REIG ? (IRemTargetOverlaySettings)RemSettings.ReigSettings : RemSettings.RearSettings : LsmSettings.LiveSpeechMapSettings;

        protected IRemMpoOverlaySettings MpoOverlaySettings => IsRem ? RemSettings.RearSettings : RemSettings.RearSettings;

        /// <summary>
        /// Creates the target curve view model.
        /// </summary>
        protected TargetCurveViewModel CreateTargetCurveViewModel(FittingCurveType curveType, Earside earside, int inputLevel)
        {
            // The view model captures the current m_targetCalculator, which may still be null at
            // this point.
            var viewModel = new TargetCurveViewModel(curveType, m_targetCalculator, inputLevel, earside);

            // The speech-o-gram display is enabled only in LSM mode and only when the LSM settings
            // turn it on.
            viewModel.IsSpeechOGram = IsLsm == true && LsmSettings?.LiveSpeechMapSettings.ShowSpeechOGram == true;

            return viewModel;
        }

        /// <summary>
        /// Updates the curves.
        /// </summary>
        protected virtual void UpdateCurves()
        {
            // Rebuilds every overlay for the current test, earside and sessions. The steps are:
            // create a target calculator if needed, rebuild the audiogram curves, rebuild the REM
            // or LSM curves per ear, and then refresh the legend, speech banana and graph.
            if (Content == null || RemSettings == null) return;

            if (RemGraphViewModel != null)
            {
                RemGraphViewModel.RemSettings = RemSettings;
                RemGraphViewModel.StartY = DefaultLevelStart;
            }

            // The target calculator is created lazily, and only once an audiometry data set with
            // at least one entry exists. Later rebuilds reuse it until TestId changes.
            if (m_audSession?.FirstOrDefault(n => n.TestId == TestId.Audiometry) is AudiometryDataSet audiometryDataSet)
            {
                if (m_targetCalculator == null)
                {
                    if (audiometryDataSet.FirstOrDefault() != null)
                    {
                        UpdateTargetCalculators();
                    }
                }
            }

            // Audiogram curves.
            if (m_audSession?.FirstOrDefault(n => n.TestId == TestId.Audiometry) is AudiometryDataSet audiometryData)
            {
                // The threshold and UCL overlays are refreshed only for the ears in the current
                // earside.
                UpdateAudiometryCurves(audiometryData, AudSettings, ThresholdType.Threshold, ThresholdOverlaySettings.ShowThreshold, m_earside);
                UpdateAudiometryCurves(audiometryData, AudSettings, ThresholdType.UCL, ThresholdOverlaySettings.ShowUcl, m_earside);
            }

            // Clearing the curve list and resetting the colour pool together means each rebuild
            // assigns colours afresh, in the order the curves are created.
            m_visibleRemCurves.Clear();
            m_colorPool.Reset();

            for (int i = 0; i < 2; i++)
            {
                // Index 0 is the left ear and index 1 is the right ear. Ears not included in the
                // current earside get no curves and keep their old target collection.
                if (m_earside.Includes(i))
                {
                    m_targets[i].Update();

                    var curEarside = i.ToEarside();
                    // The REUR curve is looked up only when it will be drawn or when the current
                    // test needs it as a reference. It is the first curve of the ear's REUR data
                    // set, or null.
                    var reug = (ShowReur || TestId.RequireReur()) ? (
                        (m_remSession[i])?.FirstOrDefault(n => n.TestId == TestId.REUR)
                        is ReXrDataSet reugDataSet ? reugDataSet?.FirstOrDefault() : null) : null;

                    // Setting the input levels makes the converter create one target curve per
                    // level for this ear.
                    m_targets[i].BaseCollection = TargetOverlaySettings.TargetLevels;

                    if (ShowReur)
                    {
                        if (reug != null)
                        {
                            m_visibleRemCurves.Add(CreateRemCurveViewModel(TestId.REUR, reug, curEarside));
                        }
                    }

                    // A test that needs REUR shows nothing for an ear without a REUR curve,
                    // including its MPO overlay. Other tests always proceed.
                    if (!TestId.RequireReur() || reug != null)
                    {
                        // Curve on current tab.
                        var dataSet = (m_remSession[i])?.FirstOrDefault(n => n.TestId == m_testId.ToDataSetId());

                        if (dataSet != null)
                        {
                            if (dataSet is IEnumerable enumerable)
                            {
                                // The foreach casts each element, so every entry of the data set
                                // must be a BaseRemCurveData.
                                foreach (BaseRemCurveData curveData in enumerable)
                                {
                                    var curveViewModel = CreateRemCurveViewModel(TestId, curveData, curEarside, reug);
                                    if (curveViewModel != null)
                                    {
                                        m_visibleRemCurves.Add(curveViewModel);
                                        if (RemGraphViewModel != null)
                                        {
                                            // The graph's maximum frequency only grows here.
                                            // Example: a maximum of 8000 and a curve ending at
                                            // 10000 raises it to 10000, while a curve ending at
                                            // 6000 leaves it at 8000.
                                            var max = (int)curveViewModel.Frequencies.LastOrDefault();
                                            if (max > RemGraphViewModel.MaxFrequency)
                                            {
                                                RemGraphViewModel.MaxFrequency = max;
                                            }
                                        }
                                    }
                                }
                            }
                        }

                        if (TestId == TestId.REAR || TestId == TestId.LiveSpeechMap)
                        {
                            // MPO curves are overlaid only on REAR and LSM, and only when ShowMpo
                            // is true.
                            UpdateMpoCurves(curEarside);
                        }

                    }
                }
            }

            UpdateLegend();
            // Runs after the curves are rebuilt so the speech banana uses the current curve type
            // and audiogram. The graph is updated last.
            UpdateSpeechBanana(true);
            UpdateGraphView();
        }

        /// <summary>
        /// Create mpo curves for this earside.
        /// </summary>
        protected IList<IRemCurveViewModel> CreateMpoCurves(Earside earside)
        {
            // Stays null when no MPO curve is found, so callers get null instead of an empty list.
            IList<IRemCurveViewModel> viewModels = null;

            // For a dual-side earside, the method calls itself once per ear and merges the per-ear
            // results.
            if (earside.IsLikeDualSide())
            {
                for (var i = 0; i < 2; i++)
                {
                    var viewModel = CreateMpoCurves(i.ToEarside());
                    if (viewModel != null)
                    {
                        if (viewModels == null)
                        {
                            viewModels = new List<IRemCurveViewModel>();
                        }

                        viewModels.AddRange(viewModel);
                    }
                }

                return viewModels;
            }

            // Index picks the ear's REM session. An ear without a session or without an MPO data
            // set yields null.
            var dataSet = (m_remSession[earside.Index()])?.FirstOrDefault(n => n.TestId == TestId.MPO);

            if (dataSet is IEnumerable enumerable)
            {
                foreach (BaseRemCurveData curveData in enumerable)
                {
                    var vm = CreateRemCurveViewModel(TestId.MPO, curveData, earside);

                    if (vm != null)
                    {
                        if (viewModels == null)
                        {
                            viewModels = new List<IRemCurveViewModel>();
                        }
                        viewModels.Add(vm);
                    }
                }
            }

            return viewModels;
        }

        protected virtual void UpdateMpoCurves(Earside earside)
        {
            // Only an explicit true adds curves. Both false and null add none.
            if (ShowMpo == true)
            {
                var curves = CreateMpoCurves(earside);

                if (curves != null)
                {
                    m_visibleRemCurves.AddRange(curves);
                }
            }
        }

        /// <summary>
        /// Create a RemCurveViewModel for the given settings and data.
        /// </summary>
        /// <param name="testId">Test ID.</param>
        /// <param name="curveData">Curve data.</param>
        /// <param name="earside">Earside.</param>
        /// <param name="baseGain">Base of the calculation.</param>
        /// <returns>RemCurveViewModel, null if could not create.</returns>
        protected BaseRemCurveViewModel CreateRemCurveViewModel(TestId testId, BaseRemCurveData curveData, Earside earside, RemCurveData baseGain = null)
        {
            // MPO curves always use the Spl type with dots. Their colour depends on the stimulus
            // signal level, which falls back to 90 when the curve has no conditions.
            if (testId == TestId.MPO)
            {
                return new ReXrCurveViewModel(curveData as RemCurveData, RemCurveType.Spl, earside, testId.Convert("short"))
                {
                    ShowDots = true,
                    Color = MpoCurveData.GetMpoColor(curveData.Conditions?.SignalLevel ?? 90d)
                };
            }

            if (testId == TestId.RECD)
            {
                // A RECD entry that is not RecdCurveData falls through to the general REM branch
                // below.
                if (curveData is RecdCurveData recdCurveData)
                {
                    return new RecdCurveViewModel(recdCurveData, RecdCurveType.Tecd, earside, GeneralRemSettings.InterpolationMethod, GeneralRemSettings.SmoothIndex);
                }
            }

            if (IsRem)
            {
                var remCurveData = curveData as RemCurveData;

                // Unaided curves use the selected type mapped through ToREUG. The reported test
                // becomes REUG when that mapped type is a gain type and REUR otherwise, whichever
                // of the two was asked for.
                if (testId == TestId.REUR || testId == TestId.REUG)
                {
                    var viewModel = new ReXrCurveViewModel(remCurveData, RemCurveType.ToREUG(), earside, RemCurveType.ToREUG().IsGain() ? TestId.REUG : TestId.REUR, GeneralRemSettings.InterpolationMethod, RemSettings.GeneralRemSettings.SmoothIndex);
                    viewModel.Color = viewModel.Color ?? m_colorPool.GetColor(curveData.CreateTime);
                    return viewModel;
                }

                // Every other REM test uses the selected RemCurveType. baseGain, the ear's REUR
                // curve when one was looked up, is passed as the reference for the calculation.
                var vm = new ReXrCurveViewModel(remCurveData, RemCurveType, earside, testId, GeneralRemSettings.InterpolationMethod, GeneralRemSettings.SmoothIndex, baseGain);
                // A colour the view model already set is kept. Otherwise the pool assigns one
                // based on the curve's create time.
                vm.Color = vm.Color ?? m_colorPool.GetColor(curveData.CreateTime);
                return vm;
            }

            // Reached only in LSM mode. The peaks and valleys range follows the LSM settings.
            var vmLsm = new LsmCurveViewModel(curveData as LsmCurveData, LsmCurveType, earside, GeneralRemSettings.InterpolationMethod, GeneralRemSettings.SmoothIndex)
            {
                IsRangeShown = LsmSettings.LiveSpeechMapSettings.ShowPeaksAndValleys
            };
            vmLsm.Color = vmLsm.Color ?? m_colorPool.GetColor(curveData.CreateTime);
            return vmLsm;
        }

        /// <summary>
        /// Create AudiogramCurveViewModels to audiometryDataSet.
        /// </summary>
        /// <param name="audiometryDataSet">Target AudiometryDataSet.</param>
        /// <param name="audSettings">AudSettings.</param>
        /// <param name="thresholdType">Threshold Type.</param>
        /// <param name="show">Add if true, else remove.</param>
        /// <param name="showEarside">Earside of the tab.</param>
        protected void UpdateAudiometryCurves(AudiometryDataSet audiometryDataSet, AudSettings audSettings, ThresholdType thresholdType, bool show, Earside showEarside = Earside.Both)
        {
            // Curves of this threshold type for the affected ears are removed first, so repeated
            // calls replace them instead of piling them up. When show is false, the method only
            // removes.
            m_audiogramCurveViewModels.RemoveAll(c => c.AudiometryCurveData.ThresholdType == thresholdType && showEarside.Includes(c.AudiometryCurveData.Earside));

            if (show)
            {
                AudiometryCurveData curveData = null;

                for (int i = 0; i < 2; i++)
                {
                    if (showEarside.Includes(i))
                    {
                        var curEarside = i.ToEarside();
                        curveData = null;

                        // For DSL, the measured audiogram is converted from HL to SPL. A missing
                        // UCL is predicted from the threshold audiogram.
                        if (FittingSettings.GetPrescriptionType(m_testId) == FittingPrescriptionType.Dsl)
                        {
                            curveData = audiometryDataSet?.GetCommonAudiogram(curEarside, null, thresholdType);

                            if (curveData != null)
                            {
                                curveData = HL2SPLCalculator.HL2SPL(curveData);
                            }
                            else if (thresholdType == ThresholdType.UCL)
                            {
                                curveData = PredictedUCL.CalcPredictedUCL(audiometryDataSet?.GetCommonAudiogram(curEarside, null, ThresholdType.Threshold));
                            }
                        }
                        else
                        {
                            // For other prescriptions, the SPL values come from the target
                            // calculator: AcInSpl for the threshold and UclInSpl for the UCL.
                            var fittingCurveType = thresholdType == ThresholdType.Threshold ? FittingCurveType.AcInSpl : FittingCurveType.UclInSpl;
                            var points = TargetCalculator?.CalculateTarget(curEarside, fittingCurveType)?.Target;

                            if (points != null && points.Count > 0)
                            {
                                curveData = new AudiometryCurveData { ThresholdType = thresholdType, Earside = curEarside };
                                foreach (var fittingPoint in points)
                                {
                                    // Levels are rounded away from zero to whole numbers and
                                    // marked as estimated. Example: 52.5 becomes 53 and -2.5
                                    // becomes -3.
                                    curveData.Add(new AudiometryDataPoint { Frequency = fittingPoint.Frequency, Level = (int)Math.Round(fittingPoint.Gain, MidpointRounding.AwayFromZero), Status = AudStatus.Estimated });
                                }
                            }
                            else if (thresholdType == ThresholdType.UCL)
                            {
                                curveData = PredictedUCL.CalcPredictedUCL(audiometryDataSet?.GetCommonAudiogram(curEarside, null, ThresholdType.Threshold));
                            }
                        }

                        // Audiogram overlays are added only for REAR and LSM. For every other
                        // test, this method ends up only removing curves.
                        if (m_testId == TestId.REAR || m_testId == TestId.LiveSpeechMap)
                        {
                            if (curveData != null)
                            {
                                m_audiogramCurveViewModels.Add(new AudiogramCurveViewModel(curveData, audSettings));
                            }
                        }
                    }
                }
            }

            UpdateSpeechBanana(true);
        }

        #endregion

        #region Session

        /// <summary>
        /// Gets OR sets the sessions.
        /// </summary>
        [CloneIgnore]
        public override IList<ISession> Sessions
        {
            get => base.Sessions;
            set
            {
                // A null list leaves the previously cached audiometry and REM sessions in place.
                // The curves are still rebuilt.
                base.Sessions = value;
                if (Sessions != null)
                {
                    // The first matching session wins: one audiometry session, plus one REM
                    // session per ear, stored left in slot 0 and right in slot 1.
                    m_audSession = Sessions.FirstOrDefault(n => n.ModuleId == ModuleId.Aud);
                    m_remSession[0] = Sessions.FirstOrDefault(n => n.ModuleId == ModuleId.Rem && n.Earside == Earside.Left);
                    m_remSession[1] = Sessions.FirstOrDefault(n => n.ModuleId == ModuleId.Rem && n.Earside == Earside.Right);
                }

                UpdateCurves();
            }
        }

        #endregion

        #region Settings

        /// <summary>
        /// Settings for Rem.
        /// </summary>
        [JsonIgnore]
        [CloneIgnore]
        public RemSettings RemSettings { get; protected set; }

        [JsonIgnore]
        [CloneIgnore]
        public GeneralRemSettings GeneralRemSettings => RemSettings?.GeneralRemSettings;

        [JsonIgnore]
        [CloneIgnore]
        public LsmSettings LsmSettings => RemSettings?.LsmSettings;

        /// <summary>
        /// Audiometry settings.
        /// </summary>
        [JsonIgnore]
        [CloneIgnore]
        public AudSettings AudSettings { get; protected set; }

        [JsonIgnore]
        [CloneIgnore]
        public FittingSettings FittingSettings { get; protected set; }

        #endregion

        #region Test Id

        [JsonProperty]
        public TestId TestId
        {
            get => m_testId;
            set
            {
                if (value == m_testId) return;
                m_testId = value;
                // Clears the speech banana's audiogram so it is assigned again the next time the
                // banana is shown.
                m_speechBananaTransform.AudiometryDataSet = null;

                UpdateTestId();

                OnPropertyChanged("TestId");
            }
        }

        /// <summary>
        /// Curve types are fixed first, because they may reset RemCurveType. Calculators are
        /// rebuilt next for the new test's prescription, and then the curves. IsRem and IsLsm are
        /// derived from the test id, so they are notified explicitly.
        /// </summary>
        private void UpdateTestId()
        {
            UpdateCurveTypes();
            UpdateTargetCalculators();
            UpdateCurves();
            OnPropertyChanged("IsRem");
            OnPropertyChanged("IsLsm");
        }

        [CloneIgnore]
        public List<TestId> TestIds => m_testIds;

        [CloneIgnore]
        protected int SpeechBananaOffset
        {
            get
            {
                // The banana is shifted down by 10 for the LSM spectrum view and not shifted in
                // any other case.
                if (IsLsm && LsmCurveType == LsmCurveType.Spectrum)
                {
                    return -10;
                }

                return 0;
            }
        }

        /// <summary>
        /// Hook for subclasses, with no behaviour here. The force flag is passed as true from Load.
        /// </summary>
        protected virtual void UpdateGraphView(bool force = false)
        {
        }

        protected virtual void UpdateLegend(bool force = false)
        {
        }

        /// <summary>
        /// Shows the speech banana only on REAR or LSM with a DSL prescription and a non-gain curve
        /// type, and then returns true. In every other case it detaches the banana from the graph,
        /// if there is one, and returns false.
        /// </summary>
        protected virtual bool UpdateSpeechBanana(bool recalculate = false)
        {
            var shouldShowSpeechBanana = false;
            if (TestId == TestId.REAR || TestId == TestId.LiveSpeechMap)
            {
                if (FittingSettings.GetPrescriptionType(m_testId) == FittingPrescriptionType.Dsl && !IsGainCurveType)
                {
                    shouldShowSpeechBanana = true;
                }
            }

            if (shouldShowSpeechBanana)
            {
                m_speechBananaTransform.Offset = SpeechBananaOffset;
                m_speechBananaTransform.AudiometryDataSet = AudDataSet;

                if (RemGraphViewModel != null)
                {
                    RemGraphViewModel.SpeechBananaTransform = m_speechBananaTransform;
                }

                // Recalculation is optional. The offset and audiogram are always assigned before
                // it runs.
                if (recalculate) m_speechBananaTransform.Update();
                return true;
            }

            if (RemGraphViewModel == null)
            {
                return false;
            }

            RemGraphViewModel.SpeechBananaTransform = null;
            return false;
        }

        #endregion

        #region Cloning

        /// <summary>
        /// Clones to another object.
        /// </summary>
        protected override void CloneTo(PrintElementViewModel clone)
        {
            // The base copy runs first, then the REM-specific state.
            base.CloneTo(clone);

            if (clone is RemDataPrintElementViewModel printElementViewModel)
            {
                // Setting TestId on the clone runs its full test update, which rebuilds the
                // clone's curve types, calculators and curves from its own sessions and settings.
                printElementViewModel.TestId = TestId;
                printElementViewModel.TestIds.Clear();
                printElementViewModel.TestIds.AddRange(TestIds);
                // The audiograms and curve view models from this element are appended to whatever
                // the clone's rebuild has already produced.
                printElementViewModel.Audiograms.AddRange(m_audiogramCurveViewModels);
                printElementViewModel.VisibleRemCurves.AddRange(m_visibleRemCurves);

                if (LiveRemCurves != null)
                {
                    printElementViewModel.LiveRemCurves.AddRange(LiveRemCurves);
                }

                // Only the active mode's curve type and list are carried over. The selected type
                // is set first, and the allowed list is replaced afterwards.
                if (IsRem)
                {
                    printElementViewModel.RemCurveType = m_remCurveType;
                    printElementViewModel.RemCurveTypes.Clear();
                    printElementViewModel.RemCurveTypes.AddRange(RemCurveTypes);
                }
                else
                {
                    printElementViewModel.LsmCurveType = m_lsmCurveType;
                    printElementViewModel.LsmCurveTypes.Clear();
                    printElementViewModel.LsmCurveTypes.AddRange(LsmCurveTypes);
                }
            }
        }

        public ICommand ToggleCurveTypeCommand { get; }

        #endregion
    }
}
