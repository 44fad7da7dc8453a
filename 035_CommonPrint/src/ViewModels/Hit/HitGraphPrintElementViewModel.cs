/*
 * Builds a printable graph of measured test curves for the selected ears, along with target curves
 * and, for the fitting test, audiogram overlays. The Sessions setter splits the incoming sessions
 * into one audiometry session and one left and one right test session. UpdateCurves then reads,
 * from each included ear's session, the dataset that matches TestId. It turns each matching curve
 * into a curve view model and a legend entry, and rescales the Y axis to fit them. Load must run
 * first, because UpdateCurves and UpdateTargetCalculator return early until both the settings and
 * the view exist. Changing TestId, CurveType, Earside or Sessions rebuilds the curves, and a
 * change to TargetCalculator or CurveType refreshes the per-ear target collections.
 */
using Common.Config.TestSettings.Hit;
using Common.Config.TestSettings.Hit.Common;
using Common.Config.TestSettings.Rem;
using Common.Config.TestSettings.Rem.Fitting;
using Common.Data.Aud.Audiometry;
using Common.Data.Common;
using Common.Data.Helpers.Calc;
using Common.Data.Hit.Common;
using Common.Data.Hit.EquivInputNoise;
using Common.Data.Hit.FrequencyResponse;
using Common.Data.Hit.HarmonicDistortion;
using Common.Interfaces.Core.Aud;
using Common.Interfaces.Data;
using Common.Interfaces.Enums;
using Common.Interfaces.Setup;
using Common.Interfaces.Targets;
using Common.Localization.Properties;
using Common.SelviTixUiElements.Module.ViewModels.Aud.Audiometry.Audiogram;
using Common.SelviTixUiElements.Module.ViewModels.Common;
using Common.SelviTixUiElements.Module.ViewModels.Hit;
using Common.SelviTixUiElements.Module.ViewModels.Hit.EquivalentInputNoise;
using Common.SelviTixUiElements.Module.ViewModels.Hit.FrequencyResponse;
using Common.SelviTixUiElements.Module.ViewModels.Hit.HarmonicDistortion;
using Common.SelviTixUiElements.Module.ViewModels.Rem;
using Common.Print.Data.Enums;
using Common.Print.ViewModels.Standard;
using Common.Print.Views.Hit;
using Seldavex.MvvmTools.Collections;
using Seldavex.MvvmTools.Collections.Interfaces;
using Seldavex.MvvmTools.Extensions;
using Seldavex.MvvmTools.Helpers.Implementations;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using Common.TargetCalculator;

namespace Common.Print.ViewModels.Hit
{
    /// <summary>
    /// Opt-in serialization means that, in this class, only CurveType and TestId (the members
    /// marked JsonProperty) are written. Everything else is rebuilt from sessions and settings
    /// after loading.
    /// </summary>
    [JsonObject(MemberSerialization =MemberSerialization.OptIn)]
    public class HitGraphPrintElementViewModel : PrintElementEarsideViewModel, IHitDataViewModel, IHitTargetViewModel
    {
        /// <summary>
        /// First audiometry-module session taken from Sessions. The audiogram and the target
        /// calculator's dataset both come from it.
        /// </summary>
        private ISession m_audSession;
        /// <summary>
        /// Test sessions by ear: index 0 holds the left ear and index 1 the right, matching the ear
        /// index loops in UpdateCurves.
        /// </summary>
        private readonly ISession[] m_hitSession;
        private ObservableCollection<LegendItemViewModel> m_hitPrintGraphLegendViewModels;
        protected ITargetCalculator m_targetCalculator;
        /// <summary>
        /// Per-ear target collections, indexed like m_hitSession. Each converts an integer input
        /// level from its base collection into a target curve view model.
        /// </summary>
        protected readonly ConverterObservableCollection<int, ITargetCurveViewModel>[] m_targets;
        /// <summary>
        /// Merged view over both ears' target collections, exposed as Targets.
        /// </summary>
        protected MergingObservableCollection<ITargetCurveViewModel> m_mergedTargets;
        private readonly IObservableCollection<IHitCurveViewModel> m_hitCurveViewModels;
        private readonly IObservableCollection<IHitCurveViewModel> m_measurementCurves;
        private readonly IObservableCollection<HitCurveType> m_curveTypes;
        private readonly ObservableCollection<AudiogramCurveViewModel> m_audiogramCurveViewModels;

