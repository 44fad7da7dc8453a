/*
 * Runs the fitting and MPO frequency tests and draws per-ear prescription target curves on a left
 * and a right graph. The public UpdateTargets() overload hands the rebuild to m_targetUpdater. Its
 * callback sets up one target calculator per ear with the side panel's settings, the module's data
 * set and cached REUG/RECD data. It then replaces that ear's curves with one curve per target
 * level. A separate current-level target follows the test level, either directly or through an
 * interval updater when the calculator is slow. Changes to settings, the side panel, the client,
 * the data set, the earside, the curve type or the levels all lead to the same rebuild.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Windows.Input;
using System.Windows.Media;
using Common.Config.TestSettings.Common;
using Common.Config.TestSettings.Hit;
using Common.Config.TestSettings.Rem.Fitting;
using Common.Data.Hit.Common;
using Common.Data.Rem.Common;
using Common.Data.Rem.Recd;
using Common.Interfaces.Core.Common;
using Common.Interfaces.Core.Hit;
using Common.Interfaces.Data;
using Common.Interfaces.Enums;
using Common.Interfaces.Setup;
using Common.Interfaces.Targets;
using Common.SelviTixUiElements.Module.ViewModels.Common;
using Common.SelviTixUiElements.Module.ViewModels.Hit;
using Common.SelviTixUiElements.Module.ViewModels.Rem;
using Common.TargetCalculator;
using Seldavex.MvvmTools.Collections;
using Seldavex.MvvmTools.Collections.Interfaces;
using Seldavex.MvvmTools.Commands;
using Seldavex.MvvmTools.Helpers.Implementations;
using Seldavex.MvvmTools.Interfaces;
using Seldavex.MvvmTools.Services;
using SelviTixUiElements.Helpers;
using Modules.HitModule.ViewModels.Common;
using Modules.HitModule.ViewModels.Tests;
using Modules.HitModule.Views.Fitting;
using Modules.RemModule.ViewModels.RemCommon;
using Modules.RemModule.ViewModels.Recd;

namespace Modules.HitModule.ViewModels.Fitting
{
    partial class HitFittingTestViewModel : FrequencyTestViewModel, IHitTargetViewModel, ITargetCalculatorControl
    {
        #region Fields

        /// <summary>
        /// Right-ear graph, created beside the inherited left-ear graph in CreateGraphViewModels.
        /// </summary>
        private BaseHitGraphViewModel m_graphViewModel2;
        protected ITargetCalculator m_targetCalculator;
        protected readonly FittingSidePanelViewModel m_fittingSidePanelViewModel;

        private bool m_wasActivated;

        /// <summary>
        /// Exists only between Activate and Deactivate; while it is null, level changes on a slow
        /// calculator are not passed to the current-level targets.
        /// </summary>
        private IntervalUpdater<int> m_currentLevelTargetsUpdater;
        /// <summary>
        /// Its callback rebuilds both ears; every UpdateTargets() call goes through it rather than
        /// rebuilding inline.
        /// </summary>
        private readonly SingleDispatcherOperation m_targetUpdater;

        /// <summary>
        /// Holds two sub-collections addressed by ear index (GetCollection(0) and
        /// GetCollection(1)), read back through LeftTargets and RightTargets.
        /// </summary>
        protected readonly MergingObservableCollection<ITargetCurveViewModel> m_targets =
            new MergingObservableCollection<ITargetCurveViewModel>(new ObservableCollection<ITargetCurveViewModel>(), new ObservableCollection<ITargetCurveViewModel>(), false);

        /// <summary>
        /// Extra target per ear index drawn at the current test level; it is also stored in that
        /// ear's m_targets sub-collection, and an entry may be null.
        /// </summary>
        protected ITargetCurveViewModel[] m_currentLevelTarget = new ITargetCurveViewModel[2];
        protected ObservableCollection<TargetLevel> m_targetLevels = new ObservableCollection<TargetLevel>();
        private bool m_useRecd = true;
        private bool m_useReug = true;
        /// <summary>
        /// Per-ear caches filled lazily by the getters; Activate and OnDataUpdated reset them to
        /// null so fresh data is read on next use.
        /// </summary>
        private readonly RemCurveData[] m_reurCurveData = new RemCurveData[2];
        private readonly RecdCurveData[] m_recdCurveData = new RecdCurveData[2];
        #endregion

        #region Constructor

        /// <summary>
        /// Event subscriptions are set up before m_targetUpdater is assigned, so anything in the
        /// handlers that calls UpdateTargets() depends on that field existing by the time they
        /// fire.
        /// </summary>
        public HitFittingTestViewModel(TestId testId, HitModuleViewModel hitModuleViewModel, IHitTestViewModel hitTestViewModel) : base (hitModuleViewModel, hitTestViewModel, testId)
        {
            m_hitModuleViewModel.PropertyChanged += OnHitModuleViewModelPropertyChanged;
            m_fittingSidePanelViewModel = new FittingSidePanelViewModel(m_hitModuleViewModel, m_hitModuleViewModel.TargetCalculatorManager, this, TestId.HitFitting);
            m_fittingSidePanelViewModel.PropertyChanged += OnFittingSidePanelViewModelPropertyChanged;
            HitFittingSettings.PropertyChanged += OnHitFittingSettingsPropertyChanged;
            // Makes sure the fitting settings carry the database's selected client if they have
            // none yet.
            if (FittingSettings?.GetClient() == null)
                UpdateClient();

            m_targetUpdater = new SingleDispatcherOperation(() =>
            {
                UpdateTargets(Earside.Both);
            });

            // The MPO test uses a single fixed 90 level and does not watch the level list; the
            // fitting test takes its levels from settings and rebuilds on any change to the list.
            if (testId == TestId.HitMPO)
                m_targetLevels.Add(new TargetLevel(90));
            else
            {
                m_targetLevels.AddRange(HitFittingSettings.TargetLevels.Select(l => new TargetLevel(l)));
                m_targetLevels.CollectionChanged += OnTargetLevelsCollectionChanged;
            }
            
            // Switching the selected client refreshes the client held by the fitting settings.
            m_moduleController.Database.PropertyChanged += OnDatabasePropertyChanged;

            ToggleDualPlotCommand = new Command(() => UseDualPlot = !UseDualPlot);
        }

        public HitModuleViewModel ModuleViewModel => m_hitModuleViewModel;
        private HitFittingSettings HitFittingSettings => HitSettings.HitFittingSettings;
        private FittingSettings FittingSettings => m_fittingSidePanelViewModel.FittingSettings;
        #endregion

        #region Override

        protected override void CreateGraphViewModels()
        {
            // Left and right graphs are separate, so each ear's targets can be shown on its own
            // plot.
            m_graphViewModel = CreateGraphViewModel(Earside.Left);
            m_graphViewModel2 = CreateGraphViewModel(Earside.Right);
        }

        public override IList<IHitGraphViewModel> GraphViewModels =>
            new List<IHitGraphViewModel> { m_graphViewModel, m_graphViewModel2 };

        protected override bool UseGlobalCurveType => false;

        private void UpdateClient()
        {
            FittingSettings?.SetClient(m_moduleController.Database.SelectedClient);
        }

        /// <summary>
        /// For the fitting test, picks the nearest calculated target level near 65 so the test
        /// starts on a level that already has a target.
        /// </summary>
        protected override int? DefaultLevel
        {
            get
            {
                if(TestId == TestId.HitMPO)
                    return 90;
                var targets = m_targets.GetCollection(Earside.Index());
                // Applies only if some calculated target lies within 10 of 65. The pick is then
                // the level nearest 65 among all of the ear's targets. For levels 55, 70 and 80
                // this returns 70 (distance 5). If 60 and 70 tie, the stable OrderBy keeps the one
                // listed first.
                if (targets.Any(t => t != null && t.IsCalculated && Math.Abs(65 - t.InputLevel) <= 10))
                    return targets.OrderBy(t => Math.Abs(65 - t.InputLevel)).First().InputLevel;
                return 65;
            }
        }

        /// <summary>
        /// The MPO test is forced to level 90 both here and on the running test object, if that
        /// object exposes a level.
        /// </summary>
        protected override void PresetTestDefaults()
        {
            base.PresetTestDefaults();
            if (TestId == TestId.HitMPO)
            {
                m_level = 90;
                if (HitTest is IHitTestLevel test)
                    test.Level = 90;
            }
        }

        protected override HitCurveType DefaultCurveType
        {
            get
            {
                if (m_testId == TestId.HitFitting)
                    return HitFittingSettings.DefaultCurveType;
                if (m_testId == TestId.HitMPO)
                    return HitFittingSettings.DefaultMpoCurveType;
                return base.DefaultCurveType;
            }
        }

        /// <summary>
        /// Also resets m_level as a side effect (65 for fitting, 90 for MPO); any other test id
        /// throws.
        /// </summary>
        protected override IList<HitCurveType> CreateCurveTypes()
        {
            switch (TestId)
            {
                case TestId.HitFitting:
                    m_level = 65;
                    return new List<HitCurveType> { HitCurveType.Normal, HitCurveType.Mpo };
                case TestId.HitMPO:
                    m_level = 90;
                    return new List<HitCurveType> { HitCurveType.MpoNormal, HitCurveType.Mpo };
            }
            throw new ArgumentException();
        }

        protected override void OnCurveTypeUpdated()
        {
            base.OnCurveTypeUpdated();
            UpdateTargets();
        }

        protected override MeasurementSettings MeasurementSettings =>
            m_hitModuleViewModel.HitSettings.FittingMeasurementSettings;

        /// <summary>
        /// earside must have a value; a null earside makes .Value throw.
        /// </summary>
        protected override BaseHitGraphViewModel CreateGraphViewModel(Earside? earside)
        {
            return new HitGraphViewModel(earside.Value, this, m_hitTestViewModel, this) { MaxFrequency = MeasurementSettings.MaxFrequency };
        }

        /// <summary>
        /// The MPO level can never be changed by the user.
        /// </summary>
        public override bool IsLevelFixed => base.IsLevelFixed || TestId == TestId.HitMPO;

        /// <summary>
        /// Slow calculators get the new level through the interval updater, so targets are not
        /// recomputed on every step. Other calculators rebuild the current-level target at once.
        /// Both paths then recolour the live curves.
        /// </summary>
        protected override void OnLevelChanged(int level)
        {
            base.OnLevelChanged(level);
            // FittingSettings.ModuleType is read only when a calculator exists, because the &&
            // stops first.
            if (m_targetCalculator != null && m_targetCalculator.FittingType.IsSlowCalculator(FittingSettings.ModuleType, FittingCurveType))
            {
                if (m_currentLevelTargetsUpdater != null)
                    m_currentLevelTargetsUpdater.Value = level;
            }
            else
                UpdateCurrentLevelTarget();
            UpdateLiveCurvesColor();
            OnPropertyChanged(nameof(Level));
        }

        private void OnHitFittingSettingsPropertyChanged(object sender, PropertyChangedEventArgs agrs)
        {
            switch (agrs.PropertyName)
            {
                // Turning the current-level target on or off adds or removes it without rebuilding
                // the other targets.
                case nameof(HitFittingSettings.ShowTargetForCurrentLevel):
                    UpdateCurrentLevelTarget();
                    break;
                case nameof(HitFittingSettings.UseDualPlot):
                    // Settings and the view model's dual-plot flag are kept in step both ways; the
                    // equality check in UseDualPlot stops the loop.
                    UseDualPlot = HitFittingSettings.UseDualPlot;
                    break;
            }
        }


        private void OnDatabasePropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            if (args.PropertyName == nameof(IDatabase.SelectedClient))
                UpdateClient();
        }

        private void OnTargetLevelsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            UpdateTargets();
        }

        private void OnFittingSidePanelViewModelPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            switch (args.PropertyName)
            {
                // A new prescription may need a different calculator type, so the whole set is
                // rebuilt.
                case nameof(FittingSidePanelViewModel.FittingPrescription):
                    UpdateTargets();
                    break;
                // REUG availability depends on this side-panel flag, so the bound property is
                // refreshed.
                case nameof(FittingSidePanelViewModel.CouplerDependsOnReur):
                    OnPropertyChanged(nameof(IsReugAvailable));
                    break;
            }
        }

        /// <summary>
        /// Targets and RECD availability depend on the selected ear, so both are refreshed.
        /// </summary>
        protected override void OnEarsideChanged()
        {
            base.OnEarsideChanged();
            UpdateTargets();
            OnPropertyChanged(nameof(IRecdAudioGataViewModel.IsRecdAvailable));
        }

        /// <summary>
        /// Replacing the calculator unhooks its event and disposes it before the new one is
        /// subscribed; setting the same instance does nothing.
        /// </summary>
        public ITargetCalculator TargetCalculator
        {
            get => m_targetCalculator;
            set
            {
                if (m_targetCalculator == value)
                    return;
                if (m_targetCalculator != null)
                {
                    m_targetCalculator.TargetsUpdated -= OnTargetCalculatorTargetsUpdated;
                    m_targetCalculator.Dispose();
                }
                m_targetCalculator = value;
                if (m_targetCalculator != null)
                    m_targetCalculator.TargetsUpdated += OnTargetCalculatorTargetsUpdated;
                OnPropertyChanged(nameof(TargetCalculator));
            }
        }

        /// <summary>
        /// Schedules a rebuild for both ears on m_targetUpdater rather than running it on the
        /// calling stack.
        /// </summary>
        internal void UpdateTargets()
        {
            m_targetUpdater.BeginInvoke();
        }

        /// <summary>
        /// For Both, Left runs first and may create and store a new calculator. Right then finds a
        /// matching FittingType and reuses it, so both ears share one instance.
        /// </summary>
        private void UpdateTargets(Earside earside)
        {
            if (earside.IsLikeDualSide())
            {
                UpdateTargets(Earside.Left);
                UpdateTargets(Earside.Right);
                return;
            }
            var earsideIndex = earside.Index();
            ITargetCalculator tempTargetCalculator;
            // The existing calculator is reused only while its fitting type matches the side
            // panel's prescription; otherwise the manager creates a new one, which may be null.
            if (TargetCalculator != null && TargetCalculator.FittingType == m_fittingSidePanelViewModel.FittingPrescriptionType)
                tempTargetCalculator = TargetCalculator;
            else
                tempTargetCalculator =
                    TargetCalculatorManager.CreateTargetCalculator(m_fittingSidePanelViewModel.FittingPrescriptionType);
            // Settings, data set, REUG gain and RECD are applied inside one Suppressor scope on
            // the calculator, ended by the using block. REUG or RECD is passed as null when its
            // Use flag is off.
            if (tempTargetCalculator != null)
                using(new Suppressor(tempTargetCalculator))
                {
                    tempTargetCalculator.Settings = m_fittingSidePanelViewModel.FittingSettings;
                    tempTargetCalculator.DataSet = m_hitModuleViewModel.AudDataSet;
                    tempTargetCalculator.SetReug(earside, UseReug ? GetReurCurveData(earside)?.CalcGain() : null);
                    var recdCurveData = UseRecd ? GetRecdCurveData(earside) : null;
                    tempTargetCalculator.SetRecd(earside, recdCurveData?.CalcRecd(), recdCurveData);
                }
            
            // The property setter disposes any previous calculator that differs from the chosen
            // one.
            TargetCalculator = tempTargetCalculator;

            var collection = m_targets.GetCollection(earsideIndex);
            // Old target view models are disposed before the ear's list is cleared; the null check
            // covers empty slots left by UpdateCurrentLevelTarget.
            collection.ForEach(t => t?.Dispose());
            collection.Clear();
            if (m_targetCalculator == null)
                return;
            // One delayed target curve per configured level keeps that level's IsShown. The last
            // flag is true only for the Mpo curve type in the fitting test.
            foreach (TargetLevel targetLevel in m_targetLevels)
            {
                collection.Add(new DelayedTargetCurveViewModel(FittingCurveType, m_targetCalculator, targetLevel.Level, earside, false, CurveType == HitCurveType.Mpo && m_testId != TestId.HitMPO)
                {
                    IsShown = targetLevel.IsShown
                });
            }
            // The rebuild just cleared the ear's list, so the current-level target has to be added
            // again.
            UpdateCurrentLevelTarget(earside);
        }

        /// <summary>
        /// Maps the test to the calculator's curve kind: fitting follows the selected curve type
        /// and MPO is fixed. Any other test id throws.
        /// </summary>
        protected virtual FittingCurveType FittingCurveType
        {
            get
            {
                switch (m_testId)
                {
                    case TestId.HitFitting:
                        return m_curveType.FittingCurveType();
                    case TestId.HitMPO:
                        return FittingCurveType.MPO;
                    default:
                        throw new ArgumentException(nameof(FittingCurveType));
                }
            }
        }

        /// <summary>
        /// Called by the interval updater with the latest level; it changes input levels on the
        /// existing current-level targets without creating new ones.
        /// </summary>
        private void UpdateCurrentLevelTargetsLevel(int level)
        {
            foreach (var t in m_currentLevelTarget)
                if (t is not null)
                    t.InputLevel = level;
        }

        /// <summary>
        /// For each ear in earside, the old current-level target is removed and disposed. A new one
        /// is made only for the fitting test with ShowTargetForCurrentLevel on.
        /// </summary>
        private void UpdateCurrentLevelTarget(Earside earside = Earside.Both)
        {
            for (int ear = 0; ear < 2; ear++)
                if (earside.Includes(ear))
                {
                    var collection = m_targets?.GetCollection(ear);
                    if (m_currentLevelTarget[ear] != null)
                    {
                        collection?.Remove(m_currentLevelTarget[ear]);
                        m_currentLevelTarget[ear].Dispose();
                        m_currentLevelTarget[ear] = null;

                    }

                    // MPO and a disabled setting both leave the slot empty after the old target
                    // has been removed.
                    if (m_testId == TestId.HitMPO)
                        continue;

                    if (!HitFittingSettings.ShowTargetForCurrentLevel)
                        continue;

                    // With no calculator the slot stays null, and the null is still added to the
                    // collection. That is why the other loops over targets check for null.
                    if (m_targetCalculator != null)
                        m_currentLevelTarget[ear] = new DelayedTargetCurveViewModel(FittingCurveType, m_targetCalculator, m_level, ear.ToEarside(), true, CurveType == HitCurveType.Mpo);
                    collection?.Add(m_currentLevelTarget[ear]);
                }
        }

        /// <summary>
        /// When target colours are on, the live curve takes the target colour for the current
        /// level, so it matches the target it is being fitted to.
        /// </summary>
        protected override Color GetLiveCurveColor()
        {
            if (TestId ==TestId.HitFitting && HitFittingSettings.UseTargetColors && FittingCurveType != FittingCurveType.None)
                return TargetCurveViewModel.GetColor(Level);
            return base.GetLiveCurveColor();
        }

        /// <summary>
        /// Only recolours while a fitting test is running; otherwise the colour is picked up
        /// through GetLiveCurveColor when curves are created.
        /// </summary>
        private void UpdateLiveCurvesColor()
        {
            if (IsRunning && TestId == TestId.HitFitting)
                if (HitFittingSettings.UseTargetColors && FittingCurveType != FittingCurveType.None)
                    foreach (var curveViewModel in LiveHitCurves)
                    {
                        m_liveColor = TargetCurveViewModel.GetColor(Level);
                        curveViewModel.Color = m_liveColor;
                    }
        }

        void OnTargetCalculatorTargetsUpdated(IList<FittingCurveType> fittingCurveTypes)
        {
            // A change to the test's target type rebuilds all targets, including the current-level one.
            if (fittingCurveTypes.Contains(FittingCurveType))
                UpdateTargets();
        }

        #endregion

        #region Event Handlers

        /// <summary>
        /// A new audiometric data set changes the calculator's input, so targets are rebuilt.
        /// </summary>
        private void OnHitModuleViewModelPropertyChanged(object sender, PropertyChangedEventArgs propertyChangedEventArgs)
        {
            switch (propertyChangedEventArgs.PropertyName)
            {
                case nameof(HitModuleViewModel.AudDataSet):
                    UpdateTargets();
                    break;
            }
        }

        #endregion

        #region Public Interface

        /// <summary>
        /// Besides the base value, the selected ear's current-level target is moved to the new
        /// level at once. The other ear and non-TargetCurveViewModel targets are left alone.
        /// </summary>
        public override int Level
        {
            get => base.Level;
            set
            {
                if (value == Level)
                    return;
                base.Level = value;
                if (m_currentLevelTarget[Earside.Index()] is TargetCurveViewModel target)
                    target.InputLevel = value;
                OnPropertyChanged(nameof(Level));
            }
        }

        /// <summary>
        /// Looks up the ear's RECD data set on first use. If none is found, an empty RecdCurveData
        /// is cached instead, so the result is never null.
        /// </summary>
        public RecdCurveData GetRecdCurveData(Earside earside)
        {
            var earsideIndex = earside.Index();
            if (m_recdCurveData[earsideIndex] == null)
            {
                m_recdCurveData[earsideIndex] =
                    RecdTestViewModel.FindRecdDataSet(earside, false)?.GetRecd();
                if (m_recdCurveData[earsideIndex] == null)
                    m_recdCurveData[earsideIndex] = new RecdCurveData();
            }
            return m_recdCurveData[earsideIndex];
        }

        /// <summary>
        /// Follows the selected earside; OnEarsideChanged, Activate and OnDataUpdated raise its
        /// change notification.
        /// </summary>
        public bool IsRecdAvailable => GetRecdCurveData(Earside)?.HaveRecd ?? false;

        public bool UseRecd
        {
            get => m_useRecd;
            set
            {
                if (SetProperty(value, ref m_useRecd))
                    UpdateTargets();
            }
        }
        
        /// <summary>
        /// True only when the coupler depends on REUR and the ear's REUR data has at least one
        /// point.
        /// </summary>
        public bool IsReugAvailable => FittingSidePanelViewModel.CouplerDependsOnReur && (GetReurCurveData(Earside)?.Points?.Any() ?? false);

        public bool UseReug
        {
            get => m_useReug;
            set
            {
                if (SetProperty(value, ref m_useReug))
                    UpdateTargets();
            }
        }

        
        /// <summary>
        /// The setter needs an ObservableCollection&lt;TargetLevel&gt;; any other
        /// IObservableCollection makes the cast throw.
        /// </summary>
        public IObservableCollection<TargetLevel> TargetLevels
        {
            get => m_targetLevels;
            set => SetProperty((ObservableCollection<TargetLevel>)value, ref m_targetLevels);
        }

        public IObservableCollection<ITargetCurveViewModel> Targets => m_targets;
        public IObservableCollection<ITargetCurveViewModel> LeftTargets => m_targets.GetCollection(Earside.Left.Index());
        public IObservableCollection<ITargetCurveViewModel> RightTargets => m_targets.GetCollection(Earside.Right.Index());

        /// <summary>
        /// Repeat calls while active return early. Each real activation clears the REUG/RECD caches
        /// and queues a rebuild. The level is set from DefaultLevel only on the first activation,
        /// so later activations keep the user's level.
        /// </summary>
        public override void Activate(bool loadDefaults = true)
        {
            if (IsActive)
                return;
            UseDualPlot = HitFittingSettings.UseDualPlot;
            m_reurCurveData[0] = m_reurCurveData[1] = null;
            m_recdCurveData[0] = m_recdCurveData[1] = null;
            UpdateTargets();
            if (!m_wasActivated)
            {
                Level = DefaultLevel.Value;
            }

            // Reverses the suppression that Deactivate applies on reset.
            foreach (var t in m_targets)
            {
                if (t is not null) t.IsSuppressed = false;
            }

            foreach (var t in m_currentLevelTarget)
            {
                if (t is not null) t.IsSuppressed = false;
            }

            base.Activate(loadDefaults);
            CreateSidePanels();
            OnPropertyChanged(nameof(IRecdAudioGataViewModel.IsRecdAvailable));
            OnPropertyChanged(nameof(IReurAudioGataViewModel.IsReugAvailable));
            // Created once per activation with the current Level and 500; Deactivate disposes it.
            if (m_currentLevelTargetsUpdater == null)
                m_currentLevelTargetsUpdater =
                    new IntervalUpdater<int>(l => UpdateCurrentLevelTargetsLevel(l), Level, 500);
            m_wasActivated = true;
        }

        /// <summary>
        /// Curves are suppressed only when the test is reset. The interval updater is always
        /// disposed and cleared, so Activate builds a fresh one.
        /// </summary>
        public override void Deactivate(bool resetTest)
        {
            base.Deactivate(resetTest);
            if (resetTest)
            {
                foreach (var t in m_targets)
                {
                    if (t is not null) t.IsSuppressed = true;
                }

                foreach (var t in m_currentLevelTarget)
                {
                    if (t is not null) t.IsSuppressed = true;
                }
            }

            m_currentLevelTargetsUpdater?.Dispose();
            m_currentLevelTargetsUpdater = null;
        }

        /// <summary>
        /// Cached REUG/RECD data is dropped so the rebuild reads the new data; both availability
        /// flags are raised for bindings.
        /// </summary>
        public override void OnDataUpdated()
        {
            m_reurCurveData[0] = m_reurCurveData[1] = null;
            m_recdCurveData[0] = m_recdCurveData[1] = null;
            UpdateTargets();
            OnPropertyChanged(nameof(IRecdAudioGataViewModel.IsRecdAvailable));
            OnPropertyChanged(nameof(IReurAudioGataViewModel.IsReugAvailable));
        }

        public FittingSidePanelViewModel FittingSidePanelViewModel => m_fittingSidePanelViewModel;

        /// <summary>
        /// Saves only when the running test exposes probe-point results; other tests save nothing
        /// here.
        /// </summary>
        protected override void SaveTestResult()
        {
            if (HitTest is IHitTestProbePointsResult probePointsResultHitTest)
                Save(new HitProbeCurveData(probePointsResultHitTest.ResultData));
        }

        /// <summary>
        /// A running test is stopped before the plot layout changes, and the choice is written back
        /// to HitFittingSettings.
        /// </summary>
        public override bool UseDualPlot
        {
            get => base.UseDualPlot;
            set
            {
                if (UseDualPlot == value)
                    return;
                // Stop runs before the base property changes, so no measurement continues while
                // the graphs are being rearranged.
                Stop();
                base.UseDualPlot = value;
                HitFittingSettings.UseDualPlot = UseDualPlot;
            }
        }

        /// <summary>
        /// Returns true only for the three plot-layout commands; anything else, or any command
        /// while setup is shown, returns false so other handlers can take it.
        /// </summary>
        public override bool CommandExecuter(Commands command)
        {
            if (m_hitModuleViewModel.IsShowingSetup)
                return false;
            switch (command)
            {
                case Commands.ToggleSingleDualPlot:
                    UseDualPlot = !UseDualPlot;
                    break;
                case Commands.UseSinglePlot:
                    UseDualPlot = false;
                    break;
                case Commands.UseDualPlot:
                    UseDualPlot = true;
                    break;
                default:
                    return false;
            }
            return true;
        }

        public bool CanUseClientReur { get; }

        public ICommand ToggleDualPlotCommand { get; }

        #endregion // Public Interface

        #region Protected Methods

        protected override ISetup GenerateSetup()
        {
            return new HitTestSetupViewModel(m_hitModuleViewModel, HitFittingSettings, TestId.HitFitting);
        }

        protected override System.Windows.FrameworkElement GenerateView()
        {
            return new FittingTestView(this);
        }

        #endregion // Protected Methods
    }
}
