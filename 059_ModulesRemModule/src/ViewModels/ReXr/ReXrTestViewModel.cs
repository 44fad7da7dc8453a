/*
 * Drives a real-ear test for up to two ears and keeps one in-progress curve per side in
 * m_remCurveData, with slot 0 for left and slot 1 for right through Earside.Index and ToEarside.
 * OnCreateCurveData fills the slots of enabled sides, core immediate-data events keep writing
 * points into them, and OnUpdateLiveCurves builds live output views over the same objects, plus
 * input views when needed. Save moves a finished curve into the side's session data set, adds SII
 * or target data depending on TestId, and then empties the slot. OnStopped disposes the live views
 * and nulls both slots. CreateVisibleCurves builds the stored-curve lists and can merge in a REUR
 * reference.
 */
using System.Linq;
using System.Windows;
using Common.Interfaces.Data;
using Common.Interfaces.Core;
using Common.Interfaces.Core.Common;
using Common.Interfaces.Core.RemHit;
using Common.Interfaces.Enums;
using Common.Interfaces.Setup;
using Common.Interfaces.Targets;
using Common.Data.Common;
using Common.Data.Rem.Common;
using Common.Data.Rem.ReXr;
using Common.SelviTixUiElements.Module.ViewModels.Rem;
using Common.SelviTixUiElements.Module.ViewModels.Common;
using Seldavex.MvvmTools.Collections;
using Seldavex.MvvmTools.Collections.Interfaces;
using Seldavex.MvvmTools.Commands;
using Seldavex.MvvmTools.Converters;
using Seldavex.MvvmTools.Helpers.Implementations;
using Modules.RemModule.ViewModels.RemCommon;
using Modules.RemModule.Views.ReXr;

namespace Modules.RemModule.ViewModels.ReXr
{
    public class ReXrTestViewModel : BaseRemTargetTestViewModel, IRemDataViewModel, ITargetCalculatorControl, IRemTest
    {
        /// <summary>
        /// Created on the first read of RemSignalsViewModel while TestId is REUR or REUG, and
        /// reused after that; it is bound to RemSettings.SignalReurSettings.
        /// </summary>
        protected RemSignalsViewModel m_reurSignalsViewModel;

        /// <summary>
        /// Slot 0 is the left ear and slot 1 the right; the Left/RightRemDataCurve properties and
        /// the data handlers share these slots. A null slot means no measurement is in progress for
        /// that side, so incoming points for it are dropped.
        /// </summary>
        protected readonly RemCurveData[] m_remCurveData = new RemCurveData[2];
        /// <summary>
        /// Live curve views per side, created once in OnUpdateLiveCurves and disposed and cleared
        /// in OnStopped; the input array holds the input curve that is shown only in gain mode.
        /// </summary>
        protected readonly ReXrCurveViewModel[] m_outputCurveViewModel = new ReXrCurveViewModel[2];
        protected readonly ReXrCurveViewModel[] m_inputCurveViewModel = new ReXrCurveViewModel[2];

        public ReXrTestViewModel(BaseRemViewModel remViewModel, TestId testId = default(TestId)) : base(remViewModel, testId)
        {
        }

        /// <summary>
        /// The check uses the data-set id from ToDataSetId, not TestId itself, and offers targets
        /// for every id except REUR, REOR and RECD.
        /// </summary>
        public override bool TargetsSupported
        {
            get
            {
                var id = TestId.ToDataSetId();
                return !(id == TestId.REUR || id == TestId.REOR || id == TestId.RECD);
            }
        }

        /// <summary>
        /// REUR and REUG use their own signals view model, and every other test falls back to the
        /// base one; this check uses TestId directly, not its data-set id.
        /// </summary>
        public override RemSignalsViewModel RemSignalsViewModel
        {
            get
            {
                TestId id = TestId;
                if (id != TestId.REUR && id != TestId.REUG)
                    return base.RemSignalsViewModel;

                return m_reurSignalsViewModel ?? (m_reurSignalsViewModel = CreateReurSignalsViewModel());
            }
        }