        /// <summary>
        /// The initial TestId ReferenceEarBefore allows HA2Coupler, which is set as the starting
        /// curve type, so the pair is consistent before any setter runs.
        /// </summary>
        public HitGraphPrintElementViewModel()
        {
            m_curveType = HitCurveType.HA2Coupler;
            m_testId = TestId.ReferenceEarBefore;
            m_hitSession = new ISession[2];
            m_targets = new ConverterObservableCollection<int, ITargetCurveViewModel>[2];
            m_hitCurveViewModels = new ObservableCollection<IHitCurveViewModel>();
            m_measurementCurves = new ObservableCollection<IHitCurveViewModel>();
            m_curveTypes = new ObservableCollection<HitCurveType>
            {
                HitCurveType.HA1Coupler,
                HitCurveType.HA2Coupler
            };
            m_audiogramCurveViewModels = new ObservableCollection<AudiogramCurveViewModel>();

            TestIds = new List<TestId>
            {
                TestId.ReferenceEarBefore,
                TestId.ReferenceEarAfter,
                TestId.FrequencyResponse,
                TestId.EquivalentInputNoise,
                TestId.HarmonicDistortion,
                TestId.Ospl90,
                TestId.HitFitting
            };

            Name = PrintModuleResources.HITGraphHeader;
            GroupId = PrintElementGroupId.Hit;
            StatusText = Name;
            Earside = Earside.Left;

            // The lambda reads m_curveType and CurveType each time it converts, so a target curve
            // takes the curve type current at that moment. The linear frequency scale is used only
            // for HA2Coupler. The base collection starts as null and is filled from the target
            // levels in UpdateCurves.
            m_targets[0] = new ConverterObservableCollection<int, ITargetCurveViewModel>(null, inputLevel => 
                new TargetCurveViewModel(m_curveType.FittingCurveType(), TargetCalculator, inputLevel, Earside.Left, 
                    showAsTarget: false, linearFrequencyScale: CurveType == HitCurveType.HA2Coupler));
            m_targets[1] = new ConverterObservableCollection<int, ITargetCurveViewModel>(null, inputLevel =>
                new TargetCurveViewModel(m_curveType.FittingCurveType(), TargetCalculator, inputLevel, Earside.Right,
                    showAsTarget: false, linearFrequencyScale: CurveType == HitCurveType.HA2Coupler));
            m_mergedTargets = new MergingObservableCollection<ITargetCurveViewModel>(new List<IObservableCollection<ITargetCurveViewModel>>
            {
                m_targets[0],
                m_targets[1]
            });

            // Listening to its own property changes lets a new target calculator or curve type
            // refresh the target collections.
            PropertyChanged += OnHitPrintElementViewModelPropertyChanged;
        }

        /// <summary>
        /// Default print size of the element, returned through DefaultWidth and DefaultHeight.
        /// </summary>
        public const double HitDefaultWidth = 400.0;
        public const double HitDefaultHeight = 405.0;

        public override double? DefaultWidth => HitDefaultWidth;

        public override double? DefaultHeight => HitDefaultHeight;

        /// <summary>
        /// GraphViewModel is created only once, but its earside and units are pushed on every call.
        /// The view in Content is recreated only when it is missing or when force is true, as Load
        /// requests.
        /// </summary>
        private void UpdateGraphView(bool force = false)
        {

            if (GraphViewModel == null)
            {
                GraphViewModel = new HitGraphViewModel(Earside, this, null, this) { IsIcon = true, IsPrinting = true };
            }
            GraphViewModel.Earside = Earside;
            GraphViewModel.CurveTypeUnits = CurveType;

            if (Content == null || force)
            {
                Content = new PrintHitGraphnLegendView(this);
            }
        }

