/*
 * Adds the curve side of a measuring test on top of the base that runs the core. Each ear's stored
 * curves and any extra added curves are merged into one observable collection, which feeds the
 * graphs, the per-ear legends and the data table. Activation builds graphs and legends once,
 * subscribes to the test's overlay settings and rebuilds the stored curves and audiograms. Later
 * overlay or data changes rebuild them again, or only mark them stale while the test is inactive.
 * Starting a measurement replaces the live curves through a subclass hook. Stopping with saving
 * passes each measured ear's core result to Save hooks and rebuilds that ear's curves when saving
 * succeeds.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Input;
using System.Windows.Media;
using Common.Config.TestSettings.Rem;
using Common.Config.TestSettings.Rem.Fitting;
using Common.Data.Aud.Audiometry;
using Common.Data.Helpers.Calc;
using Common.Data.Rem.Common;
using Common.Interfaces.Core.Common;
using Common.Interfaces.Data;
using Common.Interfaces.Enums;
using Common.Interfaces.Targets;
using Common.SelviTixUiElements.Module.ViewModels.Aud.Audiometry.Audiogram;
using Common.SelviTixUiElements.Module.ViewModels.Common;
using Common.SelviTixUiElements.Module.ViewModels.Rem;
using Common.SuiteTools;
using Seldavex.MvvmTools.Collections;
using Seldavex.MvvmTools.Collections.Interfaces;
using Seldavex.MvvmTools.Commands;

namespace Modules.RemModule.ViewModels.RemCommon
{
    /// <summary>
    /// Base of the REM and LSM tests that show curves: the stored curves of each ear from the
    /// sessions, the live curves while measuring, graphs and legends per ear, audiograms, overlay
    /// settings of the test, its curve type, and saving the measured curves when it stops.
    /// </summary>
    public abstract class BaseRemTestViewModel : BaseRemCoreTestViewModel, IRemDataViewModel
    {
        /// <summary>
        /// Holds the overlay settings and curve types of the test; it is replaced through
        /// TestSettings, which moves the overlay subscriptions along with it.
        /// </summary>
        protected RemTestSettings m_testSettings = new RemTestSettings();
        /// <summary>
        /// Set by Construct so that graphs and legends are built only on the first activation.
        /// </summary>
        protected bool m_isConstructed;
        protected bool m_isHlMode;
        protected bool m_requireReur;
        /// <summary>
        /// True while the stored curves are stale, either dropped but not rebuilt or changed while
        /// the test is inactive; UpdateAllCurves clears it.
        /// </summary>
        protected bool m_dataNeedsUpdate = true;
        protected string m_curveName;
        protected readonly RemCurveData[] m_reurCurve = new RemCurveData[2];
        /// <summary>
        /// Hands out colours to curves that carry none of their own and get none from
        /// GetCurveColor.
        /// </summary>
        protected readonly ColorPool m_colorPool = new ColorPool();
        protected readonly IList<BaseRemGraphViewModel> m_remGraphViewModel = new List<BaseRemGraphViewModel>();
        /// <summary>
        /// Every curve shown on the graphs: the two added-curve collections for the whole life of
        /// the test, plus each ear's stored-curve collection while it exists; the legends and the
        /// data table read from it.
        /// </summary>
        protected readonly MergingObservableCollection<IRemCurveViewModel> m_visibleRemCurves = new MergingObservableCollection<IRemCurveViewModel>(false);
        /// <summary>
        /// Each ear's stored-curve collection from CreateVisibleCurves, index 0 left and 1 right;
        /// null when that ear shows none.
        /// </summary>
        protected readonly IObservableCollection<IRemCurveViewModel>[] m_visibleCurves = new IObservableCollection<IRemCurveViewModel>[2];
        /// <summary>
        /// Extra curves per ear from AddVisibleCurve; these collections are only emptied, never
        /// replaced, so they stay merged into m_visibleRemCurves.
        /// </summary>
        private readonly IObservableCollection<IRemCurveViewModel>[] m_addedCurves =
            { new ObservableCollection<IRemCurveViewModel>(), new ObservableCollection<IRemCurveViewModel>() };
        protected readonly IObservableCollection<IRemCurveViewModel> m_liveRemCurves = new ObservableCollection<IRemCurveViewModel>();
        protected readonly IObservableCollection<ITargetCurveViewModel> m_kemarCurves = new ObservableCollection<ITargetCurveViewModel>();
        protected readonly IObservableCollection<AudiogramCurveViewModel> m_audiogramCurves = new ObservableCollection<AudiogramCurveViewModel>();
        protected IObservableCollection<IRemCurveViewModel> m_mpoCurves;
        protected readonly IObservableCollection<RemLegendViewModel>[] m_legendViewModels = new IObservableCollection<RemLegendViewModel>[2];
        private BaseRemGraphViewModel m_leftGraphViewModel;
        private BaseRemGraphViewModel m_rightGraphViewModel;

        protected BaseRemTestViewModel(BaseRemViewModel remViewModel, TestId testId) : base(remViewModel, testId)
        {
            // New curves are named after the test id until CurveName is set.
            m_curveName = testId.ToString();
            m_visibleRemCurves.AddCollection(m_addedCurves[0]);
            m_visibleRemCurves.AddCollection(m_addedCurves[1]);
            // The overlay settings come from the module's REM settings, which the base constructor
            // makes reachable first. The first listed curve type becomes the initial one, e.g.
            // Output for REUR.
            SetOverlaySettings(SettingsOfTest(testId));
            m_testSettings.CurveTypes = CurveTypesOfTest(testId);
            m_testSettings.CurveType = m_testSettings.CurveTypes.FirstOrDefault();
            DeleteCurveCommand = new GenericCommand<IRemCurveViewModel>(DeleteCurve);
            ToggleCurveTypeCommand = new ManualCommand(ToggleCurveType);
            ShowDataTableCommand = new ManualCommand(() => RemDataTableViewModel.ShowDialog(CreateDataTableViewModel()));
        }

        #region Settings

        /// <summary>The settings object of a test, whose overlay interfaces the test shows.</summary>
        private object SettingsOfTest(TestId testId)
        {
            // Tests are grouped by their data set id; a test whose group isn't listed gets null,
            // which leaves every overlay setting null.
            switch (testId.ToDataSetId())
            {
                case TestId.REUR: return RemSettings.ReurSettings;
                // Within the REAR group, the REIG test gets its own settings and every other test
                // gets the REAR settings.
                case TestId.REAR: return testId == TestId.REIG ? RemSettings.ReigSettings : RemSettings.RearSettings;
                case TestId.REOR: return RemSettings.ReorSettings;
                case TestId.MPO: return RemSettings.MpoSettings;
                case TestId.RECD: return RemSettings.RecdSettings;
            }
            return null;
        }

        protected void SetOverlaySettings(object settings)
        {
            // Each cast yields null when the object doesn't implement that overlay interface, so
            // one settings object fills only the overlays it supports, and null clears them all.
            m_testSettings.TargetOverlaySettings = settings as IRemTargetOverlaySettings;
            m_testSettings.ThresholdOverlaySettings = settings as IRemThresholdOverlaySettings;
            m_testSettings.KemarOverlaySettings = settings as IRemKemarOverlaySettings;
            m_testSettings.ReurOverlaySettings = settings as IRemReurOverlaySettings;
            m_testSettings.MpoOverlaySettings = settings as IRemMpoOverlaySettings;
            m_testSettings.ShowPeaksAndValleysSettings = settings as IRemPeaksAndValleysSettings;
            m_testSettings.SpeechOGramOverlaySettings = settings as IRemSpeechOGramOverlaySettings;
            m_testSettings.HLOverlaySettings = settings as IRemHLOverlaySettings;
        }

        private static IList<RemCurveType> CurveTypesOfTest(TestId testId)
        {
            // Gain tests show gain only; REUR, REAR and REOR can toggle between output and gain,
            // output first; every other test shows output only.
            switch (testId)
            {
                case TestId.REUG:
                case TestId.REAG:
                case TestId.REIG:
                case TestId.REOG:
                    return new List<RemCurveType> { RemCurveType.Gain };
                case TestId.REUR:
                case TestId.REAR:
                case TestId.REOR:
                    return new List<RemCurveType> { RemCurveType.Output, RemCurveType.Gain };
            }
            return new List<RemCurveType> { RemCurveType.Output };
        }

        public virtual RemTestSettings TestSettings
        {
            get => m_testSettings;
            set
            {
                if (m_testSettings == value) return;
                // The old overlay objects are released before the swap so they stop triggering
                // updates. The new ones are subscribed only while active, because Activate
                // subscribes them otherwise.
                UnsubscribeOverlaySettings();
                m_testSettings = value;
                if (IsActive) SubscribeOverlaySettings();
                OnPropertyChanged(nameof(TestSettings));
                UpdateCurveType();
            }
        }

        /// <summary>
        /// One settings object often implements several overlay interfaces, so it is listed once;
        /// overlays the test lacks are null and are left out.
        /// </summary>
        private IEnumerable<INotifyPropertyChanged> OverlaySettings => new INotifyPropertyChanged[]
        {
            m_testSettings?.TargetOverlaySettings, m_testSettings?.ThresholdOverlaySettings, m_testSettings?.KemarOverlaySettings,
            m_testSettings?.ReurOverlaySettings, m_testSettings?.MpoOverlaySettings, m_testSettings?.ShowPeaksAndValleysSettings,
            m_testSettings?.SpeechOGramOverlaySettings, m_testSettings?.HLOverlaySettings
        }.Where(s => s != null).Distinct();

        private void SubscribeOverlaySettings()
        {
            foreach (var settings in OverlaySettings)
            {
                // Removing before adding keeps a single handler when this runs again while already
                // subscribed.
                settings.PropertyChanged -= OnOverlaySettingsChanged;
                settings.PropertyChanged += OnOverlaySettingsChanged;
            }
        }

        private void UnsubscribeOverlaySettings()
        {
            foreach (var settings in OverlaySettings) settings.PropertyChanged -= OnOverlaySettingsChanged;
        }

        /// <summary>
        /// Any overlay change rebuilds the curves at once when the test is active, and otherwise
        /// marks them stale.
        /// </summary>
        protected virtual void OnOverlaySettingsChanged(object sender, PropertyChangedEventArgs args) => Update(true);

        public FittingSettings FittingSettings => m_remViewModel.FittingSettings;

        public FittingPrescriptionType FittingPrescriptionType => m_remViewModel.FittingPrescriptionType;

        public AudiometryDataSet AudDataSet => m_remViewModel.AudDataSet;

        public InterpolationMethod InterpolationMethod => GeneralRemSettings.InterpolationMethod;

        public virtual bool TargetsSupported => false;

        #endregion

        #region Curve type

        public virtual RemCurveType CurveType
        {
            get => m_testSettings?.CurveType ?? RemCurveType.Undefined;
            set
            {
                // Without test settings the curve type reads as Undefined and can't be set; an
                // unchanged value does nothing.
                if (m_testSettings == null || value == m_testSettings.CurveType) return;
                m_testSettings.CurveType = value;
                UpdateCurveType();
            }
        }

        public virtual ICommand ToggleCurveTypeCommand { get; }

        private void ToggleCurveType()
        {
            var types = m_testSettings?.CurveTypes;
            // Steps to the next type in the list and wraps around: with Output and Gain, Output
            // (index 0) gives Gain, and Gain (index 1) gives (1 + 1) % 2 = 0, Output. A type not
            // in the list gives index 0, and fewer than two types leave it unchanged.
            if (types == null || types.Count < 2) return;
            CurveType = types[(types.IndexOf(CurveType) + 1) % types.Count];
        }

        protected virtual void UpdateCurveType()
        {
            OnPropertyChanged(nameof(CurveType));
            // The graphs switch their axis units and the ReXr live curves switch in place; the
            // stored curves are dropped and, if the test is active, rebuilt for the new type.
            foreach (var graphVm in m_remGraphViewModel) graphVm.CurveTypeUnits = CurveType;
            foreach (var curveVm in m_liveRemCurves.OfType<ReXrCurveViewModel>()) curveVm.CurveType = CurveType;
            DestroyVisibleCurves(true);
        }

        public virtual bool IsHlMode
        {
            get => m_isHlMode;
            set => SetProperty(value, ref m_isHlMode);
        }

        #endregion

        #region Curves

        public IObservableCollection<IRemCurveViewModel> VisibleRemCurves => m_visibleRemCurves;

        public IObservableCollection<IRemCurveViewModel> LiveRemCurves => m_liveRemCurves;

        public virtual IObservableCollection<ITargetCurveViewModel> Targets => null;

        public IObservableCollection<AudiogramCurveViewModel> Audiograms => m_audiogramCurves;

        public IObservableCollection<IRemCurveViewModel> MpoCurves => m_mpoCurves;

        public ICommand DeleteCurveCommand { get; }

        /// <summary>The name new curves of the test get.</summary>
        public string CurveName
        {
            get => m_curveName;
            set => m_curveName = value;
        }

        public ICommand ShowDataTableCommand { get; }

        /// <summary>
        /// The module's session is indexed by ear; null when there is no session.
        /// </summary>
        protected ISession GetSession(Earside earside) => m_remViewModel.Session?[earside.Index()];

        /// <summary>The stored curves of an ear; null when the ear shows none.</summary>
        protected virtual IObservableCollection<IRemCurveViewModel> CreateVisibleCurves(Earside earside) => null;

        protected void UpdateVisibleCurves() => UpdateVisibleCurves(Earside.Both);

        /// <summary>Removes the shown curves of an ear (of both for Both).</summary>
        protected void ClearVisibleCurves(Earside earside)
        {
            for (int side = 0; side < 2; side++)
            {
                if (!earside.Includes(side)) continue;
                if (m_visibleCurves[side] != null)
                {
                    // The collection leaves the merged collection before its curves are disposed,
                    // so the graphs and legends drop them first.
                    m_visibleRemCurves.RemoveCollection(m_visibleCurves[side]);
                    foreach (var curveVm in m_visibleCurves[side]) curveVm?.Dispose();
                    m_visibleCurves[side] = null;
                }
                // Added curves are disposed and emptied, while their collection stays merged for
                // later additions.
                foreach (var curveVm in m_addedCurves[side]) curveVm?.Dispose();
                m_addedCurves[side].Clear();
            }
        }

        /// <summary>Shows one more curve on an ear's graph, beside those of its data set.</summary>
        protected void AddVisibleCurve(Earside earside, IRemCurveViewModel curveVm)
        {
            // A null curve is ignored; a curve is coloured before it is added, so it never shows
            // uncoloured.
            if (curveVm == null) return;
            SetCurveColor(curveVm);
            m_addedCurves[earside.Index()].Add(curveVm);
        }

        /// <summary>Builds the stored curves of an ear (of both for Both) again; false when it shows none.</summary>
        protected virtual bool UpdateVisibleCurves(Earside earside)
        {
            // For both ears the non-short-circuit | builds the right ear even when the left shows
            // none; the result is true if either ear shows curves.
            if (earside.IsDualSide())
                return UpdateVisibleCurves(Earside.Left) | UpdateVisibleCurves(Earside.Right);
            int side = earside.Index();
            // An ear index outside 0..1 builds nothing.
            if (side < 0 || side > 1) return false;
            // The ear's old curves are removed and disposed first, so a rebuild never doubles
            // them.
            ClearVisibleCurves(earside);
            m_visibleCurves[side] = CreateVisibleCurves(earside);
            if (m_visibleCurves[side] == null) return false;
            foreach (var curveVm in m_visibleCurves[side]) SetCurveColor(curveVm);
            m_visibleRemCurves.AddCollection(m_visibleCurves[side]);
            return true;
        }

        protected void UpdateAllCurves()
        {
            // Marks the curves fresh, then rebuilds both ears' stored curves and the audiograms.
            m_dataNeedsUpdate = false;
            UpdateVisibleCurves(Earside.Left);
            UpdateVisibleCurves(Earside.Right);
            UpdateAudiometryCurves(Earside.Both);
        }

        /// <summary>Drops the stored curves; they are built again now when <paramref name="rebuild"/>, else on the next update.</summary>
        protected void DestroyVisibleCurves(bool rebuild)
        {
            ClearVisibleCurves(Earside.Both);
            m_dataNeedsUpdate = true;
            // Rebuilding needs an active test; otherwise the stale flag waits for the next
            // activation or update.
            if (rebuild && IsActive) UpdateAllCurves();
        }

        private void SetCurveColor(IRemCurveViewModel curveVm)
        {
            // A curve whose stored data carries a colour keeps it; others take the subclass
            // colour, or else the next colour from the pool.
            if (curveVm == null || curveVm.BaseRemCurveData?.Color != null) return;
            curveVm.Color = GetCurveColor(curveVm) ?? m_colorPool.Next();
        }

        /// <summary>The colour a curve is drawn in; null for one from the colour pool.</summary>
        protected virtual Color? GetCurveColor(IRemCurveViewModel curveVm) => null;

        protected void ClearLiveCurves()
        {
            // Disposes the curves over a copy of the list, then empties it.
            foreach (var curveVm in m_liveRemCurves.ToList()) curveVm?.Dispose();
            m_liveRemCurves.Clear();
        }

        /// <summary>Makes the live curves of the ears being measured.</summary>
        protected virtual void OnUpdateLiveCurves()
        {
        }

        /// <summary>The client's audiograms of an ear (or both) shown on the graphs in HL.</summary>
        protected void UpdateAudiometryCurves(Earside earside)
        {
            // The old audiograms of the given ears are removed first, so with no audiometry data
            // set they are simply gone.
            foreach (var old in m_audiogramCurves.Where(a => earside.Includes(a.AudiometryCurveData.Earside)).ToList())
                m_audiogramCurves.Remove(old);
            var dataSet = AudDataSet;
            if (dataSet == null) return;
            for (int side = 0; side < 2; side++)
            {
                var ear = side.ToEarside();
                if (!earside.Includes(ear)) continue;
                var audiogram = dataSet.GetCommonAudiogram(ear);
                // Each ear that has a common audiogram gets one audiogram curve, which can't be
                // hidden.
                if (audiogram != null) m_audiogramCurves.Add(new AudiogramCurveViewModel(audiogram, m_remViewModel.AudSettings) { CanHide = false });
            }
        }

        /// <summary>
        /// Curves can't be deleted while measuring, nor can curves without stored data.
        /// </summary>
        protected virtual bool CanDeleteCurve(IRemCurveViewModel curveVm) => !IsRunning && curveVm?.BaseRemCurveData != null;

        protected virtual void DeleteCurve(IRemCurveViewModel curveVm)
        {
        }

        /// <summary>Removes the curve's data from the data set of its ear, after asking when <paramref name="ask"/>.</summary>
        protected void DeleteCurve<TDataSet, TCurve>(IRemCurveViewModel curveVm, bool ask = false)
            where TDataSet : BaseRemDataSet<TCurve> where TCurve : BaseRemCurveData
        {
            // Only curves whose data matches the data set's curve type are deleted. The data set
            // is the first one in the ear's session that holds the curve, and nothing happens if
            // none does.
            if (!(curveVm.BaseRemCurveData is TCurve curveData)) return;
            var dataSet = GetSession(curveVm.Earside)?.OfType<TDataSet>().FirstOrDefault(d => d.Contains(curveData));
            if (dataSet == null) return;
            // When asking, any answer but Yes keeps the curve.
            if (ask && SuiteProps.MessageBox(Common.Localization.Properties.Resources.Delete + "?", System.Windows.MessageBoxButton.YesNo) != System.Windows.MessageBoxResult.Yes) return;
            dataSet.Remove(curveData);
            // Only the deleted curve's ear is rebuilt.
            UpdateVisibleCurves(curveVm.Earside);
        }

        /// <summary>The speech intelligibility index of measured speech (third-octave SPL) for the client's audiogram of an ear.</summary>
        protected double? CalculateSII(ProbePoint[] points, Earside earside)
        {
            var audiogram = AudDataSet?.GetCommonAudiogram(earside);
            // Null when the ear has no audiogram or there are no measured points.
            return audiogram == null || points == null ? null : REMSIICalculator.CalculateSII(audiogram, points);
        }

        /// <summary>Stores the measuring conditions (signal, level, output) with a curve.</summary>
        protected virtual void SetCurveDataConditions(BaseRemCurveData curveData, Earside earside)
        {
            // Existing conditions are kept and overwritten field by field. The level stored is the
            // set level, not the measured one, and the coupler flag is the module's value at the
            // time of saving.
            curveData.Conditions ??= new RemCurveConditions();
            curveData.Conditions.SignalType = SignalType;
            curveData.Conditions.SignalLevel = m_level;
            curveData.Conditions.InCoupler = m_remViewModel.UseCoupler;
        }

        #endregion

        #region Graphs and legends

        public BaseRemGraphViewModel LeftGraphViewModel
        {
            get => m_leftGraphViewModel;
            private set => SetProperty(value, ref m_leftGraphViewModel);
        }

        public BaseRemGraphViewModel RightGraphViewModel
        {
            get => m_rightGraphViewModel;
            private set => SetProperty(value, ref m_rightGraphViewModel);
        }

        /// <summary>
        /// Each graph starts in the units of the current curve type and at the measurement's upper
        /// frequency; the test is passed as data editor only if it implements IRemDataEdit,
        /// otherwise null.
        /// </summary>
        protected virtual BaseRemGraphViewModel CreateRemGraphViewModel(Earside earside) =>
            new RemGraphViewModel(earside, this, EarsideController, this as IRemDataEdit, RemSettings, m_remViewModel.AudSettings)
            {
                CurveTypeUnits = CurveType,
                MaxFrequency = MeasurementSettings.MaxFrequency
            };

        protected virtual void CreateGraphViewModels()
        {
            // The list is emptied so that curve type changes reach only the current two graphs.
            m_remGraphViewModel.Clear();
            LeftGraphViewModel = CreateRemGraphViewModel(Earside.Left);
            RightGraphViewModel = CreateRemGraphViewModel(Earside.Right);
            m_remGraphViewModel.Add(LeftGraphViewModel);
            m_remGraphViewModel.Add(RightGraphViewModel);
        }

        protected virtual RemLegendViewModel CreateLegendViewModel(IRemCurveViewModel curve) => new RemLegendViewModel(curve, DeleteCurveCommand);

        protected virtual void CreateLegendViewModels()
        {
            for (int side = 0; side < 2; side++)
            {
                var earside = side.ToEarside();
                // Each ear's legend is a view of the merged curves, filtered to that ear and
                // turned into legend entries that carry the delete command.
                m_legendViewModels[side] = new ConverterObservableCollection<IRemCurveViewModel, RemLegendViewModel>(
                    new FilteredObservableCollection<IRemCurveViewModel>(m_visibleRemCurves, c => c.Earside == earside), CreateLegendViewModel);
            }
        }

        /// <summary>Makes the legend entries of an ear (of both for Both) anew.</summary>
        protected void UpdateLegend(Earside earside)
        {
            // Only legend collections of the converter kind built by CreateLegendViewModels are
            // refreshed; a collection of any other kind is skipped.
            for (int side = 0; side < 2; side++)
                if (earside.Includes(side))
                    (m_legendViewModels[side] as ConverterObservableCollection<IRemCurveViewModel, RemLegendViewModel>)?.Update();
        }

        public virtual IObservableCollection<RemLegendViewModel> RemLeftGraphLegendViewModels => m_legendViewModels[0];

        public virtual IObservableCollection<RemLegendViewModel> RemRightGraphLegendViewModels => m_legendViewModels[1];

        protected virtual RemDataTableViewModel CreateDataTableViewModel() =>
            new RemDataTableViewModel(TestId, m_visibleRemCurves, Targets, m_audiogramCurves, null);

        #endregion

        #region Life cycle

        /// <summary>Builds the graphs and legends once, when the test is first shown.</summary>
        protected virtual void Construct()
        {
            if (m_isConstructed) return;
            m_isConstructed = true;
            CreateGraphViewModels();
            CreateLegendViewModels();
        }

        public override void Activate(bool resetTest = true)
        {
            if (IsActive) return;
            // Graphs and legends must exist before the base activation and the curve rebuild
            // below. After the base has handed the core's test signal to the side panel, the
            // test's signal type is applied to it unless that type is None.
            Construct();
            base.Activate(resetTest);
            if (TestSignal != null && SignalType != SignalType.None) TestSignal.SignalType = SignalType;
            SubscribeOverlaySettings();
            // Overlay changes are followed from here on, and the stored curves and audiograms are
            // rebuilt whatever the stale flag says.
            UpdateAllCurves();
        }

        public override void Deactivate(bool resetTest = true)
        {
            // The base stops a running test without saving, which clears the live curves through
            // OnStopped; they are cleared again for the case where nothing was running.
            base.Deactivate(resetTest);
            UnsubscribeOverlaySettings();
            ClearLiveCurves();
        }

        /// <summary>Builds the curves again; <paramref name="all"/> also the targets.</summary>
        public virtual void Update(bool all = false)
        {
            // An inactive test only marks its curves stale; Activate rebuilds them later.
            if (IsActive) UpdateAllCurves();
            else m_dataNeedsUpdate = true;
        }

        public override void OnDataUpdated()
        {
            base.OnDataUpdated();
            Update();
        }

        protected override void OnStarted(bool autoStop)
        {
            base.OnStarted(autoStop);
            // Old live curves go before the subclass makes those of the ears now being measured.
            ClearLiveCurves();
            OnUpdateLiveCurves();
        }

        /// <summary>Saves each measured ear's data and shows its curves again.</summary>
        protected override void OnStopped(bool saveData)
        {
            // Live curves are always removed; without saving, the stored curves stay as they were.
            ClearLiveCurves();
            if (!saveData) return;
            for (int side = 0; side < 2; side++)
            {
                var earside = side.ToEarside();
                // The base clears its running flag before this call, so the ears checked are those
                // a start measures: both in dual plot unless the test is single-ear, otherwise the
                // selected ear. An ear is rebuilt only when it has a result and Save reports
                // success.
                if (IsEarsideEnabled(earside) && CanSave(earside) && Save(earside))
                    UpdateVisibleCurves(earside);
            }
        }

        /// <summary>
        /// An ear can be saved only when the core holds a result for it.
        /// </summary>
        protected virtual bool CanSave(Earside earside) => RemCore?.GetResult(earside) != null;

        /// <summary>
        /// Passes the result's points, or null when there is no result; the points overload saves
        /// nothing unless a subclass overrides it.
        /// </summary>
        protected virtual bool Save(Earside earside) => Save(earside, RemCore?.GetResult(earside)?.Points);

        protected virtual bool Save(Earside earside, ProbePoint[] points) => false;

        protected virtual bool Save(Earside earside, RemCurveData curveData) => false;

        #endregion
    }
}