        public override void Activate(bool loadDefaults = true)
        {
            base.Activate(loadDefaults);
            // Raises a change notification for "SignalsViewModel" once base activation has
            // finished, so bindings on that name refresh.
            OnPropertyChanged("SignalsViewModel");
        }
        
        private RemSignalsViewModel CreateReurSignalsViewModel()
        {
            // Seeds Dynamic and Pulse only when the list is empty, so signals already chosen are
            // kept; the list in RemSettings is changed in place.
            if (RemSettings.SignalReurSettings.Signals.Count == 0)
            {
                RemSettings.SignalReurSettings.Signals.Add(SignalType.Dynamic);
                RemSettings.SignalReurSettings.Signals.Add(SignalType.Pulse);
            }
            // The setup command opens the REUR signal settings through the parent RemViewModel.
            return new RemSignalsViewModel(ModuleController, RemSettings.SignalReurSettings, PlaylistManager, 
                new Command(() => RemViewModel.ShowSetup(RemSettings.SignalReurSettings))); 
        }

        protected override void SubscribeDataEvents()
        {
            RemCore.OnImmediateData += OnImmediateDataAvailable;
            RemCore.OnStableData += OnStableDataAvailable;
        }

        /// <summary>
        /// Removes the same two handlers that SubscribeDataEvents adds; if they stayed attached
        /// they would keep writing into the curve slots.
        /// </summary>
        protected override void UnsubscribeDataEvents()
        {
            RemCore.OnImmediateData -= OnImmediateDataAvailable;
            RemCore.OnStableData -= OnStableDataAvailable;
        }

        /// <summary>
        /// Writes the latest probe points into the in-progress curve of that side. If the side has
        /// no curve, for example because it is disabled or was already saved, the null-conditional
        /// call discards the points.
        /// </summary>
        private void OnImmediateDataAvailable(Earside earside, ProbePoint[] points)
        {
            int side = earside.Index();
            m_remCurveData[side]?.SetPoints(points);
        }

        /// <summary>
        /// Stable data only advances auto-stop progress, and only after the level regulator reports
        /// the level reached; the points themselves are not used here.
        /// </summary>
        private void OnStableDataAvailable(Earside earside, ProbePoint[] points)
        {
            if(IsAutoStop && LevelRegulator.State == RegulationState.LevelReached)
                UpdateProgress();
        }

        /// <summary>
        /// Deletes a stored curve only when it is non-null and CanDeleteCurve allows it; the
        /// generic call works on ReXrDataSet and RemCurveData.
        /// </summary>
        protected override void DeleteCurve(IRemCurveViewModel remCurveViewModel)
        {
            if (remCurveViewModel != null && CanDeleteCurve(remCurveViewModel))
                DeleteCurve<ReXrDataSet, RemCurveData>(remCurveViewModel, true);
        }

        /// <summary>
        /// When a start succeeds in auto-stop mode with a calibrated signal, no open-fit
        /// calibration running and Shift held down, the current Level is stored in m_autoTestLevel.
        /// </summary>
        public override bool Start(Earside earside, bool autoStop = true)
        {
            bool started = base.Start(earside, autoStop);
            if(started && IsAutoStop && IsSignalCalibrated && !OpenFitControl.IsCalibrating && KeyboardHelper.IsShiftDown)
                m_autoTestLevel = Level;
            return started;
        }
        /// <summary>
        /// After the base stop handling, both sides' live views are disposed and nulled so the next
        /// run builds fresh ones. Both curve slots are then cleared through their property setters
        /// so bindings are notified.
        /// </summary>
        protected override void OnStopped(bool saveData)
        {
            base.OnStopped(saveData);
   
            for (int side = 0; side < 2; ++side)
            {
                m_outputCurveViewModel[side]?.Dispose();
                m_inputCurveViewModel[side]?.Dispose();
                m_outputCurveViewModel[side] = null;
                m_inputCurveViewModel[side] = null;
            }

            LeftRemDataCurve = null;
            RightRemDataCurve = null;
        }