        /// <summary>
        /// The order of steps matters here. Settings must be loaded and Content created before
        /// UpdateCurves, which returns early without them. The legend collection must also exist
        /// before UpdateCurves, because UpdateCurves clears it.
        /// </summary>
        public override bool Load(bool printing)
        {
            base.Load(printing);

            HitSettings = SettingsManager.GetSetting<HitSettings>();
            RemSettings = SettingsManager.GetSetting<RemSettings>();
            FittingSettings = SettingsManager.GetSetting<FittingSettings>();

            HitPrintGraphLegendViewModels = new ObservableCollection<LegendItemViewModel>();
            UpdateGraphView(force: true);

            UpdateCurves();

            // The settings editor is only built for interactive use, not when printing.
            if (!printing)
            {
                SettingsView = new HitGraphPrintSettingsView(this);
            }

            return true;
        }

        [JsonIgnore]
        public IObservableCollection<IHitCurveViewModel> VisibleHitCurves => m_hitCurveViewModels;

        [JsonIgnore]
        public IObservableCollection<IHitCurveViewModel> LiveHitCurves => m_measurementCurves;

        [JsonIgnore]
        public IObservableCollection<ITargetCurveViewModel> Targets => m_mergedTargets;

        [JsonIgnore]
        public ITargetCalculator TargetCalculator
        {
            get => m_targetCalculator;
            private set => SetProperty(value, ref m_targetCalculator, nameof(TargetCalculator));
        }
        /// <summary>
        /// Creates a calculator for the prescription type that FittingSettings gives for the
        /// current test id, and wires it to the fitting settings and the audiometry dataset. If no
        /// calculator is created for that type, TargetCalculator becomes null, and target-based
        /// audiogram curves are then left out. Returns without change until Load has set
        /// HitSettings and Content.
        /// </summary>
        protected void UpdateTargetCalculator()
        {
            for(var i=0; i<2; i++ )
            {
                if (Content == null || HitSettings == null)
                {
                    return;
                }

                ITargetCalculator targetCalculator = TargetCalculatorManager.CreateTargetCalculator(FittingSettings.GetPrescriptionType(m_testId));
                if (targetCalculator != null)
                {
                    targetCalculator.Settings = FittingSettings;
                    targetCalculator.DataSet = AudDataSet;
                }

                // Going through the property setter raises the change notification that refreshes
                // both target collections.
                TargetCalculator = targetCalculator;
            }
        }
        /// <summary>
        /// Returns the Aud DataSet
        /// </summary>
        /// <returns>Aud Dataset</returns>
        public AudiometryDataSet AudDataSet => m_audSession?.FirstOrDefault(n => n.TestId == TestId.Audiometry) as AudiometryDataSet;
        /// <summary>
        /// Replaces the curves of one threshold type for the ears in showEarside. Old curves are
        /// removed first, so with show false the call only hides them. With a Real prescription the
        /// measured audiogram is converted from HL to SPL. If no UCL was measured, the UCL curve is
        /// predicted from the threshold audiogram instead. Otherwise the curve is taken from the
        /// calculator's AcInSpl or UclInSpl target. A curve is added only when the test id is
        /// HitFitting.
        /// </summary>
        protected void UpdateAudiometryCurves(AudiometryDataSet audiometryDataSet, Config.TestSettings.Aud.AudSettings audSettings, 
            Common.Interfaces.Enums.ThresholdType thresholdType, bool show, Earside showEarside = Earside.Both)
        {
            m_audiogramCurveViewModels.RemoveAll(c => c.AudiometryCurveData.ThresholdType == thresholdType && showEarside.Includes(c.AudiometryCurveData.Earside));

            if (show)
            {
                for (int ear = 0; ear < 2; ear++)
                {
                    if (showEarside.Includes(ear))
                    {
                        Earside earside = ear.ToEarside();
                        AudiometryCurveData curveData = null;

                        if (FittingSettings.GetPrescriptionType(m_testId) == FittingPrescriptionType.Real)
                        {
                            curveData = audiometryDataSet?.GetCommonAudiogram(earside, null, thresholdType);
                            if (curveData != null)
                            {
                                curveData = HL2SPLCalculator.HL2SPL(curveData);
                            }
                            else if (thresholdType == ThresholdType.UCL)
                            {
                                curveData = PredictedUCL.CalcPredictedUCL(audiometryDataSet?.GetCommonAudiogram(earside, null, ThresholdType.Threshold));
                            }
                        }
                        else
                        {
                            var fittingCurveType = (thresholdType == ThresholdType.Threshold ? FittingCurveType.AcInSpl : FittingCurveType.UclInSpl);
                            var targetResults = TargetCalculator?.CalculateTarget(earside, fittingCurveType);
                            IList<FittingPoint> target = targetResults?.Target;
                            if (target != null && target.Count != 0)
                            {
                                curveData = new AudiometryCurveData()
                                {
                                    ThresholdType = thresholdType,
                                    Earside = earside
                                };
                                foreach (var point in target)
                                {
                                    // Gains are rounded away from zero to whole levels, so 22.5
                                    // becomes 23 and -2.5 becomes -3. Each point is marked
                                    // NoResponse.
                                    curveData.Add(new AudiometryDataPoint
                                    {
                                        Frequency = point.Frequency,
                                        Level = (int)Math.Round(point.Gain, MidpointRounding.AwayFromZero),
                                        Status = AudStatus.NoResponse
                                    });
                                }
                            }
                        }

                        if (m_testId == TestId.HitFitting && curveData != null)
                        {
                            m_audiogramCurveViewModels.Add(new AudiogramCurveViewModel(curveData, audSettings));
                        }
                    }
                }
            }
        }

