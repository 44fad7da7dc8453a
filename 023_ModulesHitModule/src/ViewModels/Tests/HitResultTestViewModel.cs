/*
 * Runs one of the result-type HIT tests, picked by TestId, on the HIT control, filling its
 * frequencies and options from the HIT test settings just before Start. While active it listens to
 * the core test's PropertyChanged. When IsRunning turns false with TestState ResultReady,
 * SaveTestResult writes one data entry per result to the ear's data set, or the reference gain
 * into RTG, and UpdateCurves rebuilds the input/output and attack/release curves shown in the
 * graph. The curve type members are fixed to Input, and the live curve list stays empty.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using Common.Config.TestSettings.Hit;
using Common.Data.Hit.AttackRelease;
using Common.Data.Hit.Common;
using Common.Data.Hit.EquivInputNoise;
using Common.Data.Hit.HarmonicDistortion;
using Common.Data.Hit.InputOutput;
using Common.Interfaces.Core.Hit;
using Common.Interfaces.Enums;
using Common.Interfaces.ModuleInterface;
using Common.Interfaces.Setup;
using Common.SelviTixUiElements.Module.ViewModels.Hit;
using Common.SelviTixUiElements.Module.ViewModels.Hit.AttackRelease;
using Common.SelviTixUiElements.Module.ViewModels.Hit.InputOutput;
using Modules.BaseModule.ViewModels;
using Modules.HitModule.ViewModels.Common;
using Modules.HitModule.Views.Common;
using Seldavex.MvvmTools.Collections;
using Seldavex.MvvmTools.Collections.Interfaces;
using Seldavex.MvvmTools.Commands;

namespace Modules.HitModule.ViewModels.Tests
{
    /// <summary>
    /// A HIT test that gives results rather than a live curve: input/output, attack/release and
    /// harmonic distortion (at the frequencies the test settings choose), reference test gain and
    /// equivalent input noise. Its result goes into the ear's session when the test ends with one;
    /// the input/output and attack/release curves stored for the ear are shown in their graph.
    /// </summary>
    public class HitResultTestViewModel : BaseTestViewModel, IHitDataViewModel, IAttackReleaseDataViewModel
    {
        private readonly HitModuleViewModel m_hitModuleViewModel;
        private readonly IObservableCollection<IHitCurveViewModel> m_visibleHitCurves = new ObservableCollection<IHitCurveViewModel>();
        private readonly IObservableCollection<AttackReleaseCurveViewModel> m_attackReleaseCurves = new ObservableCollection<AttackReleaseCurveViewModel>();

        public HitResultTestViewModel(HitModuleViewModel hitModuleViewModel, TestId testId)
            : base(hitModuleViewModel.ModuleController, testId)
        {
            m_hitModuleViewModel = hitModuleViewModel;
            // Start is enabled only while active, idle and allowed for the ear, and Stop only
            // while running. Both are refreshed only by explicit Update calls.
            StartCommand = new ManualCommand(Start, () => IsActive && !IsRunning && m_hitModuleViewModel.CanStartTest(Earside));
            StopCommand = new ManualCommand(() => HitTest?.Stop(), () => IsRunning);
            // Only input/output and attack/release get a graph, created with the ear current at
            // construction; UpdateCurves moves it to the current ear later. Other tests have a
            // null GraphViewModel.
            GraphViewModel = testId == TestId.InputOutput ? new InputOutputGraphViewModel(Earside, this, false)
                : testId == TestId.AttackRelease ? new AttackReleaseGraphViewModel(Earside, this, false) : (BaseHitGraphViewModel)null;
        }

        private HitTestSettings TestSettings => m_hitModuleViewModel.HitSettings.HitTestSettings;

        /// <summary>The module's own ear, which its screen shows and Ctrl+X switches.</summary>
        public override IEarsideController EarsideController => m_hitModuleViewModel.EarsideController;

        /// <summary>
        /// Reads HitControl without a null check. It is used by Frequencies for the aid's HFA or
        /// AGC frequency lists.
        /// </summary>
        private IHitHearingAid HearingAid => m_hitModuleViewModel.HitControl.HearingAid;

        /// <summary>The HIT control's test this view model runs.</summary>
        public IHitTest HitTest
        {
            get
            {
                var control = m_hitModuleViewModel.HitControl;
                // Each get looks the test up again on the current HIT control. Ids not listed
                // here, and a missing control, give null.
                switch (TestId)
                {
                    case TestId.InputOutput: return control?.GetTest<IInputOutputTest>();
                    case TestId.AttackRelease: return control?.GetTest<IAttackReleaseTest>();
                    case TestId.ReferenceTestGain: return control?.GetTest<IReferenceGainTest>();
                    case TestId.HarmonicDistortion: return control?.GetTest<IHarmonicDistortionTest>();
                    case TestId.EquivalentInputNoise: return control?.GetTest<IEquivalentInputNoiseTest>();
                }
                return null;
            }
        }

        public bool IsRunning => HitTest?.IsRunning ?? false;

        public HitTestState TestState => HitTest?.TestState ?? HitTestState.Undefined;

        public double TestProgress => HitTest?.TestProgress ?? 0;

        public ManualCommand StartCommand { get; }

        public ManualCommand StopCommand { get; }

        /// <summary>
        /// Custom takes the settings' own list, Hfa the aid's HFA frequencies, and any other choice
        /// the aid's AGC frequencies. The result is a new list, or null when the chosen source is
        /// null.
        /// </summary>
        private IList<int> Frequencies(FrequencyToUse use, IEnumerable<int> custom) =>
            (use == FrequencyToUse.Custom ? custom : use == FrequencyToUse.Hfa ? HearingAid.HfaFrequencies : HearingAid.AgcFrequencies)?.ToList();

        public void Start()
        {
            // Matches on the core test's type. Equivalent input noise matches no case and starts
            // with its settings unchanged.
            switch (HitTest)
            {
                case IInputOutputTest inputOutput:
                    inputOutput.Frequencies = Frequencies(TestSettings.InputOutputFrequencyToUse, TestSettings.InputOutputCustomFrequencies);
                    inputOutput.LevelStart = TestSettings.InputOutputStartLevel;
                    inputOutput.UseTrueRms = TestSettings.InputOutputUseTrueRMS;
                    break;
                case IAttackReleaseTest attackRelease:
                    attackRelease.Frequencies = Frequencies(TestSettings.AttackReleaseFrequencyToUse, TestSettings.AttackReleaseCustomFrequencies);
                    break;
                case IHarmonicDistortionTest harmonicDistortion:
                    harmonicDistortion.Frequencies = Frequencies(TestSettings.HarmonicDistortionFrequencyToUse, TestSettings.HarmonicDistortionCustomFrequencies);
                    harmonicDistortion.HarmonicNumber = TestSettings.HarmonicDistortionNumber;
                    break;
                case IReferenceGainTest referenceGain:
                    referenceGain.Frequencies = Frequencies(TestSettings.RefTestGainFrequencyToUse, TestSettings.RefTestGainCustomFrequencies);
                    // The reference gain test is set to stop by itself.
                    referenceGain.AutoStop = true;
                    break;
            }
            // HitTest is looked up again here; with no test, nothing starts.
            HitTest?.Start();
        }

        /// <summary>Stores the result of the selected ear: a curve per frequency, or the gain found.</summary>
        private void SaveTestResult()
        {
            // Passes true where UpdateCurves passes false. A null set means nothing is saved and
            // the curves are not rebuilt.
            var dataSet = m_hitModuleViewModel.GetHitDataSet(Earside, TestId, true);
            if (dataSet == null) return;
            // Each curve holds the aid, as the frequency tests store it.
            HearingAidInfo Aid() => (HearingAidInfo)m_hitModuleViewModel.HearingAidInfo?.Clone();
            switch (HitTest)
            {
                // The i-th result pairs with the i-th frequency the test holds, so Frequencies
                // must have at least as many entries as ResultData. For frequencies {500, 1000}
                // and two results, two curves are stored, at 500 and 1000.
                case IInputOutputTest inputOutput when inputOutput.ResultData != null:
                    for (int i = 0; i < inputOutput.ResultData.Count; i++)
                        dataSet.Add(new InputOutputCurveData { Frequency = inputOutput.Frequencies[i], Points = inputOutput.ResultData[i], Conditions = { HearingAidInfo = Aid() } });
                    break;
                case IAttackReleaseTest attackRelease when attackRelease.ResultAttackRelease != null:
                    // A result missing its attack or release part still gives an entry, with null
                    // points and zero times for that part.
                    foreach (var result in attackRelease.ResultAttackRelease)
                        dataSet.Add(new AttackReleaseCurveData
                        {
                            Frequency = result.Frequency,
                            LevelStep = attackRelease.LevelStep,
                            AttackPoints = result.Attack?.Points?.ToList(),
                            ReleasePoints = result.Release?.Points?.ToList(),
                            AttackTime = result.Attack?.Time ?? 0,
                            AttackStartTime = result.Attack?.StartTime ?? 0,
                            ReleaseTime = result.Release?.Time ?? 0,
                            ReleaseStartTime = result.Release?.StartTime ?? 0,
                            Conditions = { HearingAidInfo = Aid() }
                        });
                    break;
                // Stores the single gain value on the set itself, replacing any earlier one,
                // rather than adding a curve.
                case IReferenceGainTest referenceGain:
                    dataSet.RTG = referenceGain.Gain;
                    break;
                case IHarmonicDistortionTest harmonicDistortion when harmonicDistortion.ResultThd != null:
                    foreach (var result in harmonicDistortion.ResultThd)
                        dataSet.Add(new HarmonicDistortionCurveData(result.Frequency, result.Level, result.Points?.ToArray(), result.Thd) { Conditions = { HearingAidInfo = Aid() } });
                    break;
                // Requires ResultEin; a missing HFA50 value is stored as 0.
                case IEquivalentInputNoiseTest noise when noise.ResultEin != null:
                    dataSet.Add(new EquivInputNoiseCurveData(noise.ResultData, noise.ResultEin.Value, noise.ResultHfa50 ?? 0) { Conditions = { HearingAidInfo = Aid() } });
                    break;
            }
            // The curves are rebuilt even when no case matched.
            UpdateCurves();
        }

        #region Graph

        /// <summary>The graph of the input/output or attack/release curves; none for the other tests.</summary>
        public BaseHitGraphViewModel GraphViewModel { get; }

        public IObservableCollection<IHitCurveViewModel> VisibleHitCurves => m_visibleHitCurves;

        public IObservableCollection<IHitCurveViewModel> LiveHitCurves { get; } = new ObservableCollection<IHitCurveViewModel>();

        public HitCurveType CurveType { get; set; } = HitCurveType.Input;

        /// <summary>
        /// CurveTypes holds only Input and ToggleCurveType does nothing, so the curve type never
        /// cycles here.
        /// </summary>
        public IList<HitCurveType> CurveTypes { get; } = new List<HitCurveType> { HitCurveType.Input };

        public void ToggleCurveType()
        {
        }

        public IObservableCollection<AttackReleaseCurveViewModel> AttackReleaseCurveViewModels => m_attackReleaseCurves;

        /// <summary>The input/output and attack/release curves stored for the selected ear.</summary>
        private void UpdateCurves()
        {
            // Old curve view models are disposed before the lists are cleared, since every rebuild
            // creates fresh ones.
            foreach (var curve in m_visibleHitCurves) curve.Dispose();
            foreach (var curve in m_attackReleaseCurves) curve.Dispose();
            m_visibleHitCurves.Clear();
            m_attackReleaseCurves.Clear();
            // A null data set yields no curves through the empty sequences below.
            var dataSet = m_hitModuleViewModel.GetHitDataSet(Earside, TestId, false);
            foreach (var curveData in dataSet?.OfType<InputOutputCurveData>() ?? Enumerable.Empty<InputOutputCurveData>())
                m_visibleHitCurves.Add(new InputOutputCurveViewModel(curveData, Earside, m_hitModuleViewModel.HitSettings.GeneralHitSettings.Interpolate));
            foreach (var curveData in dataSet?.OfType<AttackReleaseCurveData>() ?? Enumerable.Empty<AttackReleaseCurveData>())
                m_attackReleaseCurves.Add(new AttackReleaseCurveViewModel(curveData, Earside, ArCurveType.Attack));
            // Moves the graph to the current ear, since it was created with the ear current at
            // construction.
            if (GraphViewModel != null) GraphViewModel.Earside = Earside;
        }

        protected override void OnEarsideChanged() => UpdateCurves();

        public override void OnDataUpdated() => UpdateCurves();

        #endregion

        private void OnHitTestPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            switch (args.PropertyName)
            {
                case nameof(IHitTest.IsRunning):
                    // Saves only when the stop leaves a ready result. The HitTest notification
                    // that follows makes the view read the test's results again.
                    if (!HitTest.IsRunning && HitTest.TestState == HitTestState.ResultReady) SaveTestResult();
                    // The results the test holds are shown again.
                    OnPropertyChanged(nameof(HitTest));
                    OnPropertyChanged(nameof(IsRunning));
                    StartCommand.Update();
                    StopCommand.Update();
                    break;
                // TestState and TestProgress are relayed under the same names, which this class
                // exposes.
                case nameof(IHitTest.TestState):
                case nameof(IHitTest.TestProgress):
                    OnPropertyChanged(args.PropertyName);
                    break;
            }
        }

        public override void Activate(bool resetTest = true)
        {
            if (IsActive) return;
            base.Activate(resetTest);
            // HitTest is resolved separately for subscribing and unsubscribing, so both rely on
            // the control returning the same test.
            if (HitTest != null) HitTest.PropertyChanged += OnHitTestPropertyChanged;
            UpdateCurves();
            StartCommand.Update();
        }

        public override void Deactivate(bool resetTest = true)
        {
            if (!IsActive) return;
            // A running test is stopped before the handler is removed.
            HitTest?.Stop();
            if (HitTest != null) HitTest.PropertyChanged -= OnHitTestPropertyChanged;
            base.Deactivate(resetTest);
        }

        protected override ISetup GenerateSetup() => new HitTestSetupViewModel(m_hitModuleViewModel, TestSettings, TestId);

        protected override FrameworkElement GenerateView() => new HitResultTestView(this);
    }
}