        /// <summary>
        /// Creates a fresh curve only for enabled sides; a disabled side keeps whatever its slot
        /// already held.
        /// </summary>
        protected override void OnCreateCurveData()
        {
            for (int i = 0; i < 2; ++i)
            {
                if(IsEarsideEnabled(i))
                    SetRemCurveData(i,CreateRemCurveData(i.ToEarside()));
            }
        }

        /// <summary>
        /// Overridable factory; SetCurveDataConditions fills in the conditions for the given side
        /// before the curve is returned.
        /// </summary>
        protected virtual RemCurveData CreateRemCurveData(Earside earside)
        {
            var data = new RemCurveData();
            SetCurveDataConditions(data, earside);
            return data;
        }

        /// <summary>
        /// Any earside other than Left goes to the right slot.
        /// </summary>
        protected void SetRemCurveData(Earside earside, RemCurveData curveData)
        {
            switch (earside)
            {
                case Earside.Left: LeftRemDataCurve = curveData; break;
                default: RightRemDataCurve = curveData; break;
            }
        }

        /// <summary>
        /// Integer overload for loops over 0 and 1; the index is mapped to an Earside first.
        /// </summary>
        protected void SetRemCurveData(int side, RemCurveData curve)
        {
            SetRemCurveData(side.ToEarside(), curve);
        }

        /// <summary>
        /// Both properties pass the shared array slot by ref to SetProperty, so a write here
        /// changes what the data handlers see.
        /// </summary>
        public virtual RemCurveData LeftRemDataCurve
        {
            get { return m_remCurveData[0]; }
            set { SetProperty(value, ref m_remCurveData[0]); }
        }

        public virtual RemCurveData RightRemDataCurve 
        {
            get { return m_remCurveData[1]; }
            set { SetProperty(value, ref m_remCurveData[1]); }
        }

        /// <summary>
        /// Looks up the data set for the current data-set id in the side's session and creates and
        /// adds an empty one when it is missing, so the result is null only when the side has no
        /// session. A matching entry that is not a ReXrDataSet fails the pattern and also leads to
        /// a new set being added.
        /// </summary>
        protected virtual ReXrDataSet GetDataSet(Earside earside)
        {
            var session = GetSession(earside);
            if (session == null)
                return null;
            
            if (!(session.FirstOrDefault(n => n.TestId == TestId.ToDataSetId()) is ReXrDataSet dataSet))
            {
                dataSet = new ReXrDataSet(TestId.ToDataSetId());
                session.Add(dataSet, false);
            }
            return dataSet;
        }

        /// <summary>
        /// Clears the stored curves of the given test, or of the current one when testId is null,
        /// on both sides; the lookup by data-set id never creates a set. The color pool is reset,
        /// and curves are redrawn only while the test is active.
        /// </summary>
        internal void ClearData(TestId? testId)
        {
            (m_remViewModel.LeftSession?.FirstOrDefault(n => n.TestId == (testId ?? TestId).ToDataSetId()) as ReXrDataSet)?.Clear();
            (m_remViewModel.RightSession?.FirstOrDefault(n => n.TestId == (testId ?? TestId).ToDataSetId()) as ReXrDataSet)?.Clear();

            m_colorPool.Reset();
            if (IsActive)
                UpdateAllCurves();
        }
        public override void ClearData()
        {
            ClearData(null);
        }

        /// <summary>
        /// While running, puts the new level into the conditions of every live curve that has data
        /// and conditions, so a curve saved later carries the level in effect; base handling runs
        /// afterwards.
        /// </summary>
        protected override void OnLevelChanged(int level)
        {
            if (IsRunning)
            {
                foreach (IRemCurveViewModel curve in LiveRemCurves)
                    if (curve.BaseRemCurveData?.Conditions != null)
                        curve.BaseRemCurveData.Conditions.SignalLevel = level;
            }
            base.OnLevelChanged(level);
        }