        public IObservableCollection<AudiogramCurveViewModel> Audiograms => m_audiogramCurveViewModels;

        /// <summary>
        /// A new earside changes both which ears get curves and the graph's own earside, so the
        /// view and the curves are refreshed together.
        /// </summary>
        protected override void OnEarsideChanged()
        {
            UpdateGraphView();
            UpdateCurves();
        }

        /// <summary>
        /// Both cases ask the two target collections to update, so their converter lambdas can run
        /// again with the current calculator and curve type.
        /// </summary>
        void OnHitPrintElementViewModelPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs args)
        {
            switch (args.PropertyName)
            {
                case nameof(TargetCalculator):
                    m_targets[0]?.Update();
                    m_targets[1]?.Update();
                    break;
                case nameof(CurveType):
                    m_targets[0]?.Update();
                    m_targets[1]?.Update();
                    break;
            }
        }

        /// <summary>
        /// Rebuilds everything the graph shows, in this order: axis limit, target calculator,
        /// audiogram overlays, curves per ear, Y range, legend, and merged targets. Does nothing
        /// until Load has set Content and HitSettings.
        /// </summary>
        private void UpdateCurves()
        {
            if (Content == null || HitSettings == null)
            {
                return;
            }

            GeneralHitSettings generalHitSettings = HitSettings.GeneralHitSettings;
            Config.TestSettings.Common.MeasurementSettings measurementSettings = HitSettings.MeasurementSettings;
            var graphViewModel = GraphViewModel;
            if (graphViewModel != null)
            {
                graphViewModel.MaxFrequency = measurementSettings.MaxFrequency;
            }

            if (m_audSession?.FirstOrDefault(n => n.TestId == TestId.Audiometry) is AudiometryDataSet audiometryDataSet)
            {
                // The target calculator is created lazily, here only when none exists yet and the
                // audiometry dataset has at least one entry.
                if (m_targetCalculator == null && audiometryDataSet.FirstOrDefault() != null)
                {
                    UpdateTargetCalculator();
                }
            }
            var aud = m_audSession?.FirstOrDefault(n => n.TestId == TestId.Audiometry) as AudiometryDataSet;
            // Audiogram overlays are only refreshed for the fitting test. They use the threshold
            // and UCL visibility switches from the REM settings.
            if (aud != null && TestId == TestId.HitFitting)
            {
                var audSettings = SettingsManager.GetSetting<Config.TestSettings.Aud.AudSettings>();
                UpdateAudiometryCurves(aud, audSettings, Interfaces.Enums.ThresholdType.Threshold, RemSettings.RearSettings.ShowThreshold, m_earside);
                UpdateAudiometryCurves(aud, audSettings, Interfaces.Enums.ThresholdType.UCL, RemSettings.RearSettings.ShowUcl, m_earside);
            }

            // Curves and legend entries are cleared and rebuilt from scratch, so repeated calls
            // never pile up duplicates.
            m_hitCurveViewModels.Clear();
            HitPrintGraphLegendViewModels.Clear();
            for (var i = 0; i < 2; i++)
            {
                if (m_earside.Includes(i))
                {
                    var earside = i.ToEarside();

                    // An included ear's target collection takes its input levels from the fitting
                    // settings, and each level becomes one target curve.
                    m_targets[i].BaseCollection = HitSettings?.HitFittingSettings?.TargetLevels;
                    switch (m_testId)
                    {
                        case TestId.ReferenceEarBefore:
                        case TestId.ReferenceEarAfter:
                        case TestId.HITProbe:
                        case TestId.Ospl90:
                        case TestId.HitFitting:
                            // Only curve data of the type expected for the test is turned into a
                            // view model. Other entries in the dataset are skipped.
                            if (m_hitSession[i]?.FirstOrDefault(n => n.TestId == m_testId) is HitDataSet hitDataSet)
                            {
                                foreach (var curveData in hitDataSet)
                                {
                                    if (curveData is HitProbeCurveData probeCurveData)
                                    {
                                        m_hitCurveViewModels.Add(new FrequencyCurveViewModel(probeCurveData, m_testId, m_curveType, earside, 
                                            generalHitSettings.Interpolate, generalHitSettings.SmoothIndex){ HearingAidSettings = HitSettings.HearingAidSettings });
                                    }
                                }
                            }
                            break;
                        case TestId.FrequencyResponse:
                            if (m_hitSession[i]?.FirstOrDefault(n => n.TestId == m_testId) is HitDataSet hitDataSet1)
                            {
                                foreach (var curveData in hitDataSet1)
                                {
                                    if (curveData is FrequencyResponseCurveData frequencyResponseCurveData)
                                    {
                                        m_hitCurveViewModels.Add(new FrequencyResponseCurveViewModel(frequencyResponseCurveData, m_curveType, earside, 
                                            generalHitSettings.Interpolate, generalHitSettings.SmoothIndex){ HearingAidSettings = HitSettings.HearingAidSettings });
                                    }
                                }
                            }
                            break;
                        case TestId.EquivalentInputNoise:
                            if (m_hitSession[i]?.FirstOrDefault(n => n.TestId == m_testId) is HitDataSet hitDataSet2)
                            {
                                foreach (var curveData in hitDataSet2)
                                {
                                    if (curveData is EquivInputNoiseCurveData equivinputNoiseCurveData)
                                    {
                                        m_hitCurveViewModels.Add(new EquivInputNoiseCurveViewModel(equivinputNoiseCurveData, m_curveType, earside,
                                            generalHitSettings.Interpolate, generalHitSettings.SmoothIndex));
                                    }
                                }
                            }
                            break;
                        case TestId.HarmonicDistortion:
                            if (m_hitSession[i]?.FirstOrDefault(n => n.TestId == m_testId) is HitDataSet hitDataSet3)
                            {
                                foreach (var curveData in hitDataSet3)
                                {
                                    if (curveData is HarmonicDistortionCurveData harmonicDistortionCurveData)
                                    {
                                        m_hitCurveViewModels.Add(new HarmonicDistortionCurveViewModel(harmonicDistortionCurveData, earside));
                                    }
                                }
                            }
                            break;
                    }
                }
            }

            // Curves with no Y values yield MaxValue or MinValue, so they never set the range.
            // Example: a minimum of 43.2 rounds to 40, so StartY is 30. A maximum of 118.7 rounds
            // to 120, so 120 - 30 + 10 = 100, and RangeY is 100. The range never drops below 100.
            // Math.Round rounds halves to even, so 13.5 gives 14.
            if (m_hitCurveViewModels.Count > 0)
            {
                var hitMin = m_hitCurveViewModels.Min(n => n.Y != null && n.Y.Length>0 ? n.Y.Min() : Double.MaxValue);
                var hitMax = m_hitCurveViewModels.Max(n => n.Y != null && n.Y.Length > 0 ? n.Y.Max() : Double.MinValue);
                GraphViewModel.StartY = (int)(Math.Round(hitMin / 10.0) * 10.0) - 10;
                GraphViewModel.RangeY = (int)Math.Max(100, Math.Round(hitMax / 10.0) * 10.0 - GraphViewModel.StartY + 10.0);
      }

            // One legend entry is made per curve, in the same order as the curves.
            foreach (var curve in m_hitCurveViewModels)
            {
                HitPrintGraphLegendViewModels.Add(CreateLegendLine(curve));
            }

            // A new merged collection is built over the same two target collections and stored for
            // the Targets property.
            m_mergedTargets = new MergingObservableCollection<ITargetCurveViewModel>(new List<IObservableCollection<ITargetCurveViewModel>>
            {
                m_targets[0],
                m_targets[1]
            });
        }

