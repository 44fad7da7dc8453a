/*
 * Runs RECD ear and coupler measurements through RemCore, keeps the results as one curve per ear
 * in the Rem sessions, lets the user predict or hand-edit the RECD curve, and stores coupler
 * calibration in a JSON file. Activate configures RemCore, subscribes to its data events, keeps a
 * copy of the last earlier-session curve per ear as an "old" curve, and applies any stored
 * calibration. StartRecd sets the ear or coupler run flag and starts the test. Stop saves the
 * captured points through the typed Save, and UpdateVisibleCurves rebuilds the graph from current
 * or old data. Deactivate saves any running measurement, removes the event handlers and restores
 * the microphone and output settings that Activate changed.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using Modules.BaseModule.ViewModels.Common;
using Modules.RemModule.ViewModels.RemCommon;
using Modules.RemModule.Views.Recd;
using Modules.RemModule.Views.Recd.Sidepanels;
using Common.Config.TestSettings.Rem;
using Common.Config.TestSettings.Rem.Common;
using Common.Config.TestSettings.Rem.Recd;
using Common.Data.Common;
using Common.Data.Helpers;
using Common.Data.Rem.Common;
using Common.Data.Rem.Recd;
using Common.Icons;
using Common.Interfaces.Core.Common;
using Common.Interfaces.Core.RemHit;
using Common.Interfaces.Data;
using Common.Interfaces.Enums;
using Common.Interfaces.Hardware;
using Common.Interfaces.ModuleInterface;
using Common.Interfaces.Setup;
using Common.Interfaces.Targets;
using Common.Localization.Properties;
using Common.SelviTixUiElements.Module.ViewModels.Rem;
using Common.SettingsUi;
using Common.SuiteTools;
using Seldavex.MvvmTools.Commands;
using Seldavex.MvvmTools.Converters;
using Seldavex.MvvmTools.Helpers.Implementations;
using Seldavex.MvvmTools.Interfaces;
using Newtonsoft.Json;
using SelviTixInterfaces = Common.Interfaces;

namespace Modules.RemModule.ViewModels.Recd
{
    /// <summary>
    /// RECD test view model.
    /// </summary>
    public class RecdTestViewModel : BaseRemTestViewModel, IRemDataEdit
    {
        /// <summary>
        /// Lower Y bound given to each graph as StartY.
        /// </summary>
        private const int GraphMinLevel = -40;
        /// <summary>
        /// Stimulus level pushed to RemCore on Activate and used as the initial m_level; OnStarted
        /// passes Level on to the level regulator as its target.
        /// </summary>
        private const int c_targetLevel = 70;

        /// <summary>
        /// One live curve shared by every enabled ear in OnUpdateLiveCurves, filled by
        /// OnImmediateDataAvailable and emptied on Stop.
        /// </summary>
        private RemCurveData m_liveCurve;
        private readonly RecdSettings m_recdSettings;
        /// <summary>
        /// Frequency grid that RoundFrequency snaps edited points to.
        /// </summary>
        private readonly int[] m_frequencies = AudConstants.Frequencies;

        /// <summary>
        /// Constructor.
        /// </summary>
        public RecdTestViewModel(BaseRemViewModel remViewModel)
            : base(remViewModel, TestId.RECD)
        {
            m_testSettings.CurveType = RemCurveType.RECD;
            m_recdSettings = RemSettings.RecdSettings;
            
            // Both start commands use the same predicate, so they become enabled or disabled
            // together when UpdateCommands refreshes them.
            StartEarCommand = new ManualCommand(() => StartRecd(false), () => CanStart && !IsRunning);
            StartCouplerCommand = new ManualCommand(() => StartRecd(true), () => CanStart && !IsRunning);
            PredictCommand = new ManualCommand(PredictRecd);

            m_level = c_targetLevel;
        }

        /// <summary>
        /// Shows a Left / Right / Both / Cancel dialog. The title uses the current target
        /// calculator's name, or the localized DSL name when there is no calculator. Cancel, or any
        /// other result, yields Earside.None.
        /// </summary>
        private Earside AskPredicted()
        {
            const string key = "Predicted_RECD_Quesition";
            string message = SuiteProps.ResourceString(key);
            switch (SuiteProps.Dialog.ShowMessageDialog(Resources.Predict + " (" + (m_remViewModel.TargetCalculator?.Name ?? EnumLocalizationConverter.Convert(FittingPrescriptionType.Dsl)) + ")", message, new List<DialogButton>{new DialogButton(ButtonType.Left){ HorizontalAlignment = HorizontalAlignment.Left}, new DialogButton(ButtonType.Right){ HorizontalAlignment = HorizontalAlignment.Left }, new DialogButton(ButtonType.Both){ HorizontalAlignment = HorizontalAlignment.Center }, new DialogButton(ButtonType.Cancel){ HorizontalAlignment = HorizontalAlignment.Right}}))
            {
                case ButtonType.Left:
                    return Earside.Left;
                case ButtonType.Right:
                    return Earside.Right;
                case ButtonType.Both:
                    return Earside.Both;
            }
            // Earside.None serves as the "cancelled" result. The caller checks for it and returns.
            return Earside.None;
        }

        /// <summary>
        /// Fills the predicted RECD for each chosen ear. It first tries the current target
        /// calculator and falls back to a DSL calculator when the first result is null. If either
        /// gives a target, its points and params are stored; otherwise the predicted curve is
        /// cleared. The ear's old curve is then dropped, and all chosen ears are redrawn at the
        /// end.
        /// </summary>
        private void PredictRecd()
        {
            Earside earside = AskPredicted();
            if (earside == Earside.None)
            {
                return;
            }

            // Leaving edit mode first removes the dots and the pen cursor before the curve is
            // replaced.
            IsInEditMode = false;

            // e is the ear index, 0 for left and 1 for right; for Both the body runs for each ear.
            for (int e = 0; e < 2; e++)
            {
                if (!earside.Includes(e))
                {
                    continue;
                }

                // attempt to calculate target based on selected prescription
                TargetData targetData = m_remViewModel.TargetCalculator?.CalculateTarget(e.ToEarside(), FittingCurveType.PredictedRecd);
                // The fallback runs only when the first attempt gave nothing and
                // CreateTargetCalculator returned a non-null calculator.
                if (targetData == null && m_remViewModel.CreateTargetCalculator(FittingPrescriptionType.Dsl) is {} calc)
                {
                    // attempt to calculate bilateral target
                    targetData = calc.CalculateTarget(e.ToEarside(), FittingCurveType.PredictedRecd);
                }

                // Creates and stores a fresh curve in the ear's session if none exists yet, so the
                // prediction has somewhere to go.
                RecdCurveData curveData = GetStoredRecdCurveData(e.ToEarside());
                if (targetData?.Target != null)
                {
                    curveData.SetPredictedRecd(targetData.Target.Select(p => (GainPoint)p).ToArray());
                    curveData.SetParams(targetData.Params as IRecdParams);
                }
                else
                {
                    curveData.SetPredictedRecd(null);
                }
                // Once a prediction exists for this ear, the earlier-session curve is no longer
                // shown in its place.
                ClearOldData(e.ToEarside());
            }
            UpdateVisibleCurves(earside);
        }

        protected override BaseRemGraphViewModel CreateRemGraphViewModel(Earside earside)
        {
            return new RemGraphViewModel(earside, this, EarsideController, this, RemSettings){ CurveTypeUnits = RemCurveType.RECD, StartY = GraphMinLevel };
        }

        protected override RemLegendViewModel CreateLegendViewModel(IRemCurveViewModel curve)
        {
            RemLegendViewModel vm = new RemLegendViewModel(curve, DeleteCurveCommand, CopyToOppositeCommand);
            // The date tooltip appears only for curves created on a previous day; an unset
            // (default) CreateTime is skipped.
            if (curve.BaseRemCurveData is BaseRemCurveData data && data.CreateTime != default && data.CreateTime.Date != DateTime.Today)
            {
                vm.LegendItemViewModel.ToolTip = data.CreateTime.ToShortDateString();
            }
            return vm;
        }

        protected override IList<ValueTuple<string, object>> TelemetryMetrics
        {
            get
            {
                // The output type is reported only for insert measurements; other measurement
                // types report OutputType.None.
                return new List<ValueTuple<string, object>>
                {
                    new ValueTuple<string, object>("Type", MeasurementType),
                    new ValueTuple<string, object>("Output", MeasurementType == RecdMeasurementType.Insert ? OutputType.Output() : OutputType.None)
                };
            }
        }

        #region Methods

        /// <summary>
        /// Applied to RemCore.TestSignal in Activate.
        /// </summary>
        public override SignalType SignalType => SignalType.NoiseWarble;

        #region GeneralStuff

        /// <summary>
        /// Acts only on hardware with the SpeechCurve capability. When the output type is AC, it
        /// forces the right probe, disables the left probe monitor and shows a notice. Otherwise it
        /// restores the microphone choice saved in Activate and clears the notice. Example: an AC
        /// insert output gives UseMicrophone Right and a disabled left monitor.
        /// </summary>
        private void UpdateUseMicrophone()
        {
            if (RemCore.Hardware.Device.Capabilities.HasFlag(HardwareCaps.SpeechCurve))
            {
                TestSignal.OutputType = OutputType;
                RemCore.UseMicrophone = OutputType.IsAC() ? Earside.Right : m_savedUseMicrophone;
                InformationText = RemCore.UseMicrophone == Earside.Right ? @"Using RIGHT probe only" : null;
                if (ProbeStateMonitorViewModels?.LeftProbeStateMonitor != null)
                {
                    ProbeStateMonitorViewModels.LeftProbeStateMonitor.IsDisabled = RemCore.UseMicrophone == Earside.Right;
                }
            }
        }

        public override void Activate(bool loadDefaults = true)
        {
            // Configures RemCore for this test: seven-pass point-wise averaging with no averaging
            // time, the warble signal, the target level and the general RMS weighting.
            RemCore.AveragingMode = AveragingMode.SevenPassPointWise;
            RemCore.AveragingTime = null;
            RemCore.TestSignal.SignalType = SignalType;
            RemCore.Level = c_targetLevel;
            RemCore.RmsWeightingType = GeneralRemSettings.RmsWeighting;
            m_remViewModel.FittingSidePanelViewModel.TestId = TestId;
            
            // The microphone choice is saved before UpdateUseMicrophone may override it, so that
            // Deactivate and the non-AC case can restore it.
            m_savedUseMicrophone = RemCore.UseMicrophone;
            UpdateUseMicrophone();
            
            // These subscriptions must be matched by the removals in Deactivate, or handlers
            // accumulate on each activation.
            RemCore.OnProcessData += OnProcessData;
            RemCore.OnImmediateData += OnImmediateDataAvailable;
            RemCore.OnStableData += OnStableDataAvailable;

            // A new activation always starts on the ear path, with no run flags set.
            UseCoupler = false;
            m_isEarRunning = m_isCouplerRunning = false;

            // Removing before adding keeps a single subscription even if Activate runs twice
            // without a Deactivate in between.
            m_recdSettings.PropertyChanged -= OnRecdSettingsProperty;
            m_recdSettings.PropertyChanged += OnRecdSettingsProperty;

            // save old data if present
            if (m_oldRecdCurveData == null)
            {
                // Old curves are captured only on the first Activate. For each ear with no RECD
                // set in the current session, the first curve of the earlier-session set found by
                // FindRecdDataSet is cloned; it stays null when nothing is found.
                m_oldRecdCurveData = new RecdCurveData[2];

                // if it has already been loaded we already have old data
                for (int e = 0; e < 2; ++e)
                {
                    if (TryGetDataSet(e.ToEarside()) == null)
                    {
                        m_oldRecdCurveData[e] = FindRecdDataSet(e.ToEarside(), true)?.FirstOrDefault()?.Clone<RecdCurveData>();
                    }
                }
            }

            // The old-curve array is allocated before base activation and calibration, because
            // UpdateCouplerCurves and ClearOldData index into it.
            base.Activate(loadDefaults);
            
            // LoadCalibration returns false when coupler storage is off or no file could be read;
            // when it returns true, the entry for the current hardware and output type is applied.
            if (LoadCalibration())
            {
                UpdateCalibration();
            }

            // The copy command is created once and reused across activations.
            if (CopyToOppositeCommand == null)
            {
                CopyToOppositeCommand = new GenericCommand<IRemCurveViewModel>(CopyToOpposite);
            }
        }

        public override void Deactivate(bool resetTest)
        {
            // Stopping first saves a running measurement while the RemCore handlers are still
            // attached.
            Stop(true);

            RemCore.OnProcessData -= OnProcessData;
            RemCore.OnImmediateData -= OnImmediateDataAvailable;
            RemCore.OnStableData -= OnStableDataAvailable;

            RemCore.UseMicrophone = m_savedUseMicrophone;
            if (ProbeStateMonitorViewModels?.LeftProbeStateMonitor != null)
            {
                ProbeStateMonitorViewModels.LeftProbeStateMonitor.IsDisabled = false;
            }

            // The regulator is left inactive and without probe reference so that other tests start
            // from a neutral state.
            LevelRegulator.UseProbeReference = false;
            LevelRegulator.Mode = LevelRegulatorMode.Inactive;
            IsInEditMode = false;

            m_recdSettings.PropertyChanged -= OnRecdSettingsProperty;

            // The output type goes back to the free-field speaker's type, undoing the insert
            // output type that this test may have set.
            TestSignal.OutputType = GeneralRemSettings.FFSpeakerSettings.OutputType;

            base.Deactivate(resetTest);
        }

        /// <summary>
        /// A measurement-type change always stops the test, switches the output, reapplies
        /// calibration (which applies only to insert) and redraws. An insert-output change affects
        /// the signal and calibration only while measuring insert, but the microphone choice is
        /// re-evaluated in either case.
        /// </summary>
        private void OnRecdSettingsProperty(object sender, PropertyChangedEventArgs args)
        {
            switch (args.PropertyName)
            {
                case nameof(RecdSettings.MeasurementType):
                    Stop();
                    TestSignal.OutputType = OutputType;
                    UpdateCalibration();
                    UpdateVisibleCurves();
                    break;
                case nameof(RecdSettings.InsertOutputType):
                    Stop();
                    if (m_recdSettings.MeasurementType.IsInsert())
                    {
                        TestSignal.OutputType = OutputType;
                        UpdateCalibration();
                        UpdateVisibleCurves();
                    }
                    UpdateUseMicrophone();
                    break;
            }
        }

        #endregion

        #region Calibration

        /// <summary>
        /// One calibration record for a hardware and insert output pair: the signal level to
        /// regulate to, and the coupler curve as frequency and gain pairs.
        /// </summary>
        private class CalibrationData
        {
            public double SignalLevel { get; set; }
            public List<GainPoint> CouplerPoints { get; set; }
        }

        /// <summary>
        /// Outer key is RemCore.Hardware.Id, inner key is the insert output type; this is the
        /// structure read from and written to RecdCalibration.json.
        /// </summary>
        private Dictionary<string, Dictionary<OutputType, CalibrationData>> m_allCalData;
        /// <summary>
        /// Record for the current hardware and output type, or null when none applies.
        /// </summary>
        private CalibrationData m_calData;
        /// <summary>
        /// Null means the level regulator runs inactive on the next start. It is set from
        /// calibration or from the first saved measurement.
        /// </summary>
        private double? m_signalLevel;
        private Earside? m_savedUseMicrophone;

        /// <summary>
        /// Returns false at once when coupler data storage is off. After the first call the
        /// dictionary is cached and true is returned without reading the file again. If reading
        /// fails, the empty dictionary stays cached, so later calls also return true. After a
        /// successful read, returns true only when an entry for the current hardware and output
        /// type is applied.
        /// </summary>
        private bool LoadCalibration()
        {
            if (!m_recdSettings.StoreCouplerData)
            {
                return false;
            }

            if (m_allCalData != null)
            {
                return true;
            }

            m_allCalData = new Dictionary<string, Dictionary<OutputType, CalibrationData>>();
            string path = Path.Combine(SuiteProps.Configuration.DataPath, "Calibration", "RecdCalibration.json");
            if (!JsonTools.Load(m_allCalData, path))
            {
                return false;
            }

            if (UpdateCalibration())
            {
                UpdateVisibleCurves();
                return true;
            }
            return false;
        }

        /// <summary>
        /// Writes only if calibration was loaded or created earlier; the path matches the one
        /// LoadCalibration reads.
        /// </summary>
        private void SaveCalibrationFile()
        {
            if (m_allCalData != null)
            {
                string path = Path.Combine(SuiteProps.Configuration.DataPath, "Calibration", "RecdCalibration.json");
                JsonTools.Save(m_allCalData, path);
            }
        }

        /// <summary>
        /// Precondition: m_signalLevel must have a value, which Save sets just before calling this.
        /// Coupler points are stored only when StoreCouplerData is on, with each point's Output
        /// kept as the gain. The record then replaces the entry for the current hardware and insert
        /// output type, and the whole file is rewritten.
        /// </summary>
        private void SaveCalibration(Earside earside)
        {
            var curveData = TryGetRecdCurveData(earside);

            if (m_allCalData == null)
            {
                m_allCalData = new Dictionary<string, Dictionary<OutputType, CalibrationData>>();
            }

            if (m_calData == null)
            {
                m_calData = new CalibrationData();
            }

            m_calData.SignalLevel = m_signalLevel.Value;
            if (m_recdSettings.StoreCouplerData)
            {
                m_calData.CouplerPoints = curveData.CouplerPoints.Select(p => new GainPoint(p.Frequency, p.Output)).ToList();
            }
            else
            {
                m_calData.CouplerPoints = null;
            }

            // The inner dictionary for a hardware id is created on the first save for that device.
            if (!m_allCalData.ContainsKey(RemCore.Hardware.Id))
            {
                m_allCalData[RemCore.Hardware.Id] = new Dictionary<OutputType, CalibrationData>();
            }
            m_allCalData[RemCore.Hardware.Id][m_recdSettings.InsertOutputType] = m_calData;
            SaveCalibrationFile();
        }

        /// <summary>
        /// Touches only ears whose curve (current, or old when there is none) has neither RECD nor
        /// coupler data. With coupler storage on and a calibration record, it fills coupler points
        /// from the record (gain as output, input 0), creating a stored curve if needed. Otherwise
        /// it clears existing coupler points. Returns true if any ear changed, and relies on
        /// m_oldRecdCurveData having been allocated in Activate.
        /// </summary>
        private bool UpdateCouplerCurves(Earside earside = Earside.Both)
        {
            bool updated = false;

            for (Earside e = Earside.Left; e <= Earside.Right; ++e)
            {
                if (!earside.Includes(e))
                {
                    continue;
                }

                var dataSet = TryGetDataSet(e);
                var curveData = dataSet?.FirstOrDefault() ?? m_oldRecdCurveData[e.Index()];
                if (curveData == null || (!curveData.HaveRecd && !curveData.HaveCoupler))
                {
                    using (new ObservableDataStateSaver(dataSet))
                    {
                        if (m_recdSettings.StoreCouplerData && m_calData != null)
                        {
                            curveData ??= GetStoredRecdCurveData(e);
                            curveData.CouplerPoints = m_calData.CouplerPoints.Select(p => new ProbePoint(p.Frequency, 0.0, p.Gain)).ToArray();
                            updated = true;
                        }
                        else
                        {
                            if (curveData != null)
                            {
                                curveData.CouplerPoints = null;
                                updated = true;
                            }
                        }
                    }
                }
            }

            return updated;
        }

        private bool UpdateCalibration()
        {
            // A record is used only for insert measurements and only when one exists for this
            // hardware id and insert output type.
            if (m_allCalData != null && MeasurementType.IsInsert() && m_allCalData.TryGetValue(RemCore.Hardware.Id, out var data) && data != null && data.TryGetValue(m_recdSettings.InsertOutputType, out var calData))
            {
                m_calData = calData;
                // A record with no coupler points counts as no calibration, and its signal level
                // is not used.
                if (m_calData != null && m_calData.CouplerPoints != null && m_calData.CouplerPoints.Any())
                {
                    m_signalLevel = m_calData.SignalLevel;
                    if (UpdateCouplerCurves())
                    {
                        UpdateVisibleCurves();
                    }
                    return true;
                }
            }
            // Without usable calibration, the signal level is also forgotten, so the next start
            // runs the regulator inactive until a measurement is saved.
            m_calData = null;
            m_signalLevel = null;
            if (UpdateCouplerCurves())
            {
                UpdateVisibleCurves();
            }
            return false;
        }

        #endregion

        #region Measurements

        /// <summary>
        /// During a coupler run, each point's Input is overwritten with its Output in the array
        /// RemCore passed in.
        /// </summary>
        private void OnProcessData(Earside earside, ProbePoint[] points)
        {
            if (m_isCouplerRunning)
            {
                for (int i = 0; i < points.Length; ++i)
                {
                    points[i].Input = points[i].Output;
                }
            }
        }

        /// <summary>
        /// The same live curve is used for both ears. When RemCore delivers the same array instance
        /// again, the curve is told its points changed instead of being reassigned.
        /// </summary>
        private void OnImmediateDataAvailable(Earside earside, ProbePoint[] points)
        {
            // only drawing a single curve so ignore earside
            m_liveCurve ??= new RemCurveData();
            if (m_liveCurve.Points == points)
            {
                m_liveCurve.NotifyPointsUpdated();
            }
            else
            {
                m_liveCurve.Points = points;
            }
        }

        private void OnStableDataAvailable(Earside earside, ProbePoint[] points)
        {
            // Progress advances only under auto-stop, and only once the regulator reports that the
            // level has been reached.
            if (m_autoStop && LevelRegulator.State == RegulationState.LevelReached)
            {
                UpdateProgress();
            }
        }

        #endregion

        #region UI Controls

        /// <summary>
        /// PredictCommand is not refreshed here because it has no can-execute predicate.
        /// </summary>
        protected override void UpdateCommands()
        {
            StartEarCommand.Update();
            StartCouplerCommand.Update();
            StopCommand.Update();
        }

        public ManualCommand StartEarCommand { get; private set; }

        public ManualCommand StartCouplerCommand { get; private set; }

        public ManualCommand PredictCommand { get; private set; }

        #endregion

        #region Recd Curves

        /// <summary>
        /// Both read only the current session's curve, never the old curve; GetRecd returns null
        /// when there is no curve.
        /// </summary>
        public bool HaveRecd(Earside earside) => TryGetRecdCurveData(earside)?.HaveRecd ?? false;
        public GainPoint[] GetRecd(Earside earside) => TryGetRecdCurveData(earside)?.CalcRecd();

        #endregion

        #region Data

        /// <summary>
        /// Unless ignoreCurrent is set, looks first in the current Rem sessions for this ear for a
        /// RECD set with RECD data. It then falls back to all Rem sessions for the ear created no
        /// later than the launch session, or to all of them when there is no launch session. The
        /// first match in collection order wins, and the result is null when nothing matches.
        /// </summary>
        public static RecdDataSet FindRecdDataSet(Earside earside, bool ignoreCurrent = false)
        {
            RecdDataSet storedRecd = null;
            if (!ignoreCurrent)
            {
                storedRecd = DatabaseManager.Sessions
                    ?.Where(s => s.ModuleId == ModuleId.Rem && s.Earside == earside)
                    .Select(s => s?.FirstOrDefault(d => d != null && d.TestId == TestId.RECD) as RecdDataSet)
                    .FirstOrDefault(d => d?.HaveRecd() ?? false);
                if (storedRecd != null)
                {
                    return storedRecd;
                }
            }

            return DatabaseManager.AllSessions
                ?.Where(s => s.ModuleId == ModuleId.Rem && s.Earside == earside && (DatabaseManager.LaunchSession == null || s.CreationDate <= DatabaseManager.LaunchSession.CreationDate))
                .Select(s => s?.FirstOrDefault(d => d != null && d.TestId == TestId.RECD) as RecdDataSet)
                .FirstOrDefault(d => d?.HaveRecd() ?? false);
        }

        /// <summary>
        /// Never creates anything; returns null when the session or the set is missing.
        /// </summary>
        private RecdDataSet TryGetDataSet(Earside earside)
        {
            return GetSession(earside)?.FirstOrDefault(n => n.TestId == TestId) as RecdDataSet;
        }

        /// <summary>
        /// Adds an empty RECD set to the session when none exists; returns null only when the ear
        /// has no session.
        /// </summary>
        private RecdDataSet GetDataSet(Earside earside)
        {
            ISession session = GetSession(earside);
            if (session == null)
            {
                return null;
            }

            if (session.FirstOrDefault(n => n.TestId == TestId) is not RecdDataSet dataSet)
            {
                dataSet = new RecdDataSet();
                session.Add(dataSet);
            }
            return dataSet;
        }

        #endregion

        #region Curves

        /// <summary>
        /// Each set holds at most one curve here, because every writer in this class clears the set
        /// before adding.
        /// </summary>
        private RecdCurveData TryGetRecdCurveData(Earside earside)
        {
            var dataSet = TryGetDataSet(earside);
            if (dataSet == null)
            {
                return null;
            }

            return dataSet.FirstOrDefault();
        }

        /// <summary>
        /// When the session has no curve, it adopts altCurveData (used to move an old curve into
        /// the session on first edit) or creates a new one, replaces the set's contents with it,
        /// and groups the session by RemCore's last stop time.
        /// </summary>
        private RecdCurveData GetStoredRecdCurveData(Earside earside, RecdCurveData altCurveData = null)
        {
            RecdCurveData curveData = TryGetRecdCurveData(earside);
            if (curveData == null)
            {
                curveData = altCurveData ?? CreateRecdCurveData(earside);
                var dataSet = GetDataSet(earside);
                dataSet.Clear();
                dataSet.Add(curveData);
                GetSession(earside).Group = RemCore.LastStopTime;
            }
            return curveData;
        }

        private RecdCurveData CreateRecdCurveData(Earside earside)
        {
            var data = new RecdCurveData();
            SetCurveDataConditions(data, earside);
            return data;
        }

        /// <summary>
        /// Live curves are unit-based; coupler is dark gray and earpiece gray, drawn thinner while
        /// a test runs.
        /// </summary>
        private ReXrCurveViewModel CreateLiveRemCurveViewModel(RemCurveData dataCurve, Earside earside, RecdCurveType curveType)
        {
            var vm = new ReXrCurveViewModel(dataCurve, RemCurveType.UnitBased, earside, null, InterpolationMethod, GeneralRemSettings.SmoothIndex);
            if (curveType == RecdCurveType.Coupler || curveType == RecdCurveType.Earpiece)
            {
                vm.Color = curveType == RecdCurveType.Coupler ? Colors.DarkGray : Colors.Gray;
                vm.LineThickness = IsRunning ? 1 : 2;
            }
            return vm;
        }

        private RecdCurveViewModel CreateRecdCurveViewModel(RecdCurveData curveData, Earside earside, RecdCurveType curveType, bool isOld = false)
        {
            // Calculated (predicted or edited) curves are drawn with linear interpolation and no
            // smoothing; measured curves use the general settings.
            var vm = new RecdCurveViewModel(curveData, curveType, earside, curveData.IsCalculated ? InterpolationMethod.Linear : GeneralRemSettings.InterpolationMethod, curveData.IsCalculated ? Common.Interfaces.Enums.SmoothIndex.None : GeneralRemSettings.SmoothIndex);
            if (curveType == RecdCurveType.Coupler || curveType == RecdCurveType.Earpiece)
            {
                vm.CanDelete = true;
                vm.CanHide = true;
                vm.CanEditComment = false;
                vm.CanShowComment = false;
                vm.Color = curveType == RecdCurveType.Coupler ? Colors.DarkGray : Colors.Gray;
                vm.LineThickness = IsRunning ? 1 : 2;
            }
            if (isOld && vm.Color is Color color)
            {
                // Old curves keep their color at alpha 120 out of 255, so they look faded.
                vm.Color = Color.FromArgb(120, color.R, color.G, color.B);
            }
            // Dots are shown only on a calculated RECD curve while in edit mode.
            if (curveType == RecdCurveType.Recd && curveData.IsCalculated && IsInEditMode)
            {
                vm.ShowDots = true;
            }
            return vm;
        }

        #region VisibleCurves

        /// <summary>
        /// Only while running, adds one live view model per enabled ear, all sharing m_liveCurve.
        /// The curve type follows the ear run flag.
        /// </summary>
        protected override void OnUpdateLiveCurves() 
        {
            if (!m_isRunning)
            {
                return;
            }

            for (int e = 0; e < 2; ++e)
            {
                if (!IsEarsideEnabled(e))
                {
                    continue;
                }

                var earside = e.ToEarside();

                m_liveCurve ??= new RemCurveData();

                LiveRemCurves.Add(CreateLiveRemCurveViewModel(m_liveCurve, earside, m_isEarRunning ? RecdCurveType.Earpiece : RecdCurveType.Coupler));
            }
        }

        /// <summary>
        /// A dual side is split into two single-side passes. Current session data is preferred, and
        /// the old curve is used only when the ear has none. Measured ear and coupler curves are
        /// drawn only for current measured data, while the RECD curve is drawn for any data that
        /// has it. Example: a left ear with only earlier-session data shows just one faded RECD
        /// curve.
        /// </summary>
        protected override bool UpdateVisibleCurves(Earside earside)
        {
            if (!IsActive)
            {
                return false;
            }

            if (earside.IsDualSide())
            {
                UpdateVisibleCurves(Earside.Left);
                UpdateVisibleCurves(Earside.Right);
                return true;
            }

            ClearVisibleCurves(earside);

            var curveData = TryGetRecdCurveData(earside) ?? m_oldRecdCurveData?[earside.Index()];
            // This is a reference comparison; when both sides are null, isOld is true, but nothing
            // is drawn because curveData is null.
            bool isOld = curveData == m_oldRecdCurveData?[earside.Index()];

            if (curveData != null)
            {
                if (!curveData.IsCalculated && !isOld)
                {
                    if (curveData.HaveEar)
                    {
                        AddVisibleCurve(earside, CreateRecdCurveViewModel(curveData, earside, RecdCurveType.Earpiece));
                    }
                    if (curveData.HaveCoupler)
                    {
                        AddVisibleCurve(earside, CreateRecdCurveViewModel(curveData, earside, RecdCurveType.Coupler));
                    }
                }

                if (curveData.HaveRecd)
                {
                    AddVisibleCurve(earside, CreateRecdCurveViewModel(curveData, earside, RecdCurveType.Recd, isOld));
                }
            }
            return true;
        }

        #endregion

        #region old Curves

        /// <summary>
        /// Index 0 is left and 1 is right. The array stays null until the first Activate, and an
        /// entry is cleared whenever that ear gets new data.
        /// </summary>
        private RecdCurveData[] m_oldRecdCurveData;

        #endregion

        private bool m_isInEditMode;
        private bool m_useHitBox;
        private bool m_useHearingAid;

        /// <summary>
        /// Toggles dots on visible RECD curves with fewer than 20 ear points. A null EarPoints
        /// makes the comparison false, so no dots appear. The pen cursor is set while editing.
        /// </summary>
        public bool IsInEditMode
        {
            get => m_isInEditMode;
            set
            {
                if (value == m_isInEditMode)
                {
                    return;
                }
                m_isInEditMode = value;
                this.OnPropertyChanged(nameof(IsInEditMode));
                foreach (IRemCurveViewModel curve in VisibleRemCurves)
                {
                    if (curve is RecdCurveViewModel recdCurve && recdCurve.RecdCurveType == RecdCurveType.Recd && recdCurve.RecdCurveData.EarPoints?.Length < 20)
                    {
                        curve.ShowDots = m_isInEditMode;
                    }
                }
                MouseCursorHelper.Instance.Cursor = m_isInEditMode ? Cursors.Pen : null;
            }
        }

        /// <summary>
        /// Turning the hit box on also turns the hearing aid on; turning it off leaves that setting
        /// unchanged.
        /// </summary>
        public bool UseHitBox
        {
            get => m_useHitBox;
            set
            {
                if (value == m_useHitBox)
                {
                    return;
                }
                m_useHitBox = value;
                if (m_useHitBox)
                {
                    UseHearingAid = true;
                }
                this.OnPropertyChanged(nameof(UseHitBox));
            }
        }

        public bool UseHearingAid
        {
            get => m_useHearingAid;
            set => SetProperty(value, ref m_useHearingAid, nameof(UseHearingAid));
        }

        /// <summary>
        /// Earside is updated even outside edit mode. In edit mode, the old curve is adopted into
        /// the session if needed, the frequency is snapped to the grid, the point is added, and the
        /// coupler and earpiece types are stamped from the fitting settings.
        /// </summary>
        public void StorePoint(Earside earside, int frequency, double level)
        {
            Earside = earside;

            if (!m_isInEditMode)
            {
                return;
            }

            RecdCurveData curveData = GetStoredRecdCurveData(earside, m_oldRecdCurveData?[earside.Index()]);
            ClearOldData(earside);
            frequency = RoundFrequency(frequency);
            curveData.AddRecdPoint(new GainPoint(frequency, level));
            curveData.CouplerType = FittingSettings.FittingOutputSettings.RecdType.ToCouplerType();
            curveData.EarpieceType = FittingSettings.FittingOutputSettings.RecdType.ToEarpieceType();
            
            UpdateVisibleCurves(earside);
        }

        public void DeletePoint(Earside earside, int frequency)
        {
            Earside = earside;
            if (!m_isInEditMode)
            {
                return;
            }

            frequency = RoundFrequency(frequency);
            // A current curve is used if there is one; otherwise an old curve is first adopted
            // into the session so the deletion is stored.
            RecdCurveData curveData = TryGetRecdCurveData(earside) ?? (m_oldRecdCurveData?[earside.Index()] is { } oldCurveData ? GetStoredRecdCurveData(earside, oldCurveData) : null);
            ClearOldData(earside);
            if (curveData == null)
            {
                return;
            }

            // A redraw happens only when a point at that frequency was actually removed.
            if (curveData.DeleteRecdPoint(frequency))
            {
                UpdateVisibleCurves(earside);
            }
        }

        /// <summary>
        /// Clamps to 125 through 8000 and returns the grid frequency nearest on a log scale. Ties
        /// go to the earlier grid entry because the test is strict. Example: with 2000 and 4000
        /// neighbouring on the grid, 3000 gives |ln 1.5| ≈ 0.405 against |ln(4/3)| ≈ 0.288, so 4000
        /// is chosen. An empty grid returns 0.
        /// </summary>
        internal int RoundFrequency(int value)
        {
            if (value < 125)
            {
                value = 125;
            }
            if (value > 8000)
            {
                value = 8000;
            }
            int nearestFrequency = 0;
            double bestDifference = double.MaxValue;
            double logValue = Math.Log(value);
            foreach (int freq in m_frequencies)
            {
                double difference = Math.Abs(logValue - Math.Log(freq));
                if (difference < bestDifference)
                {
                    bestDifference = difference;
                    nearestFrequency = freq;
                }
            }
            return nearestFrequency;
        }

        #endregion        

        #region SidePanel

        protected override void CreateSidePanels()
        {
            m_sidePanels.Clear();
            
            // The controls panel is added first, so it becomes the active panel.
            m_sidePanels.Add(new BaseSidePanel(new ControlsIcon(), new RecdControls(this), false));
            m_sidePanels.Add(m_remViewModel.FittingSidePanelViewModel);

            ActiveSidePanel = m_sidePanels.FirstOrDefault();
        }

        #endregion

        /// <summary>
        /// If the opposite ear already has data, the user confirms the overwrite; the opposite set
        /// is then replaced with a clone of this curve.
        /// </summary>
        private void CopyToOpposite(object curveObject)
        {
            if (curveObject is not RecdCurveViewModel curveVm)
            {
                return;
            }

            Earside earside = curveVm.Earside.Opposite();
            var dataSet = GetDataSet(earside);
            if (dataSet.Any() && !SuiteProps.QuestionMessageBox(Resources.DataAlreadyExists, null, MessageBoxButton.YesNo))
            {
                return;
            }
            dataSet.Clear();
            dataSet.Add((RecdCurveData)curveVm.RecdCurveData.Clone());
            UpdateVisibleCurves(earside);
        }

        public ICommand CopyToOppositeCommand { get; private set; }

        #endregion

        protected override ISetup GenerateSetup()
        {
            var settings = m_moduleController.SettingsManager.GetSetting<RemSettings>();
            return new BaseSetupViewModel(SettingsResources.General_Group, (ISettings)settings.RecdSettings, TestId.RECD)
            {
                SetupTabs =
                {
                    new FittingSetupViewModel(FittingSettings, RemViewModel.ModuleController)
                }
            };
        }

        protected override FrameworkElement GenerateView()
        {
            return new RecdView(this);
        }

        #region Active

        /// <summary>
        /// Measurements run on one ear at a time, the current Earside.
        /// </summary>
        protected override bool IsSingleEarside => true;

        private Common.Config.TestSettings.Rem.Recd.RecdMeasurementType MeasurementType => m_recdSettings.MeasurementType;

        /// <summary>
        /// Insert measurements use the insert output type and others use the free-field speaker's
        /// type; Correction_On is always ORed in.
        /// </summary>
        private OutputType OutputType => ((m_recdSettings.MeasurementType.IsInsert() ? m_recdSettings.InsertOutputType : GeneralRemSettings.FFSpeakerSettings.OutputType) | OutputType.Correction_On);

        private bool m_isEarRunning;
        private bool m_isCouplerRunning;

        /// <summary>
        /// A second start is ignored while either run flag is set. The flags are set before Start
        /// because OnProcessData and OnUpdateLiveCurves read them, and both are reset if Start
        /// fails.
        /// </summary>
        private void StartRecd(bool coupler)
        {
            if (m_isEarRunning || m_isCouplerRunning)
            {
                return;
            }
            m_isCouplerRunning = coupler;
            m_isEarRunning = !coupler;

            TestSignal.OutputType = OutputType;
            IsInEditMode = false;
            if (!Start(Earside, true))
            {
                m_isCouplerRunning = m_isEarRunning = false;
            }
        }

        protected override void OnStarted(bool autoStop)
        {
            base.OnStarted(autoStop);
            
            // Insert measurements regulate against the probe reference. Regulation is used only
            // when a signal level is known from calibration or from an earlier saved measurement.
            LevelRegulator.UseProbeReference = MeasurementType.IsInsert();
            LevelRegulator.TargetLevel = Level;
            if (m_signalLevel.HasValue)
            {
                LevelRegulator.Mode = LevelRegulatorMode.Regulate;
                LevelRegulator.SignalLevel = m_signalLevel.Value;
            }
            else
            {
                LevelRegulator.Mode = LevelRegulatorMode.Inactive;
            }
        }

        protected override void OnStopped(bool saveData)
        {
            base.OnStopped(saveData);
        }

        private void ClearOldData(Earside earside)
        {
            if (earside.Includes(Earside.Left))
            {
                m_oldRecdCurveData[0] = null;
            }
            if (earside.Includes(Earside.Right))
            {
                m_oldRecdCurveData[1] = null;
            }
        }

        /// <summary>
        /// The curve type is read before the flags are cleared, since the flags decide it. The base
        /// stop is told not to save, so saving happens only through the typed Save here. The live
        /// curve's points are cleared afterwards.
        /// </summary>
        public override void Stop(bool saveData = true)
        {
            if (!IsRunning)
            {
                return;
            }

            RecdCurveType curveType = (m_isEarRunning ? RecdCurveType.Earpiece : RecdCurveType.Coupler);
            m_isEarRunning = m_isCouplerRunning = false;
            
            base.Stop(false);

            if (saveData)
            {
                Save(Earside, curveType);
            }

            if (m_liveCurve != null)
            {
                m_liveCurve.Points = null;
            }
        }

        /// <summary>
        /// Clears both sessions' RECD sets and the old curves, then resets colors and the signal
        /// level. Reapplying calibration afterwards can restore both the calibrated coupler curves
        /// and the signal level.
        /// </summary>
        public override void ClearData()
        {
            (m_remViewModel.LeftSession?.FirstOrDefault(n => n.TestId == TestId) as RecdDataSet)?.Clear();
            (m_remViewModel.RightSession?.FirstOrDefault(n => n.TestId == TestId) as RecdDataSet)?.Clear();
            ClearOldData(Earside.Both);
            UpdateVisibleCurves();

            UpdateCommands();
            m_colorPool.Reset();
            m_signalLevel = null;
            UpdateCalibration();
        }

        /// <summary>
        /// Saving is driven by Stop through the typed overload below, so this override stores
        /// nothing.
        /// </summary>
        protected override bool Save(Earside earside)
        {
            return false;
        }

        /// <summary>
        /// Does nothing if RemCore has no result for the ear. The first save without a known level
        /// takes the signal level from the result for the current Earside. An insert coupler
        /// measurement is copied to both ears and stored as calibration, so coupler saves redraw
        /// both sides.
        /// </summary>
        private void Save(Earside earside, RecdCurveType type)
        {
            var points = RemCore.GetResult(earside)?.Points;
            if (points == null)
            {
                return;
            }
            SaveCurve(earside, type, points);

            if (!m_signalLevel.HasValue)
            {
                double value = RemCore.GetResult(Earside).SignalLevel;
                m_signalLevel = value;
            }
            if (MeasurementType.IsInsert() && type == RecdCurveType.Coupler)
            {
                SaveCurve(earside.Opposite(), type, points);
                SaveCalibration(earside); //< always store calibration to matching side
            }

            ClearOldData(earside);
            UpdateVisibleCurves(type == RecdCurveType.Coupler ? Earside.Both : earside);
        }

        /// <summary>
        /// Marks the curve as measured and assigns the result array directly to the coupler or ear
        /// points.
        /// </summary>
        private void SaveCurve(Earside earside, RecdCurveType type, ProbePoint[] points)
        {
            var curveData = GetStoredRecdCurveData(earside);
            curveData.IsCalculated = false;
            if (type == RecdCurveType.Coupler)
            {
                curveData.CouplerPoints = points;
            }
            else
            {
                curveData.EarPoints = points;
            }
        }

        /// <summary>
        /// Returns false when there was nothing to delete. Earpiece and Recd deletions both clear
        /// EarPoints. A coupler deletion also drops the in-memory calibration entry; DeleteCurve
        /// rewrites the file. When both point sets are gone, the signal level is forgotten and the
        /// ear's set is emptied.
        /// </summary>
        private bool Delete(Earside side, RecdCurveType type)
        {
            RecdCurveData curveData = TryGetRecdCurveData(side);
            if (curveData == null)
            {
                return false;
            }
            switch (type)
            {
                case RecdCurveType.Coupler:
                    if (curveData.CouplerPoints == null)
                    {
                        return false;
                    }
                    curveData.CouplerPoints = null;
                    m_calData = null;
                    if (m_allCalData != null && m_allCalData.TryGetValue(RemCore.Hardware.Id, out var data))
                    {
                        data.Remove(m_recdSettings.InsertOutputType);
                    }
                    break;
                case RecdCurveType.Earpiece:
                case RecdCurveType.Recd:
                    if (curveData.EarPoints == null)
                    {
                        return false;
                    }
                    curveData.EarPoints = null;
                    break;
            }

            if (curveData.CouplerPoints == null && curveData.EarPoints == null)
            {
                m_signalLevel = null;
                GetDataSet(side).Clear();
            }
            return true;
        }

        protected override void DeleteCurve(IRemCurveViewModel remCurveViewModel)
        {
            // Removes the old curve only if this view model shows that exact old object.
            bool DeteteOld(RecdCurveViewModel oldCurveVm)
            {
                if (m_oldRecdCurveData[oldCurveVm.Earside.Index()] == oldCurveVm.RecdCurveData)
                {
                    m_oldRecdCurveData[oldCurveVm.Earside.Index()] = null;
                    return true;
                }
                return false;
            }

            if (remCurveViewModel is RecdCurveViewModel recdCurveViewModel)
            {
                // A coupler curve is shared by both ears, so it is deleted on both sides and the
                // calibration file is rewritten even when nothing changed.
                if (recdCurveViewModel.RecdCurveType == RecdCurveType.Coupler)
                {
                    bool updatedLeft = Delete(recdCurveViewModel.Earside, recdCurveViewModel.RecdCurveType);
                    bool updatedRight = Delete(recdCurveViewModel.Earside.Opposite(), recdCurveViewModel.RecdCurveType);
                    if (updatedLeft || updatedRight)
                    {
                        UpdateVisibleCurves(Earside.Both);
                    }
                    SaveCalibrationFile();
                }
                else
                {
                    // Tries the current curve first and the old curve second. After a change,
                    // coupler points are refilled from calibration where the ear is now empty.
                    if (Delete(recdCurveViewModel.Earside, recdCurveViewModel.RecdCurveType) || DeteteOld(recdCurveViewModel))
                    {
                        UpdateCouplerCurves(recdCurveViewModel.Earside);
                        UpdateVisibleCurves(recdCurveViewModel.Earside);
                    }

                    // Holding Ctrl also deletes the same curve type from the opposite ear, for
                    // current session data only.
                    if (KeyboardHelper.IsCtrlDown && Delete(recdCurveViewModel.Earside.Opposite(), recdCurveViewModel.RecdCurveType))
                    {
                        UpdateCouplerCurves(recdCurveViewModel.Earside.Opposite());
                        UpdateVisibleCurves(recdCurveViewModel.Earside.Opposite());
                    }
                }
            }
        }

        #endregion
    }
}