        /// <summary>
        /// Converts probe points to frequency/gain pairs and passes them to the target calculator
        /// as REUG. A null array is passed on as null, and nothing happens when there is no
        /// calculator.
        /// </summary>
        private void CopyReugToTargetCalculator(Earside earside, ProbePoint[] points)
        {
            var calculator = RemViewModel.TargetCalculator;
            calculator?.SetReug(earside, points?.Select(n => new GainPoint(n.Frequency, n.Gain)).ToList(), PredictionType.Undefined);
        }

        /// <summary>
        /// Attaches a target record built from the calculator's prescription type and this side's
        /// targets keyed by input level. Targets stays null when there are no targets or every
        /// level produced null points. ToDictionary throws if two targets share an input level.
        /// </summary>
        private void AddTargetData(Earside earside, RemCurveData curveData, FittingCurveType curveType = FittingCurveType.REIG)
        {
            var calculator = RemViewModel.TargetCalculator;
            if (calculator == null)
                return;
            var targetData = new RemTargetData();
            targetData.PrescriptionType = calculator.FittingType;
            targetData.FittingType = curveType;
            var targets = m_targets[earside.Index()];
            var targetPoints = targets?.ToDictionary(t => t.InputLevel, t => t.MakePoints());
            targetData.Targets = targetPoints == null || !targetPoints.Any(t => t.Value != null) ? null : targetPoints;
            curveData.TargetData = targetData;
        }

        /// <summary>
        /// Stores a finished curve in the side's data set and stamps the session group with the
        /// core's last stop time. For REUR/REUG the set is emptied first, so each side keeps a
        /// single curve, and the points reach the calculator before SII is computed. SII is set
        /// only for REUR, REUG, REAR and REAG. A null curve or a missing session returns false.
        /// </summary>
        protected override bool Save(Earside earside, RemCurveData curveData)
        {
            if (curveData == null)
                return false;

            var dataSet = GetDataSet(earside);
            if (dataSet == null)
                return false;

            switch (TestId)
            {
                case TestId.REUR:
                case TestId.REUG:
                    // Add to calculator before SII calc.
                    dataSet.Clear();
                    CopyReugToTargetCalculator(earside, curveData.Points);
                    break;
            }
            switch (TestId)
            {
                case TestId.REUR:
                case TestId.REUG:
                case TestId.REAR:
                case TestId.REAG:
                    curveData.SII = CalculateSII(curveData.Points, earside);
                    break;
            }
            dataSet.Add(curveData);
            GetSession(earside).Group = RemCore.LastStopTime;
            return true; 
        }

        /// <summary>
        /// Completes the side's in-progress curve with the final points, adds target data for REIG
        /// and saves it. The slot is emptied whether or not the save succeeds, so later immediate
        /// data for that side is ignored; null points or an empty slot return false and leave the
        /// slot untouched.
        /// </summary>
        protected override bool Save(Earside earside, ProbePoint[] points)
        {
            if (points == null)
                return false;
            int side = earside.Index();
            var curveData = m_remCurveData[side];
            if (curveData == null)
                return false;
            curveData.Points = points;

            switch (TestId)
            {
                case TestId.REIG:
                    AddTargetData(earside, curveData);
                    break;
            }
            
            bool saved = Save(earside, curveData);
            m_remCurveData[side] = null;
            return saved;
        }

        /// <summary>
        /// Reads the REIG setting for REIG and the REOR setting for both REOR and REOG; every other
        /// test returns false.
        /// </summary>
        protected bool ShowReur
        {
            get
            {
                switch (TestId)
                {
                    case TestId.REIG: return RemSettings.ReigSettings.ShowReur;
                    case TestId.REOR:
                    case TestId.REOG: return RemSettings.ReorSettings.ShowReur;
                }
                return false;
            }
        }