        /// <summary>
        /// Fills the allowed curve types for the current test id. The current CurveType is kept
        /// when it is allowed; otherwise the per-test default is set through the property, which
        /// rebuilds the curves and raises the change. Any test id without a case here, such as
        /// HITProbe or Audiometry, throws, and this happens through the TestId setter.
        /// </summary>
        private void UpdateCurveTypes()
        {
            m_curveTypes.Clear();
            HitCurveType defaultCurveType;
            switch (m_testId)
            {
                case TestId.ReferenceEarBefore:
                case TestId.FrequencyResponse:
                    m_curveTypes.AddRange(new[] { HitCurveType.HA2Coupler, HitCurveType.HA1Coupler });
                    defaultCurveType = HitCurveType.HA2Coupler;
                    break;
                case TestId.ReferenceEarAfter:
                    m_curveTypes.AddRange(new[] { HitCurveType.EarCanal });
                    defaultCurveType = HitCurveType.EarCanal;
                    break;
                case TestId.HitFitting:
                    m_curveTypes.AddRange(new[] { HitCurveType.EarCanal, HitCurveType.HA2Coupler });
                    // For the fitting test the default comes from the fitting settings, falling
                    // back to EarCanal when those settings are missing.
                    defaultCurveType = HitSettings?.HitFittingSettings?.DefaultCurveType ?? HitCurveType.EarCanal;
                    break;
                case TestId.HarmonicDistortion:
                case TestId.Ospl90:
                    m_curveTypes.AddRange(new[] { HitCurveType.HA1Coupler });
                    defaultCurveType = HitCurveType.HA1Coupler;
                    break;
                case TestId.EquivalentInputNoise:
                    m_curveTypes.AddRange(new[] { HitCurveType.EarCanal, HitCurveType.HA1Coupler });
                    defaultCurveType = HitCurveType.HA1Coupler;
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }

            if (!m_curveTypes.Contains(CurveType))
            {
                CurveType = defaultCurveType;
            }
        }

