/*
 * Runs a live speech-map measurement for two ear sides. While active, it listens to core peak and
 * stable-data events and keeps per-ear curve data in two arrays: a live slot holding the latest
 * peak frame and a running slot that collects per-index maxima, Ltas points and percentile ranges.
 * Peak frames also feed a percentile processor, whose results are read when stable data arrives.
 * Saving moves the running curve into the Rem session's data set for that ear, and stopping drops
 * the live slots. Activate must run before data arrives, because it wires the handlers and creates
 * the percentile processor.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using Cores.Core.Rem;
using Common.Config.Helpers;
using Common.Config.TestSettings.Aud;
using Common.Config.TestSettings.Common;
using Common.Config.TestSettings.Rem;
using Common.Data.Common;
using Common.Data.Rem.Common;
using Common.Data.Rem.Lsm;
using Common.Data.Rem.Percentile;
using Common.Icons;
using Common.Interfaces.Core.Common;
using Common.Interfaces.Core.RemHit;
using Modules.RemModule.ViewModels.RemCommon;
using Common.Interfaces.Data;
using Common.Interfaces.Enums;
using Common.Interfaces.Setup;
using Common.Interfaces.Targets;
using Common.Localization.Properties;
using Common.SelviTixUiElements.Module.ViewModels.Common;
using Common.SelviTixUiElements.Module.ViewModels.Rem;
using Common.SettingsUi;
using Modules.BaseModule.ViewModels;
using Modules.BaseModule.ViewModels.Common;
using Modules.LsmModule.Views.LiveSpeechMap;
using Modules.LsmModule.Views.LiveSpeechMap.Sidepanels;
using Seldavex.MvvmTools.Collections;
using Seldavex.MvvmTools.Collections.Interfaces;
using Seldavex.MvvmTools.Helpers.Implementations;

namespace Modules.LsmModule.ViewModels.LiveSpeechMap
{
    internal class LsmTestViewModel : BaseLsmTestViewModel
    {
        /// <summary>
        /// Fallback used by GetRedd when no target can be calculated; each of the eleven pairs
        /// becomes a GainPoint built from (Item1, Item2).
        /// </summary>
        private static readonly (short, float)[] GenericRedd =
        {
            ((short) 125, 24.0f),
            ((short) 250, 14.0f),
            ((short) 500, 7.8f),
            ((short) 750, 7.0f),
            ((short) 1000, 6.6f),
            ((short) 1500, 7.6f),
            ((short) 2000, 12.5f), 
            ((short) 3000, 11.4f),
            ((short) 4000, 9.8f),
            ((short) 6000, 11.8f),
            ((short) 8000, 15.3f)
        };

        /// <summary>
        /// Starts from the settings default and changes only through the LsmCurveType setter, which
        /// also pushes it into the curve view models.
        /// </summary>
        private LsmCurveType m_lsmCurveType;
        private readonly BaseSetupViewModel m_lsmSetupViewModel;
        /// <summary>
        /// Indexed 0 and 1 through Earside.Index(). Holds the running data for each ear, which is
        /// saved later. It is set to null after Save and recreated with fresh conditions by
        /// OnCreateCurveData.
        /// </summary>
        private readonly LsmCurveData[] m_lsmCurveData = new LsmCurveData[2];
        /// <summary>
        /// Holds only the most recent peak frame for each ear, shown as the bins and falling
        /// curves. All slots are set to null in OnStopped.
        /// </summary>
        private readonly LsmCurveData[] m_lsmLiveCurveData = new LsmCurveData[2];
        /// <summary>
        /// Filled only by the IsHlMode setter, and null outside HlMode; every LsmCurveViewModel
        /// built here receives the entry for its ear.
        /// </summary>
        private readonly IList<GainPoint>[] m_redd = new IList<GainPoint>[2];

        public LsmTestViewModel(LsmViewModel lsmViewModel) : base(lsmViewModel, TestId.LiveSpeechMap)
        {
            m_lsmCurveType = m_lsmSettings.LiveSpeechMapSettings.DefaultCurveType;
            m_lsmSetupViewModel = new BaseSetupViewModel(Common.Localization.Properties.SettingsResources.General_Group,
                m_lsmSettings.LiveSpeechMapSettings, TestId.LiveSpeechMap);

            // Subscribed once for the life of the instance rather than in Activate, so LtasWindow
            // edits made while inactive still reach an existing processor.
            MeasurementSettings.PropertyChanged += OnMeasurementSettingsPropertyChanged;
        }

        protected override BaseRemGraphViewModel CreateRemGraphViewModel(Earside earside)
        {
            // The graph shows gain units with its Y axis starting at 20 and spanning 120, and uses
            // the measurement's maximum frequency.
            var graphViewModel = new RemGraphViewModel(earside, this, EarsideController, null, RemSettings,
                m_moduleController.SettingsManager.GetSetting<AudSettings>())
            {
                CurveTypeUnits = RemCurveType.Gain,
                MaxFrequency = m_remViewModel.RemSettings.MeasurementSettings.MaxFrequency,
                StartY = 20, RangeY = 120
            };

            return graphViewModel;
        }

        public override RemSignalsViewModel RemSignalsViewModel => m_lsmViewModel.RemSignalsViewModel;

        protected override void CreateSidePanels()
        {
            // Remembered so the user's panel stays selected after panels are added or removed; if
            // that panel was removed, the first panel is selected instead.
            var lastActiveSidePanel = ActiveSidePanel;

            // The first call builds all panels in the order controls, fitting, overlay; later
            // calls only add or remove the fitting panel to match IsHlMode.
            if (SidePanels.Count == 0)
            {
                SidePanels.Add(new BaseSidePanel(new ControlsIcon(), new LsmControls(this),false));

                if (!IsHlMode)
                {
                    SidePanels.Add(m_remViewModel.FittingSidePanelViewModel);
                }

                SidePanels.Add(m_remViewModel.OverlaySidePanelViewModel);
            }
            else
            {
                if (IsHlMode)
                {
                    SidePanels.Remove(m_remViewModel.FittingSidePanelViewModel);
                }
                else if (!SidePanels.Contains(m_remViewModel.FittingSidePanelViewModel))
                {
                    // Index 1 puts the fitting panel back between the controls panel and the
                    // overlay panel, matching the order of the first build.
                    SidePanels.Insert(1, m_remViewModel.FittingSidePanelViewModel);
                }
            }

            // The overlay offers its target list only outside HlMode, in line with the fitting
            // panel being hidden in HlMode.
            m_remViewModel.OverlaySidePanelViewModel.IsTargetListAvailable = !IsHlMode;
            ActiveSidePanel = lastActiveSidePanel != null && SidePanels.Contains(lastActiveSidePanel) 
                ? lastActiveSidePanel : SidePanels.FirstOrDefault();
        }

        protected override FittingCurveType FittingCurveType => m_lsmCurveType.ToFittingCurveType();

        /// <summary>
        /// Clears the points and signal level but keeps the objects and their other conditions. A
        /// null SignalLevel makes the next peak frame take the current reference level
        /// unconditionally. Live data is cleared only when resetLive is true.
        /// </summary>
        private void ResetCurves(bool resetLive = false)
        {
            for (var earside = 0; earside < 2; ++earside)
            {
                if (m_lsmCurveData[earside] != null)
                {
                    m_lsmCurveData[earside].Peaks = null;
                    m_lsmCurveData[earside].Ltas = null;
                    var conditions = m_lsmCurveData[earside].Conditions;
                    if (conditions != null)
                    {
                        conditions.SignalLevel = null;
                    }
                }

                if (resetLive && m_lsmLiveCurveData[earside] != null)
                {
                    m_lsmLiveCurveData[earside].Peaks = null;
                    m_lsmLiveCurveData[earside].Ltas = null;
                    var liveConditions = m_lsmLiveCurveData[earside].Conditions;
                    if (liveConditions != null)
                    {
                        liveConditions.SignalLevel = null;
                    }
                }
            }
        }

        public override void Reset(bool softReset)
        {
            // A soft reset leaves everything untouched, including the base reset.
            if (softReset)
            {
                return;
            }

            //reset media player if needed (digital signals)
            if (LsmSettings.SignalLsmSettings.ResetMediaPlayer == !KeyboardHelper.IsCtrlDown)
            {
                TestSignal.Reset();
            }

            // Base reset runs first, then all curve points and levels, live ones included, are
            // cleared.
            base.Reset(softReset);
            ResetCurves(true);
        }

        public BaseSetupViewModel LsmSetupViewModel => m_lsmSetupViewModel;

        public LsmCurveType LsmCurveType
        {
            get => m_lsmCurveType;
            // Setting the same value does nothing. Otherwise each visible LSM curve gets the new
            // type, and its range is shown only for Ltas types with ShowPeaksAndValleys on.
            set
            {
                if (value == m_lsmCurveType)
                {
                    return;
                }

                m_lsmCurveType = value;
                foreach (var remCurveViewModel in VisibleRemCurves)
                {
                    if (remCurveViewModel is ILsmCurveViewModel curveViewModel)
                    {
                        curveViewModel.LsmCurveType = m_lsmCurveType;

                        curveViewModel.IsRangeShown = m_lsmCurveType.IsLtas()
                                                       && LsmSettings.LiveSpeechMapSettings.ShowPeaksAndValleys;
                    }
                }

                // Live curves are rebuilt because their set depends on the type: peak types add
                // bins and possibly falling-peaks curves.
                if (m_isRunning)
                {
                    OnUpdateLiveCurves();
                }

                UpdateTargets();
                UpdateLegend(Earside.Both);
                OnPropertyChanged(nameof(LsmCurveType));
                OnCurveTypeChanged();
            }
        }

        /// <summary>
        /// Keeps the per-index maximum of Output, replacing whole points. Example: stored outputs
        /// [50, 60] and new outputs [55, 58] give [55, 60]. With no stored peaks, or a length
        /// mismatch, the new array itself becomes the peaks.
        /// </summary>
        private ProbePoint[] MakePeaks(ProbePoint[] points, ProbePoint[] peaks)
        {
            if (peaks == null || peaks.Length != points.Length)
            {
                peaks = points;
            }
            else
            {
                for (var index = 0; index < points.Length; ++index)
                {
                    if (points[index].Output > peaks[index].Output)
                    {
                        peaks[index] = points[index];
                    }
                }
            }

            return peaks;
        }

        /// <summary>
        /// Called by RemCore for each peak frame. The live slot simply takes the frame, while the
        /// running slot merges it into its peaks.
        /// </summary>
        private void OnPeakDataAvailable(Earside earside, ProbePoint[] points)
        {
            //Make peaks
            var index = earside.Index();
            var liveCurveData = m_lsmLiveCurveData[index];
            if (liveCurveData != null)
            {
                liveCurveData.Peaks = points;
                // The live curve always carries the current reference level, while the running
                // curve keeps the highest level seen.
                liveCurveData.Conditions.SignalLevel = GetRefLevel(earside);
            }

            var curveData = m_lsmCurveData[index];
            if (curveData != null)
            {
                curveData.Peaks = MakePeaks(points, curveData.Peaks);

                var level = GetRefLevel(earside);
                //If the current curve was measured with higher level than the ref level, keep the high level but
                //calcualte again the curve (Will overlap the old curve data). This applies to both LTAS and LSM
                if (!curveData.Conditions.SignalLevel.HasValue || level > curveData.Conditions.SignalLevel)
                {
                    curveData.Conditions.SignalLevel = level;
                }

                // For silent signal types, live curves drawn from this data are recolored against
                // the target on each frame.
                if (curveData.Conditions.SignalType.IsSilent())
                {
                    foreach (var visibleCurveViewModel in LiveRemCurves)
                    {
                        if (visibleCurveViewModel.BaseRemCurveData == curveData)
                        {
                            SetCurveColorByTarget(visibleCurveViewModel);
                        }
                    }
                }
            }

            // Every peak frame feeds the percentile processor; it is null until Activate creates
            // it.
            m_percentileProcessor?.Process(earside, points);
        }

        /// <summary>
        /// Called by RemCore with stable points. These become the running curve's Ltas, and the
        /// percentiles are refreshed only when the processor reports some.
        /// </summary>
        private void OnStableDataAvailable(Earside earside, ProbePoint[] points)
        {
            var index = earside.Index();

            var curveData = m_lsmCurveData[index];
            if (curveData != null)
            {
                PercentileDataPoint[] percentiles = null;
                if (m_percentileProcessor?.GetPercentiles(earside, ref percentiles) ?? false)
                {
                    // Percentile indices 0 and 1 become the two bounds of each RangePoint;
                    // Activate creates the processor with the two values 30 and 99.
                    curveData.Percentiles = percentiles
                        .Select(p => new RangePoint(p.Frequency, p.OutputPercentiles[0], p.OutputPercentiles[1])).ToArray();
                }

                curveData.Ltas = points;
            }
        }

        /// <summary>
        /// Empties this test's LsmDataSet in both sessions and resets the color pool, so new curves
        /// start from the first color. Curves are redrawn only while active.
        /// </summary>
        public override void ClearData()
        {
            (m_remViewModel.LeftSession
                .FirstOrDefault(n => n.TestId == TestId) as LsmDataSet)?.Clear();
            (m_remViewModel.RightSession
                .FirstOrDefault(n => n.TestId == TestId) as LsmDataSet)?.Clear();

            m_colorPool.Reset();
            if (IsActive)
            {
                UpdateAllCurves();
            }
        }

        public override void Activate(bool loadDefaults = true)
        {
            // Guards against double subscription to the core and regulator events.
            if (IsActive)
            {
                return;
            }

            RemCore.OnPeakData += OnPeakDataAvailable;
            RemCore.OnStableData += OnStableDataAvailable;

            LevelRegulator.PropertyChanged += OnLevelRegulatorPropertyChanged;

            if (m_percentileProcessor == null)
            {
                // Created once and kept across Deactivate. Its window follows LtasWindow in
                // seconds; for example, a value of 10 gives 10 seconds.
                m_percentileProcessor = new(new List<int> { 30, 99 }, Earside.Both, true)
                {
                    ProcessTime = TimeSpan.FromSeconds(MeasurementSettings.LtasWindow)
                };
            }

            base.Activate(loadDefaults);
        }

        public override void Deactivate(bool resetTest)
        {
            if (!IsActive)
            {
                return;
            }

            // Stop(false) ends a running measurement before the handlers are removed.
            Stop(false);

            RemCore.OnPeakData -= OnPeakDataAvailable;
            RemCore.OnStableData -= OnStableDataAvailable;
            LevelRegulator.PropertyChanged -= OnLevelRegulatorPropertyChanged;
            base.Deactivate(resetTest);
        }

        /// <summary>
        /// Prepares data only for enabled ears. New objects take the current signal type, and a
        /// level of 0 for silent signals or Level otherwise. Existing objects keep their
        /// conditions, including SignalLevel, and only lose their points.
        /// </summary>
        protected override void OnCreateCurveData()
        {
            for (var index = 0; index < 2; ++index)
            {
                if (IsEarsideEnabled(index))
                {
                    if (m_lsmCurveData[index] == null)
                    {
                        m_lsmCurveData[index] = new LsmCurveData
                        {
                            Conditions =
                            {
                                SignalType = SignalType,
                                OutputType = RemOutputType.Percentile,
                                SignalLevel = SignalType.IsSilent() ? 0 : Level,
                            },
                        };
                    }
                    else
                    {
                        m_lsmCurveData[index].Peaks = null;
                        m_lsmCurveData[index].Ltas = null;
                    }

                    if (m_lsmLiveCurveData[index] == null)
                    {
                        m_lsmLiveCurveData[index] = new LsmCurveData
                        {
                            Conditions =
                            {
                                SignalType = SignalType,
                                OutputType = RemOutputType.Percentile,
                                SignalLevel = SignalType.IsSilent() ? 0 : Level,
                            },
                        };
                    }
                    else
                    {
                        m_lsmLiveCurveData[index].Peaks = null;
                        m_lsmLiveCurveData[index].Ltas = null;
                    }
                }
            }
        }

        protected override void DeleteCurve(IRemCurveViewModel remCurveViewModel)
        {
            // A null curve, or one that CanDeleteCurve rejects, is ignored.
            if (remCurveViewModel != null && CanDeleteCurve(remCurveViewModel))
            {
                DeleteCurve<LsmDataSet, LsmCurveData>(remCurveViewModel, true);
            }
        }

        protected override void OnStopped(bool saveData)
        {
            // Base stop handling runs first, then the live slots are dropped; the running slots
            // stay so they can still be saved.
            base.OnStopped(saveData);
            for (var earside = 0; earside < 2; ++earside)
            {
                m_lsmLiveCurveData[earside] = null;
            }
        }

        protected override bool CanSave(Earside earside)
        {
            // Saving is allowed only when the running curve exists and has at least one peak
            // point; a null curve or null peaks give false.
            return (m_lsmCurveData[earside.Index()]?.Peaks?.Any() ?? false);
        }

        /// <summary>
        /// The points argument is not used; the accumulated running curve is saved instead. Its
        /// conditions are set and SII is calculated from its Ltas, then it moves into the ear's
        /// data set. The slot is set to null so the next measurement starts with fresh data. Save
        /// reports true even when nothing was stored.
        /// </summary>
        protected override bool Save(Earside earside, ProbePoint[] points)
        {
            var dataSet = GetDataSet(earside);
            var lsmCurveData = m_lsmCurveData[earside.Index()];

            if (lsmCurveData != null)
            {
                SetCurveDataConditions(lsmCurveData, earside);
                lsmCurveData.SII = CalculateSII(lsmCurveData.Ltas, earside);

                dataSet.Add(lsmCurveData);
                m_lsmCurveData[earside.Index()] = null;
                // Groups the session by the core's last stop time.
                GetSession(earside).Group = RemCore.LastStopTime;
            }

            return true;
        }

        /// <summary>
        /// Finds the ear's Rem session and creates and attaches an LsmDataSet for this test when
        /// none exists. Returns null when no session matches.
        /// </summary>
        private LsmDataSet GetDataSet(Earside earside)
        {
            var session = m_moduleController.Sessions.FirstOrDefault(n => n.ModuleId == ModuleId.Rem && n.Earside == earside);
            if (session == null)
            {
                return null;
            }

            if (session.FirstOrDefault(n => n.TestId == TestId) is not LsmDataSet dataSet)
            {
                dataSet = new LsmDataSet();
                session.Add(dataSet, false);
            }

            return dataSet;
        }

        protected override IObservableCollection<IRemCurveViewModel> CreateVisibleCurves(Earside earside)
        {
            // Each saved LsmCurveData is wrapped in a view model with the current curve type and
            // the ear's Redd entry. A missing data set passes a null source.
            return new ConverterObservableCollection<LsmCurveData, IRemCurveViewModel>(GetDataSet(earside)?.Data, dataCurve =>
                new LsmCurveViewModel(dataCurve, m_lsmCurveType, earside, InterpolationMethod, GeneralRemSettings.SmoothIndex)
                {
                    Redd = m_redd[earside.Index()],
                    IsRangeShown = LsmSettings.LiveSpeechMapSettings.ShowPeaksAndValleys
                }, false);
        }

        /// <summary>
        /// Rebuilds the live curves from scratch while running. Each enabled ear gets a main curve
        /// over its running data. Peak types add a bins curve over the live frame, and a
        /// falling-peaks curve when ShowFallCurve is on.
        /// </summary>
        protected override void OnUpdateLiveCurves()
        {
            if (!m_isRunning)
            {
                return;
            }

            ClearLiveCurves();
            for (var index = 0; index < 2; ++index)
            {
                if (IsEarsideEnabled(index))
                {
                    var earside = index.ToEarside();
                    // Uses the running slot, so this curve shows accumulated maxima or Ltas rather
                    // than the latest frame alone.
                    var curveViewModel = new LsmCurveViewModel(m_lsmCurveData[index], m_lsmCurveType, earside, 
                        InterpolationMethod, GeneralRemSettings.SmoothIndex)
                    {
                        Redd = m_redd[index],
                        LineThickness = 1.5,
                        IsRangeShown = LsmSettings.LiveSpeechMapSettings.ShowPeaksAndValleys
                    };

                    LiveRemCurves.Add(curveViewModel);

                    if (m_lsmCurveType.IsPeaks())
                    {
                        var peaksVM = new LsmCurveViewModel(m_lsmLiveCurveData[index], m_lsmCurveType, earside, 
                            InterpolationMethod, GeneralRemSettings.SmoothIndex)
                        {
                            Redd = m_redd[index],
                            IsBins = true
                        };
                        LiveRemCurves.Add(peaksVM);

                        if (m_lsmSettings.LiveSpeechMapSettings.ShowFallCurve)
                        {
                            var fallVM = new LsmCurveViewModel(m_lsmLiveCurveData[index], LsmCurveType.FallingPeaks,
                                earside, InterpolationMethod, GeneralRemSettings.SmoothIndex)
                            {
                                Redd = m_redd[index],
                                LineThickness = 1.1
                            };
                            LiveRemCurves.Add(fallVM);
                        }
                    }
                    else if (m_lsmCurveType.IsLtas())
                    {
                        curveViewModel.IsRangeShown = LsmSettings.LiveSpeechMapSettings.ShowPeaksAndValleys;
                    }
                }
            }
        }

        private IList<GainPoint> GetRedd(Earside earside)
        {
            // The target calculator's Redd target is cast to GainPoints. If the calculator, the
            // result or its target is null, GenericRedd is used instead. An empty target gives an
            // empty list, not the fallback.
            return m_remViewModel.TargetCalculator?.CalculateTarget(earside, FittingCurveType.Redd)?.Target
                ?.Select(p => (GainPoint)p)
                ?.ToList() ?? GenericRedd.Select(p => new GainPoint(p.Item1, p.Item2)).ToList();
        }

        public override bool IsHlMode
        {
            get => base.IsHlMode;
            set
            {
                // Setting the same value does nothing, so Redd is not recalculated needlessly.
                if (value == base.IsHlMode)
                {
                    return;
                }

                base.IsHlMode = value;

                for (var earside = 0; earside < 2; ++earside)
                {
                    // Redd is calculated when HlMode turns on and cleared when it turns off, then
                    // pushed into the visible curves of that ear. The cast holds because
                    // CreateVisibleCurves builds only LsmCurveViewModel items.
                    m_redd[earside] = m_isHlMode ? GetRedd(earside.ToEarside()) : null;

                    var visibleCurves = m_visibleCurves[earside];
                    if (visibleCurves != null)
                    {
                        foreach (var curveViewModel in visibleCurves)
                        {
                            ((LsmCurveViewModel)curveViewModel).Redd = m_redd[earside];
                        }
                    }
                }
            }
        }

        protected override void UpdateSpeechBanana(bool recalculate = false)
        {
            // The Spectrum type shifts the speech banana by -10; every other type uses 0.
            m_speechBananaTransform.Offset = LsmCurveType == LsmCurveType.Spectrum ? -10 : 0;
            base.UpdateSpeechBanana(recalculate);
        }
        
        /// <summary>
        /// Applies ShowPeaksAndValleys to both the visible and the live curves. The Cast expects
        /// every curve in both lists to implement ILsmCurveViewModel.
        /// </summary>
        private void UpdatePercentileRanges()
        {
            void Update(IList<IRemCurveViewModel> curves)
            {
                if (curves != null)
                {
                    foreach (var curveViewModel in curves.Cast<ILsmCurveViewModel>())
                    {
                        curveViewModel.IsRangeShown = LsmSettings.LiveSpeechMapSettings.ShowPeaksAndValleys;
                    }
                }
            }

            Update(VisibleRemCurves);
            Update(LiveRemCurves);
        }

        protected override void OnOverlaySettingsChanged(object sender, PropertyChangedEventArgs args)
        {
            // Only the peaks-and-valleys switch is handled here; every other overlay setting goes
            // to the base handler.
            switch (args.PropertyName)
            {
                case nameof(IRemPeaksAndValleysSettings.ShowPeaksAndValleys):
                    UpdatePercentileRanges();
                    break;

                default:
                    base.OnOverlaySettingsChanged(sender, args);
                    break;
            }
        }
        
        private void OnLevelRegulatorPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            // Regulator changes outside a run are ignored.
            if (!IsRunning)
            {
                return;
            }

            // Once the level settles within tolerance, the running curves are cleared but the live
            // ones are kept. Peaks gathered while the level was still settling are discarded, and
            // the next frame sets a new signal level.
            if (args.PropertyName == nameof(LevelRegulator.ProcessState)
                             && LevelRegulator.ProcessState == RegulationProcessState.WithinTolerance)
            {
                ResetCurves();
            }
        }

        private void OnMeasurementSettingsPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            // Keeps the processor's window in line with LtasWindow; before Activate there is no
            // processor to update.
            if (args.PropertyName == nameof(MeasurementSettings.LtasWindow))
            {
                if (m_percentileProcessor != null)
                {
                    m_percentileProcessor.ProcessTime = TimeSpan.FromSeconds(MeasurementSettings.LtasWindow);
                }
            }
        }

        /// <summary>
        /// The view is built around this instance as its data source.
        /// </summary>
        protected override FrameworkElement GenerateView() => new LiveSpeechMapView(this);
    }
}
