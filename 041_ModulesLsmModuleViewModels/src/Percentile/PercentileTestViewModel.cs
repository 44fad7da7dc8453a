/*
 * Drives the percentile test of the live speech map. Activate builds a percentile processor over
 * the configured percentiles and subscribes to the core's peak and stable data events; Deactivate
 * undoes these steps. OnCreateCurveData makes one curve data object per active, enabled ear and
 * adds it to that ear's session data set. Each peak-data event then feeds the processor and writes
 * the resulting percentile points into that ear's current curve, while stable data feeds its LTAS.
 * Visible curves and per-ear legends are live wrappers over the session data sets. On a saving
 * stop, SII is computed from the output LTAS and the current curves are dropped.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using Common.Config.TestSettings.Rem;
using Common.Config.TestSettings.Rem.Lsm;
using Common.Data.Common;
using Common.Data.Rem.Common;
using Common.Data.Rem.Percentile;
using Common.Icons;
using Common.Interfaces.Core.RemHit;
using Common.Interfaces.Data;
using Common.Interfaces.Enums;
using Common.Interfaces.ModuleInterface;
using Common.Interfaces.Setup;
using Common.Interfaces.Targets;
using Common.Localization.Properties;
using Common.Interfaces.Core.Common;
using Common.SelviTixUiElements.Module.ViewModels.Common;
using Common.SelviTixUiElements.Module.ViewModels.Percentile;
using Common.SelviTixUiElements.Module.ViewModels.Rem;
using Common.SettingsUi;
using Cores.Core.Rem;
using Seldavex.MvvmTools.Collections;
using Seldavex.MvvmTools.Collections.Interfaces;
using Seldavex.MvvmTools.Converters;
using Seldavex.MvvmTools.Helpers.Implementations;
using Modules.BaseModule.ViewModels.Common;
using Modules.LsmModule.ViewModels.LiveSpeechMap;
using Modules.LsmModule.Views.Percentile;
using Modules.LsmModule.Views.Percentile.Sidepanels;
using Modules.RemModule.ViewModels.RemCommon;

namespace Modules.LsmModule.ViewModels.Percentile
{
    internal class PercentileTestViewModel : BaseLsmTestViewModel, IPercentileDataViewModel
    {
        #region Fields

        /// <summary>
        /// Curve being measured for each ear, indexed by ear index (0 and 1). It is null outside a
        /// run, and is reset after a stop or after the percentile list changes.
        /// </summary>
        private readonly PercentileCurveData[] m_curveData = new PercentileCurveData[2];
        private readonly PercentileSettings m_percentileSettings;
        /// <summary>
        /// Legend collections per ear, filled by CreateLegendViewModels and read through the
        /// left/right legend properties.
        /// </summary>
        private readonly IObservableCollection<RemLegendViewModel>[] m_legendViewModels = new IObservableCollection<RemLegendViewModel>[2];
        /// <summary>
        /// Typed view over the visible curves, created once in CreateRemGraphViewModel and shared
        /// by both ear graphs.
        /// </summary>
        private CastObservableCollection<IRemCurveViewModel, PercentileCurveViewModel> m_castedVisibleCurves;
        /// <summary>
        /// Given to new curve view models in CreateVisibleCurves and pushed to existing ones by the
        /// PercentileCurveType setter.
        /// </summary>
        private PercentileCurveType m_pctCurveType = PercentileCurveType.Background;
        /// <summary>
        /// Exists only between Activate and Deactivate.
        /// </summary>
        private CollectionElementPropertyObserver<IRemCurveViewModel> m_curveObserver;

        #endregion

        #region IPercentileDataViewModel Implementation

        #region Properties

        public IObservableCollection<PercentileCurveViewModel> PercentileCurves => m_castedVisibleCurves;

        /// <summary>
        /// The cast relies on the graph array having been filled by CreateRemGraphViewModel, which
        /// always creates PercentileGraphViewModel instances.
        /// </summary>
        public PercentileGraphViewModel PercentileGraphViewModelLeft => (PercentileGraphViewModel) m_remGraphViewModel[(int) Earside.Left];
        public PercentileGraphViewModel PercentileGraphViewModelRight => (PercentileGraphViewModel) m_remGraphViewModel[(int) Earside.Right];

        #endregion

        #endregion

        #region Constructors

        public PercentileTestViewModel(LsmViewModel lsmViewModel) : base(lsmViewModel, TestId.Percentiles)
        {
            m_name = EnumLocalizationConverter.Convert(TestId.Percentiles);
            m_percentileSettings = m_lsmSettings.PercentileSettings;
            // An empty percentile list is seeded with the defaults 30, 65, 80 and 90 so the
            // processor always has values to compute.
            if (m_percentileSettings.Percentiles.Count == 0)
            {
                m_percentileSettings.Percentiles.Add(30);
                m_percentileSettings.Percentiles.Add(65);
                m_percentileSettings.Percentiles.Add(80);
                m_percentileSettings.Percentiles.Add(90);
            }
        }

        #endregion

        #region Properties

        public override RemCurveType CurveType => RemCurveType.Spl;

        protected override FittingCurveType FittingCurveType => CurveType.ToFittingCurveType(TestId.Percentiles);

        #endregion

        #region Functions

        protected override void CreateLegendViewModels()
        {
            for (int e = 0; e < 2; e++)
            {
                Earside earside = e.ToEarside();

                // Each legend list filters the visible curves to one ear, converts each curve to a
                // PercentileLegendViewModel bound to DeleteCurveCommand, and casts it to
                // RemLegendViewModel. Because earside is declared inside the loop, each filter
                // lambda captures its own ear.
                m_legendViewModels[e] = new CastObservableCollection<PercentileLegendViewModel, RemLegendViewModel>(new ConverterObservableCollection<IRemCurveViewModel, PercentileLegendViewModel>(new FilteredObservableCollection<IRemCurveViewModel>(VisibleRemCurves, n => n.Earside == earside), model => new PercentileLegendViewModel((PercentileCurveViewModel)model, DeleteCurveCommand)));
            }
        }

        protected override BaseRemGraphViewModel CreateRemGraphViewModel(Earside earside)
        {
            // Lazily created so both ear graphs share one typed collection.
            if (m_castedVisibleCurves == null) m_castedVisibleCurves = new CastObservableCollection<IRemCurveViewModel, PercentileCurveViewModel>(m_visibleRemCurves);
            PercentileGraphViewModel graphViewModel = new PercentileGraphViewModel(earside, this, m_remViewModel.RemSettings, LsmSettings, m_remViewModel.AudSettings, EarsideController);
            graphViewModel.CurveTypeUnits = RemCurveType.Spl;
            graphViewModel.MaxFrequency = m_remViewModel.RemSettings.MeasurementSettings.MaxFrequency;
            graphViewModel.StartY = 20;
            graphViewModel.RangeY = 120;
            return graphViewModel;
        }

        private void OnPercentileSettingsPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            switch (args.PropertyName)
            {
                case nameof(PercentileSettings.Percentiles):
                    // The processor exists only after Activate, hence the null check. The curve
                    // data is cleared because each curve copies the percentile list when it is
                    // created, so the next run must build new curves with the new list.
                    if (m_percentileProcessor != null) m_percentileProcessor.Percentages = m_percentileSettings.Percentiles;
                    Reset();
                    m_curveData[0] = m_curveData[1] = null;
                    break;
                case nameof(PercentileSettings.ShowLowestLevel):
                    // Applies the setting to curves that already exist; new curves pick it up in
                    // CreateVisibleCurves.
                    foreach (PercentileCurveViewModel curve in VisibleRemCurves.Cast<PercentileCurveViewModel>()) curve.ShowLowestPart = m_percentileSettings.ShowLowestLevel;
                    break;
                case nameof(PercentileSettings.TestTime):
                    // Keeps the core's measurement time and the processor's time, in seconds, in
                    // step, just as Activate sets them.
                    RemCore.MeasurementTime = m_percentileSettings.TestTime;
                    m_percentileProcessor.ProcessTime = TimeSpan.FromSeconds(m_percentileSettings.TestTime);
                    break;
            }
        }

        private void OnPercentileCurveViewModelPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            if (args.PropertyName == nameof(PercentileCurveViewModel.IsShown))
            {
                PercentileCurveViewModel senderModel = (PercentileCurveViewModel) sender;
                // Only a curve that becomes shown hides the other curves of the same ear, so at
                // most one curve per ear stays shown.
                if (senderModel.IsShown)
                    foreach (IRemCurveViewModel remCurveViewModel in VisibleRemCurves)
                        if (!ReferenceEquals(remCurveViewModel, senderModel) && senderModel.Earside == remCurveViewModel.Earside)
                            remCurveViewModel.IsShown = false;
            }
        }

        public override void Reset(bool softReset = false)
        {
            // A soft reset does nothing here.
            if (softReset) return;
            // Holding Ctrl inverts the ResetMediaPlayer setting. With the setting on, the signal
            // resets unless Ctrl is held; with it off, it resets only while Ctrl is held.
            if (LsmSettings.SignalLsmSettings.ResetMediaPlayer == !KeyboardHelper.IsCtrlDown)
            {
                TestSignal.Reset();
            }
            base.Reset();
        }

        private void OnLevelRegulatorPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            if (args.PropertyName == nameof(LevelRegulator.ProcessState))
            {
                // Every visible curve mirrors whether the level regulator is still stabilizing.
                foreach (PercentileCurveViewModel remCurveViewModel in VisibleRemCurves.Cast<PercentileCurveViewModel>()) remCurveViewModel.IsStabilizing = LevelRegulator.ProcessState.IsStabilizing();
            }
        }

        private void OnPeakDataAvailable(Earside earside, ProbePoint[] points)
        {
            // Data is ignored when no test is running, or when the ear is not part of the active
            // run or is disabled.
            if(!IsRunning) return;
            if (!RemCore.ActiveRunningEarside.Includes(earside) || !IsEarsideEnabled(earside)) return;

            int index = earside.Index();
            // The processor accumulates the new points. GetPercentiles then fills, or replaces
            // through ref, the ear's current point array; when it reports success, the array is
            // stored back and listeners are notified.
            m_percentileProcessor.Process(earside, points);
            PercentileDataPoint[] curvePoints = m_curveData[index]?.Points;

            if (m_percentileProcessor.GetPercentiles(earside, ref curvePoints))
            {

                 m_curveData[index].Points = curvePoints;
                 m_curveData[index].NotifyPointsUpdated();
            }
        }

        private void OnStableDataAvailable(Earside earside, ProbePoint[] points)
        {
            // Stable data feeds only the LTAS, which OnStopped later reads as OutputLtas for SII.
            m_percentileProcessor.ProcessLtas(earside, points);
        }

        public override void Activate(bool loadDefaults = true)
        {
            if (IsActive) return;
            // Built fresh on each activation from the current percentile list.
            m_percentileProcessor = new PercentileProcessor(m_percentileSettings.Percentiles, Earside.Both, true) { ProcessInput = true };
            RemCore.OnPeakData += OnPeakDataAvailable;
            RemCore.OnStableData += OnStableDataAvailable;
            RemCore.TestSignal.SignalType = SignalType;
            // Stable data is enabled so the LTAS needed for SII keeps arriving.
            RemCore.ProcessStableData = true;
            RemCore.MeasurementTime = m_percentileSettings.TestTime;
            m_percentileProcessor.ProcessTime = TimeSpan.FromSeconds(m_percentileSettings.TestTime);

            UpdateTargets();

            ((PropertyChangeHelper) m_percentileSettings).PropertyChanged -= OnPercentileSettingsPropertyChanged;
            ((PropertyChangeHelper) m_percentileSettings).PropertyChanged += OnPercentileSettingsPropertyChanged;

            // Routes IsShown changes of every visible curve to
            // OnPercentileCurveViewModelPropertyChanged.
            m_curveObserver = new CollectionElementPropertyObserver<IRemCurveViewModel>(VisibleRemCurves, OnPercentileCurveViewModelPropertyChanged);
            base.Activate(loadDefaults);
        }

        public override void Deactivate(bool resetTest)
        {
            if (!IsActive) return;
            // The run is stopped before the data events are unhooked. The core settings from
            // Activate are then set back to null.
            Stop(false);
            RemCore.OnPeakData -= OnPeakDataAvailable;
            RemCore.OnStableData -= OnStableDataAvailable;
            RemCore.ProcessStableData = null;
            RemCore.MeasurementTime = null;
            m_percentileProcessor.ProcessTime = null;
            ((PropertyChangeHelper) m_percentileSettings).PropertyChanged -= OnPercentileSettingsPropertyChanged;
            m_curveObserver?.Dispose();
            m_curveObserver = null;
            base.Deactivate(resetTest);
        }

        protected override bool CanShowMSSTarget => true;

        protected override void CreateSidePanels()
        {
            // Side panels are built only once and reused on later calls.
            if (m_sidePanels.Count == 0)
            {
                m_sidePanels.Add(new BaseSidePanel(new ControlsIcon(), new PercentileControls(this)));
            }
            ActiveSidePanel = SidePanels.FirstOrDefault();
        }

        protected override IObservableCollection<IRemCurveViewModel> CreateVisibleCurves(Earside earside)
        {
            // Each data entry in the ear's data set becomes a curve view model using the current
            // interpolation, smoothing index, curve type and ShowLowestLevel setting.
            return new ConverterObservableCollection<PercentileCurveData, IRemCurveViewModel>(GetDataSet(earside)?.Data, n => new PercentileCurveViewModel(n, earside, InterpolationMethod, GeneralRemSettings.SmoothIndex, m_pctCurveType) { ShowLowestPart = m_percentileSettings.ShowLowestLevel });
        }

        private PercentileDataSet GetDataSet(Earside earside)
        {
            ISession session = GetSession(earside);
            if (session == null) return null;

            // Finds this test's data set in the session and creates and adds one if it is missing.
            // A null result therefore means only that the ear has no session.
            PercentileDataSet dataSet = session.FirstOrDefault(n => n.TestId == TestId) as PercentileDataSet;

            if (dataSet == null)
            {
                dataSet = new PercentileDataSet();
                session.Add(dataSet);
            }

            return dataSet;
        }

        protected override void DeleteCurve(IRemCurveViewModel remCurveViewModel)
        {
            if (remCurveViewModel != null && CanDeleteCurve(remCurveViewModel)) DeleteCurve<PercentileDataSet, PercentileCurveData>(remCurveViewModel);
        }

        protected override void OnCreateCurveData()
        {
            // New curves are made only for ears that are in the running earside and enabled. The
            // percentile list is copied to an array so that later edits to the settings do not
            // change a curve already recorded.
            Earside earside = RemCore.ActiveRunningEarside;
            for (int i = 0; i < 2; i++)
            {
                Earside mEarside = i.ToEarside();
                if (!earside.Includes(mEarside) || !IsEarsideEnabled(mEarside)) continue;

                m_curveData[i] = new PercentileCurveData
                                 {
                                     Percentiles = m_percentileSettings.Percentiles.ToArray()
                                 };

                SetCurveDataConditions(m_curveData[i], mEarside);

                GetDataSet(mEarside)?.Add(m_curveData[i]);
            }
        }

        public override bool Start(Earside earside, bool autoStop)
        {
            // With a microphone signal, auto-stop is always turned off.
            return StartLsm(earside, autoStop && !SignalType.IsMicrophone());
        }

        protected override void OnStarted(bool autoStop)
        {
            foreach (PercentileCurveViewModel curveViewModel in VisibleRemCurves.Cast<PercentileCurveViewModel>())
            {
                // Curves that do not belong to the current run are hidden, so only the live curves
                // are shown.
                if (curveViewModel.BaseRemCurveData != m_curveData[0] && curveViewModel.BaseRemCurveData != m_curveData[1])
                {
                    curveViewModel.IsShown = false;
                }
            }
            Reset();
            base.OnStarted(autoStop);
        }

        protected override bool CanSave(Earside earside)
        {
            // Saving is never allowed for this test.
            return false;
        }

        protected override void OnStopped(bool saveData)
        {
            if (saveData)
            {
                for (int i = 0; i < 2; i++)
                {
                    if (m_curveData[i] != null)
                    {
                        if (SignalType.IsMicrophone())
                        {
                            // For a microphone signal, the recorded signal level is replaced by
                            // the ear's reference level.
                            RemCurveConditions conditions = m_curveData[i].Conditions;
                            if (conditions != null) conditions.SignalLevel = GetRefLevel(i.ToEarside());
                        }
                        // SII uses only the points that have output LTAS. Each becomes a
                        // ProbePoint of frequency, 0 and the LTAS value.
                        m_curveData[i].SII = CalculateSII(m_curveData[i].Points.Where(p => p.OutputLtas.HasValue).Select(p => new ProbePoint(p.Frequency, 0, p.OutputLtas.Value)).ToArray(), i.ToEarside());
                        // Stamps the ear's session group with the core's last stop time.
                        GetSession(i.ToEarside()).Group = RemCore.LastStopTime;
                    }
                    
                }
            }
            base.OnStopped(saveData);
            // Cleared after base.OnStopped so the base still sees the finished curves.
            m_curveData[0] = m_curveData[1] = null;
        }

        public override IObservableCollection<RemLegendViewModel> RemLeftGraphLegendViewModels => m_legendViewModels[(int) Earside.Left];
        public override IObservableCollection<RemLegendViewModel> RemRightGraphLegendViewModels => m_legendViewModels[(int) Earside.Right];

        public PercentileCurveType PercentileCurveType
        {
            get => m_pctCurveType;
            set
            {
                // Pushed to the curves only when the value actually changed.
                if(SetProperty(value, ref m_pctCurveType))
                {
                    foreach (PercentileCurveViewModel curveViewModel in VisibleRemCurves.Cast<PercentileCurveViewModel>())
                    {
                        curveViewModel.PercentileCurveType = m_pctCurveType;
                    }
                }
            }
        }

        public override void ClearData()
        {
            (m_remViewModel.LeftSession.FirstOrDefault(n => n.TestId == TestId) as PercentileDataSet)?.Clear();
            (m_remViewModel.RightSession.FirstOrDefault(n => n.TestId == TestId) as PercentileDataSet)?.Clear();
            m_colorPool.Reset();
        }

        protected override FrameworkElement GenerateView()
        {
            return new PercentileView(this);
        }

        protected override ISetup GenerateSetup()
        {
            return new BaseSetupViewModel(SettingsResources.General_Group, m_percentileSettings, TestId.Percentiles);
        }

        #endregion
    }
}