        /// <summary>
        /// The legend line keeps LegendItemViewModel's own color unless the curve has a color of
        /// its own.
        /// </summary>
        public LegendItemViewModel CreateLegendLine(IHitCurveViewModel hitCurveViewModel)
        {
            LegendItemViewModel legendItemViewModel = new LegendItemViewModel(hitCurveViewModel)
            {
                Description = hitCurveViewModel.Description,
            };
            if (hitCurveViewModel.Color.HasValue)
            {
                legendItemViewModel.LineColor = hitCurveViewModel.Color.Value;
            }
            legendItemViewModel.Comment = hitCurveViewModel.Comment;

            return legendItemViewModel;
        }

        #region ISessionViewModel

        [CloneIgnore]
        public override IList<ISession> Sessions
        {
            get => base.Sessions;
            // Takes the first audiometry session and the first test session for each ear. When the
            // value is null, the sessions picked earlier stay in place. Curves are rebuilt in both
            // cases.
            set
            {
                base.Sessions = value;
                if (Sessions != null)
                {
                    m_audSession = Sessions.FirstOrDefault(n => n.ModuleId == ModuleId.Aud);
                    m_hitSession[0] = Sessions.FirstOrDefault(n => n.ModuleId == ModuleId.Hit && n.Earside == Earside.Left);
                    m_hitSession[1] = Sessions.FirstOrDefault(n => n.ModuleId == ModuleId.Hit && n.Earside == Earside.Right);
                }
                UpdateCurves();
            }
        }
        #endregion