        /// <summary>
        /// Builds the merged list of stored curve views for one side. When REUR is shown or
        /// required, the first REUR curve in the session becomes the side's reference in
        /// m_reurCurve. If it is shown, the REUR curves are also listed and named as gain or
        /// response according to the curve type. Null is returned when REUR is required but absent;
        /// otherwise the test's own data set, created if needed, is added last.
        /// </summary>
        protected override IObservableCollection<IRemCurveViewModel> CreateVisibleCurves(Earside earside)
        {
            int side = earside.Index();
            var newCollection = new MergingObservableCollection<IRemCurveViewModel>(false);
            if (ShowReur || m_requireReur)
            {
                var reur = GetSession(earside)?.FirstOrDefault(n => n.TestId == TestId.REUR) as ReXrDataSet;
                if (reur != null)
                {
                    m_reurCurve[side] = reur.FirstOrDefault();
                    if (ShowReur)
                    {
                        newCollection.AddCollection(new ConverterObservableCollection<RemCurveData, IRemCurveViewModel>(reur.Data, curveData => 
                            CreateRemCurveViewModel(curveData, earside, TestSettings.CurveType.ToREUG(), (TestSettings.CurveType.ToREUG().IsGain() ? TestId.REUG : TestId.REUR).Convert("short")), true));
                    }
                }
            }
            else
                m_reurCurve[side] = null;

            if (m_requireReur && m_reurCurve[side] == null)
                return null;

            var dataSet = GetDataSet(earside);
            newCollection.AddCollection(new ConverterObservableCollection<RemCurveData, IRemCurveViewModel>(
                dataSet?.Data,
                curveData => CreateRemCurveViewModel(curveData, m_remViewModel.Session[side].Earside, CurveType), true));
            
            return newCollection;
        }

        /// <summary>
        /// Every view gets the side's current REUR reference curve, which may be null, and uses
        /// m_curveName when no name is given.
        /// </summary>
        protected virtual ReXrCurveViewModel CreateRemCurveViewModel(RemCurveData curveData, Earside earside, RemCurveType curveType, string name = null)
        {
            return new ReXrCurveViewModel(curveData, curveType, earside, name ?? m_curveName, 
                InterpolationMethod, GeneralRemSettings.SmoothIndex, m_reurCurve[earside.Index()])
            { TestId = TestId };
        }

        /// <summary>
        /// Only while running: creates each enabled side's live views once and adds them to
        /// LiveRemCurves, and both views wrap the same in-progress curve. The input view is created
        /// only in gain mode with the reference setting on. Later calls only update its IsShown and
        /// the output's curve type, so switching modes adds no duplicates.
        /// </summary>
        protected override void OnUpdateLiveCurves()
        {
            if (!m_isRunning)
                return;

            bool showRef = GeneralRemSettings.ShowReferenceCurve;
            for (int i = 0; i < 2; ++i)
            {
                if (!IsEarsideEnabled(i))
                    continue;

                var earside = i.ToEarside();
                if (m_outputCurveViewModel[i] == null)
                {
                    m_outputCurveViewModel[i] = CreateRemCurveViewModel(m_remCurveData[i], earside, CurveType);
                    LiveRemCurves.Add(m_outputCurveViewModel[i]);
                }
                if (CurveType == RemCurveType.Gain && m_inputCurveViewModel[i] == null & showRef)
                {
                    m_inputCurveViewModel[i] = CreateRemCurveViewModel(m_remCurveData[i], earside, RemCurveType.Input);
                    LiveRemCurves.Add(m_inputCurveViewModel[i]);
                }
                var inputCurve = m_inputCurveViewModel[i];
                if (inputCurve != null)
                    inputCurve.IsShown = showRef && CurveType == RemCurveType.Gain;
                var outputCurve = m_outputCurveViewModel[i];
                if (outputCurve != null)
                    outputCurve.CurveType = CurveType;
            }
        }

        /// <summary>
        /// Each call creates a new ReXrView bound to this instance.
        /// </summary>
        protected override FrameworkElement GenerateView()
        {
            return new ReXrView(this);
        }
    }
}
