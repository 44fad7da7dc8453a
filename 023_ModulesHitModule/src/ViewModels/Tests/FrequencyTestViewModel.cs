/*
 * Runs a frequency-response-type HIT test on the HIT control, at a level and a curve type kept
 * here, and shows two curve sets: a live curve filled from the test's live data while it runs, and
 * the stored curves of the selected ear or ears read from the module's data sets. Activate presets
 * the level, takes the shared curve type, subscribes to the core test's PropertyChanged and live
 * data, and lists the stored curves. Deactivate stops the test and unsubscribes. When IsRunning
 * turns false with TestState ResultReady, the result is saved and the stored curves are rebuilt.
 * Level, curve types, graphs and saving are virtual for subclasses.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using Common.Config.TestSettings.Common;
using Common.Config.TestSettings.Hit;
using Common.Data.Hit.Common;
using Common.Data.Hit.FrequencyResponse;
using Common.Interfaces.Core.Common;
using Common.Interfaces.Core.Hit;
using Common.Interfaces.Data;
using Common.Interfaces.Enums;
using Common.Interfaces.ModuleInterface;
using Common.Interfaces.Setup;
using Common.SelviTixUiElements.Module.ViewModels.Hit;
using Modules.BaseModule.ViewModels;
using Modules.HitModule.ViewModels.Common;
using Modules.HitModule.Views.Fitting;
using Seldavex.MvvmTools.Collections;
using Seldavex.MvvmTools.Collections.Interfaces;
using Seldavex.MvvmTools.Commands;

namespace Modules.HitModule.ViewModels.Tests
{
    /// <summary>
    /// A HIT test over frequency (frequency response, OSPL90, full-on gain, coupler fitting): runs
    /// the HIT control's frequency response test at the test's level, draws its live curve and
    /// the curves stored in the ear's session, and saves the result there when the test ends
    /// with one.
    /// </summary>
    public class FrequencyTestViewModel : BaseTestViewModel, IHitDataViewModel
    {
        /// <summary>The curve type shared by the tests that follow one module-wide curve type.</summary>
        private static HitCurveType? s_globalCurveType;

        protected readonly HitModuleViewModel m_hitModuleViewModel;
        protected readonly IHitTestViewModel m_hitTestViewModel;
        protected BaseHitGraphViewModel m_graphViewModel;
        /// <summary>
        /// The initial 60 is replaced in the constructor by DefaultLevelOf, and again by
        /// PresetTestDefaults on each Activate that loads defaults.
        /// </summary>
        protected int m_level = 60;
        protected HitCurveType m_curveType;
        protected Color m_liveColor;
        /// <summary>
        /// Fixed at construction from CreateCurveTypes. CurveType accepts only members of this
        /// list, and ToggleCurveType cycles through it in list order.
        /// </summary>
        private readonly IList<HitCurveType> m_curveTypes;
        private readonly IObservableCollection<IHitCurveViewModel> m_visibleHitCurves = new ObservableCollection<IHitCurveViewModel>();
        private readonly IObservableCollection<IHitCurveViewModel> m_liveHitCurves = new ObservableCollection<IHitCurveViewModel>();
        /// <summary>
        /// One data object is reused for every run. Start clears its Points and wraps it in a new
        /// live curve, so OnLiveData only has to replace Points for the curve to redraw.
        /// </summary>
        private readonly HitProbeCurveData m_liveCurveData = new HitProbeCurveData();
        private bool m_useDualPlot;

        public FrequencyTestViewModel(HitModuleViewModel hitModuleViewModel, IHitTestViewModel hitTestViewModel, TestId testId)
            : base(hitModuleViewModel.ModuleController, testId)
        {
            m_hitModuleViewModel = hitModuleViewModel;
            m_hitTestViewModel = hitTestViewModel;
            m_level = DefaultLevelOf(testId);
            m_curveTypes = CreateCurveTypes();
            m_curveType = DefaultCurveType;
            // This virtual call runs inside the constructor, so an override executes before any
            // subclass constructor body and can rely only on fields set above and on field
            // initializers.
            CreateGraphViewModels();
            // Start is enabled only while active, idle, and with the module allowing a test on the
            // current ear. Both commands are re-evaluated only by the explicit Update calls in
            // Activate and on IsRunning changes.
            StartCommand = new ManualCommand(Start, () => IsActive && !IsRunning && m_hitModuleViewModel.CanStartTest(Earside));
            StopCommand = new ManualCommand(Stop, () => IsRunning);
        }

        #region Settings and test

        public HitSettings HitSettings => m_hitModuleViewModel.HitSettings;

        /// <summary>The module's own ear, which its screen shows and Ctrl+X switches.</summary>
        public override IEarsideController EarsideController => m_hitModuleViewModel.EarsideController;

        protected virtual MeasurementSettings MeasurementSettings => HitSettings.MeasurementSettings;

        /// <summary>The HIT control's test this view model runs.</summary>
        protected IHitTest HitTest => m_hitModuleViewModel.HitControl?.GetTest<IFrequencyResponseTest>();

        public bool IsRunning => HitTest?.IsRunning ?? false;

        public HitTestState TestState => HitTest?.TestState ?? HitTestState.Undefined;

        public ICommand StartCommand { get; }

        public ICommand StopCommand { get; }

        #endregion

        #region Level

        /// <summary>
        /// Ospl90 gives 90, FullOnGain gives 50, and every other id, the frequency response
        /// included, gives 60.
        /// </summary>
        private static int DefaultLevelOf(TestId testId) =>
            testId == TestId.Ospl90 ? 90 : testId == TestId.FullOnGain ? 50 : 60;

        /// <summary>The level a test starts at: OSPL90 at 90 dB, full-on gain at 50 dB, else 60 dB.</summary>
        protected virtual int? DefaultLevel => DefaultLevelOf(TestId);

        /// <summary>OSPL90 is measured at its fixed 90 dB.</summary>
        public virtual bool IsLevelFixed => TestId == TestId.Ospl90;

        public virtual int Level
        {
            get => m_level;
            set
            {
                // Equal values and any change while the level is fixed are dropped without
                // notification, so OSPL90 keeps the level set by PresetTestDefaults.
                if (value == m_level || IsLevelFixed) return;
                m_level = value;
                OnLevelChanged(value);
                OnPropertyChanged(nameof(Level));
            }
        }

        protected virtual void OnLevelChanged(int level)
        {
            // The level is forwarded only while active and only to a core test that takes a level.
            // Otherwise it waits in m_level until Start or PresetTestDefaults sends it.
            if (IsActive && HitTest is IHitTestLevel test) test.Level = level;
        }

        /// <summary>Puts the test's defaults (level) on the view model and the core's test.</summary>
        protected virtual void PresetTestDefaults()
        {
            // A null DefaultLevel from an override keeps the current level. The field is written
            // directly, bypassing the Level setter, so the fixed-level check cannot block the
            // preset.
            m_level = DefaultLevel ?? m_level;
            // Unlike OnLevelChanged, this sends the level to the core test whether or not the view
            // model is active.
            if (HitTest is IHitTestLevel test) test.Level = m_level;
            OnPropertyChanged(nameof(Level));
        }

        #endregion

        #region Curve type

        protected virtual IList<HitCurveType> CreateCurveTypes() => new List<HitCurveType> { HitCurveType.Output, HitCurveType.Gain };

        /// <summary>Full-on gain shows gain, the others the output level.</summary>
        protected virtual HitCurveType DefaultCurveType => TestId == TestId.FullOnGain ? HitCurveType.Gain : HitCurveType.Output;

        /// <summary>Whether the curve type is the one module-wide choice shared by such tests.</summary>
        protected virtual bool UseGlobalCurveType => true;

        public IList<HitCurveType> CurveTypes => m_curveTypes;

        public HitCurveType CurveType
        {
            get => m_curveType;
            set
            {
                // Values not in CurveTypes are ignored without notification.
                if (value == m_curveType || !m_curveTypes.Contains(value)) return;
                m_curveType = value;
                // The static field is shared by every instance that uses the global type, so the
                // next Activate of another such test picks this choice up.
                if (UseGlobalCurveType) s_globalCurveType = value;
                // Only HitCurveViewModel instances are switched; other curve view models in either
                // collection keep their type.
                foreach (var curve in m_visibleHitCurves.Concat(m_liveHitCurves).OfType<HitCurveViewModel>())
                    curve.CurveType = value;
                OnCurveTypeUpdated();
                OnPropertyChanged(nameof(CurveType));
            }
        }

        /// <summary>
        /// Cycles with wrap-around: for {Output, Gain} with Gain current, (1 + 1) % 2 = 0 gives
        /// Output. A current type missing from the list gives IndexOf -1, so the first entry is
        /// chosen.
        /// </summary>
        public void ToggleCurveType() =>
            CurveType = m_curveTypes[(m_curveTypes.IndexOf(m_curveType) + 1) % m_curveTypes.Count];

        protected virtual void OnCurveTypeUpdated()
        {
            // Null entries in GraphViewModels are skipped.
            foreach (var graph in GraphViewModels.Where(g => g != null))
                graph.CurveTypeUnits = m_curveType;
        }

        #endregion

        #region Graphs and curves

        protected virtual void CreateGraphViewModels() => m_graphViewModel = CreateGraphViewModel(null);

        /// <summary>
        /// A null earside uses the test's current ear. MaxFrequency is read from the measurement
        /// settings once, when the graph is built.
        /// </summary>
        protected virtual BaseHitGraphViewModel CreateGraphViewModel(Earside? earside) =>
            new HitGraphViewModel(earside ?? Earside, this, m_hitTestViewModel, null) { MaxFrequency = MeasurementSettings.MaxFrequency };

        /// <summary>
        /// Builds a new list on every get, holding the single graph.
        /// </summary>
        public virtual IList<IHitGraphViewModel> GraphViewModels => new List<IHitGraphViewModel> { m_graphViewModel };

        public virtual bool UseDualPlot
        {
            get => m_useDualPlot;
            set => SetProperty(value, ref m_useDualPlot);
        }

        public IObservableCollection<IHitCurveViewModel> VisibleHitCurves => m_visibleHitCurves;

        public IObservableCollection<IHitCurveViewModel> LiveHitCurves => m_liveHitCurves;

        protected virtual Color GetLiveCurveColor() => Earside == Earside.Right ? Colors.Red : Colors.Blue;

        /// <summary>The stored curves of this test for the selected ear(s).</summary>
        protected void UpdateVisibleCurves()
        {
            // Each old curve view model is disposed before the list is cleared, since every
            // rebuild creates fresh ones.
            foreach (var curve in m_visibleHitCurves) curve.Dispose();
            m_visibleHitCurves.Clear();
            var settings = HitSettings.GeneralHitSettings;
            // Ear indices 0 and 1 are filtered through Earside.Includes, so one or both ears are
            // shown. The data set is asked for with false where Save passes true, and a null set
            // means that ear is skipped.
            for (int ear = 0; ear < 2; ear++)
            {
                if (!Earside.Includes(ear)) continue;
                var dataSet = m_hitModuleViewModel.GetHitDataSet(ear.ToEarside(), TestId, false);
                if (dataSet == null) continue;
                // Only HitProbeCurveData entries are drawn; other data in the set is ignored here.
                foreach (var curveData in dataSet.OfType<HitProbeCurveData>())
                    m_visibleHitCurves.Add(new HitCurveViewModel(curveData, m_curveType, ear.ToEarside(), settings.Interpolate, settings.SmoothIndex));
            }
        }

        /// <summary>Stores a measured curve of the selected ear with the test's conditions.</summary>
        protected void Save(HitProbeCurveData curveData)
        {
            var dataSet = m_hitModuleViewModel.GetHitDataSet(Earside, TestId, true);
            // Nothing is stored when no data set is returned or the curve has no points.
            if (dataSet == null || curveData?.Points == null) return;
            // Stamps the level held here at save time and a Clone() of the module's aid info, or
            // null when there is none.
            curveData.Conditions.Level = m_level;
            curveData.Conditions.HearingAidInfo = (HearingAidInfo)m_hitModuleViewModel.HearingAidInfo?.Clone();
            dataSet.Add(curveData);
            // The stored curves are rebuilt from the data sets, so the new curve appears among
            // them.
            UpdateVisibleCurves();
        }

        /// <summary>
        /// Saves the result; OSPL90 and full-on gain also hand their HFA averages to the HIT
        /// control, which the reference test gain is set from.
        /// </summary>
        protected virtual void SaveTestResult()
        {
            // Only tests that give probe-point results are saved.
            if (!(HitTest is IHitTestProbePointsResult result)) return;
            // The frequency response is kept as such, with its span, as its graph prints it.
            var curveData = TestId == TestId.FrequencyResponse && HitTest is IFrequencyResponseTest frequencyResponse
                ? new FrequencyResponseCurveData(frequencyResponse.GetResult(out int? min, out int? max), min, max)
                : new HitProbeCurveData(result.ResultData);
            Save(curveData);
            // HfaFrequencies is null when the control has no hearing aid, and it is passed on to
            // CalculateHfa as it is.
            var hfa = m_hitModuleViewModel.HitControl.HearingAid?.HfaFrequencies;
            // Only OSPL90 (as output) and full-on gain (as gain) update the HIT control's HFA
            // values. The frequency response and any other id only save.
            if (TestId == TestId.Ospl90) m_hitModuleViewModel.HitControl.Ospl90Hfa = curveData.CalculateHfa(hfa, ProbePoint.Type.Output);
            if (TestId == TestId.FullOnGain) m_hitModuleViewModel.HitControl.FogHfa = curveData.CalculateHfa(hfa, ProbePoint.Type.Gain);
        }

        #endregion

        #region Start and stop

        public void Start()
        {
            var test = HitTest;
            // Does nothing without a core test or while one is already running.
            if (test == null || test.IsRunning) return;
            // The level is sent again right before starting, so a level changed while inactive
            // still reaches the core.
            if (test is IHitTestLevel levelTest) levelTest.Level = m_level;
            m_liveColor = GetLiveCurveColor();
            // Clears the previous run's points, then puts the shared live data in a single fresh
            // live curve coloured by ear: red for right, blue otherwise.
            m_liveCurveData.Points = null;
            m_liveHitCurves.Clear();
            m_liveHitCurves.Add(new HitCurveViewModel(m_liveCurveData, m_curveType, Earside) { Color = m_liveColor });
            test.Start();
        }

        public void Stop() => HitTest?.Stop();

        private void OnHitTestPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            // TestState changes are only relayed; everything after this acts only on IsRunning.
            if (args.PropertyName == nameof(IHitTest.TestState)) OnPropertyChanged(nameof(TestState));
            if (args.PropertyName != nameof(IHitTest.IsRunning)) return;
            // The state is read from HitTest rather than from sender.
            if (!HitTest.IsRunning)
            {
                // On stop the live curve is removed. Only a stop that leaves TestState ResultReady
                // saves; a stop in any other state stores nothing.
                m_liveHitCurves.Clear();
                if (HitTest.TestState == HitTestState.ResultReady) SaveTestResult();
            }
            OnPropertyChanged(nameof(IsRunning));
            ((ManualCommand)StartCommand).Update();
            ((ManualCommand)StopCommand).Update();
        }

        private void OnLiveData(ProbePoint[] points)
        {
            // When live data arrives off the core dispatcher's thread, the points are posted
            // asynchronously to that dispatcher. Otherwise, including when there is no dispatcher,
            // they are set on the calling thread.
            if (m_hitModuleViewModel.HitControl.HitCore.Dispatcher is { } dispatcher && !dispatcher.CheckAccess())
                dispatcher.BeginInvoke(new System.Action(() => m_liveCurveData.Points = points));
            else
                m_liveCurveData.Points = points;
        }

        #endregion

        #region Activation

        public override void Activate(bool loadDefaults = true)
        {
            if (IsActive) return;
            // With loadDefaults the level returns to the test's default on every activation.
            if (loadDefaults) PresetTestDefaults();
            // Adopts the curve type another such test last set, if this test offers it. Going
            // through CurveType also updates the graphs and curves.
            if (UseGlobalCurveType && s_globalCurveType is { } global && m_curveTypes.Contains(global)) CurveType = global;
            base.Activate(loadDefaults);
            if (HitTest is { } test)
            {
                // Handlers are attached to the core test found now and detached in Deactivate from
                // the one found then, so both rely on HitControl returning the same test.
                test.PropertyChanged += OnHitTestPropertyChanged;
                if (test is IHitTestLiveData live) live.LiveDataReady += OnLiveData;
            }
            // Stored data may have changed while inactive, so the curves are rebuilt on each
            // activation.
            UpdateVisibleCurves();
            ((ManualCommand)StartCommand).Update();
        }

        public override void Deactivate(bool resetTest = true)
        {
            if (!IsActive) return;
            // A running test is stopped before the handlers are removed.
            Stop();
            if (HitTest is { } test)
            {
                test.PropertyChanged -= OnHitTestPropertyChanged;
                if (test is IHitTestLiveData live) live.LiveDataReady -= OnLiveData;
            }
            base.Deactivate(resetTest);
        }

        /// <summary>
        /// Switching ears rebuilds the stored curves for the new selection.
        /// </summary>
        protected override void OnEarsideChanged() => UpdateVisibleCurves();

        /// <summary>
        /// An outside change to the stored data rebuilds the curves from the data sets.
        /// </summary>
        public override void OnDataUpdated() => UpdateVisibleCurves();

        #endregion

        protected override ISetup GenerateSetup() => new HitTestSetupViewModel(m_hitModuleViewModel, HitSettings.HitTestSettings, TestId);

        protected override FrameworkElement GenerateView() => new FittingTestView(this);
    }
}