        #region IHitDataViewModel

        #region Property CurveType
        private HitCurveType m_curveType;

        [JsonProperty]
        public HitCurveType CurveType
        {
            get => m_curveType;
            // Setting the same value does nothing. Curves are rebuilt with the new type before the
            // change is raised, and the raised change then refreshes the target collections
            // through OnHitPrintElementViewModelPropertyChanged.
            set
            {
                if (value == m_curveType)
                {
                    return;
                }

                m_curveType = value;
                UpdateCurves();

                foreach (var hitCurveViewModel in m_hitCurveViewModels)
                {
                    if (hitCurveViewModel is HitCurveViewModel hitCurve)
                    {
                        hitCurve.CurveType = m_curveType;
                    }
                }

                OnPropertyChanged(nameof(CurveType));
            }
        }

        public void ToggleCurveType()
        {
        }
        #endregion

        #region Property TestId
        private TestId m_testId;

        [JsonProperty]
        public TestId TestId
        {
            get => m_testId;
            // UpdateCurveTypes runs first, because it may replace CurveType with the test's
            // default. The calculator is then recreated for the new test's prescription type, and
            // the curves are rebuilt last so they use both.
            set
            {
                if (value == m_testId)
                {
                    return;
                }

                m_testId = value;
                UpdateCurveTypes();
                UpdateTargetCalculator();
                UpdateCurves();

                OnPropertyChanged(nameof(TestId));
            }
        }

        /// <summary>
        /// The list of test ids offered for selection. CloneIgnore marks it, and Clone copies it by
        /// hand.
        /// </summary>
        [CloneIgnore]
        public List<TestId> TestIds { get; }
        #endregion


        [CloneIgnore]
        public IList<HitCurveType> CurveTypes => m_curveTypes;

        /// <summary>
        /// Set only by Load. Until then it is null, and the update methods return early.
        /// </summary>
        public HitSettings HitSettings { get; private set; }
        public RemSettings RemSettings { get; private set; }
        public FittingSettings FittingSettings { get; private set; }

        [CloneIgnore]
        public HitGraphViewModel GraphViewModel { get; private set; }

        public ObservableCollection<LegendItemViewModel> HitPrintGraphLegendViewModels
        {
            get => m_hitPrintGraphLegendViewModels;
            set => this.SetProperty(value, ref m_hitPrintGraphLegendViewModels, nameof(HitPrintGraphLegendViewModels));
        }
        #endregion

        /// <summary>
        /// The object initializer assigns in the listed order. Sessions triggers UpdateCurves, and
        /// TestId, set after CurveType, can still replace CurveType with that test's default. The
        /// clone's HitSettings stays null until its own Load runs, so none of these setters build
        /// curves before then.
        /// </summary>
        public override object Clone()
        {
            var clone = new HitGraphPrintElementViewModel
            {
                Content = Content,
                HasUnsavedData = HasUnsavedData,
                Sessions = Sessions,
                Client = Client,
                User = User,
                MinWidth = MinWidth,
                MinHeight = MinHeight,
                SettingsView = SettingsView,
                View = View,
                GroupId = GroupId,
                Name = Name,
                Earside = m_earside,
                CurveType = m_curveType,
                TestId = m_testId
            };
            // The curve types and test ids replace the clone's own defaults; the curves are
            // appended to any curves created while it was initialized.
            clone.CurveTypes.Clear();
            clone.CurveTypes.AddRange(m_curveTypes);
            clone.VisibleHitCurves.AddRange(m_hitCurveViewModels);
            clone.TestIds.Clear();
            clone.TestIds.AddRange(TestIds);
            return clone;
        }
    }
}
