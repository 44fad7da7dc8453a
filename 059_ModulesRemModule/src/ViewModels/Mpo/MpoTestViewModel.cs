/*
 * Runs the MPO measurement in the REM module on top of the ReXr test view model, and leaves the
 * measuring itself to the core's MPO control. Activate switches the control on, forces the IstsMpo
 * signal, and hooks the control's Finished event and the test signal's property changes.
 * Deactivate undoes this. Start hands the run count to the control. When the control raises
 * Finished, MakeMpo turns each enabled side's points into cached curve data, which is then saved
 * once. Live curves are redrawn only while a run is active.
 */
using System;
using System.ComponentModel;
using System.Windows;

using Common.Config.TestSettings.Rem.Mpo;
using Common.Data.Rem.Common;
using Common.Data.Rem.Mpo;
using Common.Interfaces.Core.Common;
using Common.Interfaces.Core.Rem;
using Common.Interfaces.Enums;
using Common.Interfaces.Setup;
using Common.Localization.Properties;
using Common.SelviTixUiElements.Module.ViewModels.Rem;
using Common.SettingsUi;
using Common.SuiteTools;
using Modules.RemModule.ViewModels.RemCommon;
using Modules.RemModule.ViewModels.ReXr;

namespace Modules.RemModule.ViewModels.Mpo
{
    public class MpoTestViewModel : ReXrTestViewModel
    {
        /// <summary>
        /// Holds one finished MPO curve per ear, sized from the Earside member count and indexed by
        /// earside.Index(). A slot stays null until MakeMpo first fills it, and Save sets it back
        /// to null.
        /// </summary>
        private readonly RemCurveData[] m_mpoCurveData = new RemCurveData[Enum.GetValues(typeof(Earside)).Length];

        private readonly MpoSettings m_mpoSettings;

        #region *** Constructors ***

        public MpoTestViewModel(BaseRemViewModel remViewModel) : base(remViewModel, TestId.MPO)
        {
            m_mpoSettings = m_remViewModel.RemSettings.MpoSettings;

            // Threshold overlays draw from the MPO settings, and curves use HL units.
            m_testSettings.ThresholdOverlaySettings = RemSettings.MpoSettings;
            m_testSettings.CurveType = RemCurveType.HL;
            // The help file key joins the module id and this test's id with a dot.
            m_helpFile = $"{ModuleId.Rem}.{TestId}";

        }
        #endregion

        #region *** Generate View Models ***
        protected override BaseRemGraphViewModel CreateRemGraphViewModel(Earside earside)
        {
            // The graph shows HL units, with the Y axis starting at 20.
            return new RemGraphViewModel(earside, this, EarsideController, null, m_remViewModel.RemSettings, null, false)
            {
                CurveTypeUnits = RemCurveType.HL,
                StartY = 20
            };
        }
        #endregion

        #region *** Properties ***
        private IMpoControl MpoControl => RemViewModel.RemCore.MpoControl;
        /// <summary>
        /// The level display is hidden for MPO.
        /// </summary>
        public override LevelStatus LevelStatus => LevelStatus.Hidden;
        /// <summary>MPO plays and stores its own signal, whatever the side panel picks.</summary>
        public override SignalType SignalType => SignalType.IstsMpo;
        #endregion

        #region *** Methods ***

        #region *** IRemTest ***
        public override void Activate(bool loadDefaults = true)
        {
            base.Activate(loadDefaults);
            MpoControl.IsActive = true;
            TargetLevel = m_mpoSettings.DefaultLevel;
            RemCore.TestSignal.SignalType = SignalType.IstsMpo;
            // The side panel's pick doesn't reach the core while MPO is shown.
            RemSignalsViewModel.IsActive = false;

            // Removing each handler before adding it keeps exactly one handler per event when
            // Activate runs more than once without Deactivate.
            MpoControl.Finished -= OnTestFinished;
            MpoControl.Finished += OnTestFinished;
            RemCore.TestSignal.PropertyChanged -= OnTestSignalPropertyChanged;
            RemCore.TestSignal.PropertyChanged += OnTestSignalPropertyChanged;
            // This line is needed because the TargetLevel setter returns early when the default
            // equals the current target, which would leave Level unchanged. With a target of 110
            // and a reference offset of 6, Level becomes 104.
            Level = TargetLevel - MpoControl.ReferenceOffset;
        }
        public override void Deactivate(bool resetTest)
        {
            Clear();
            RemCore.TestSignal.PropertyChanged -= OnTestSignalPropertyChanged;
            MpoControl.Finished -= OnTestFinished;
            MpoControl.IsActive = false;
            base.Deactivate(resetTest);
        }
        #endregion

        #region *** IRemTest Members ***

        public int TargetLevel
        {
            get => MpoControl.TargetLevel;
            set
            {
                // Skipping an equal value avoids writing the control again and raising a change
                // notification.
                if (value == TargetLevel)
                {
                    return;
                }

                MpoControl.TargetLevel = value;
                // Level always follows the target minus the control's reference offset, so the two
                // move together.
                Level = value - MpoControl.ReferenceOffset;
                OnPropertyChanged();
            }
        }
        #endregion

        #region *** RemDataViewModel ***
        protected override RemCurveData CreateRemCurveData(Earside earside)
        {
            var result = new RemCurveData();
            // New curve data starts with the base conditions, plus the current target as its
            // signal level.
            SetCurveDataConditions(result, earside);
            return result;
        }
        /// <summary>
        /// A shared factory for MPO curves, always in HL units with dots shown. Being static, it
        /// needs no instance.
        /// </summary>
        internal static ReXrCurveViewModel CreateMpoCurveViewModel(RemCurveData curveData, Earside earside)
        {
            return new ReXrCurveViewModel(curveData, RemCurveType.HL, earside, TestId.MPO)
            {
                ShowDots = true
            };
        }
        protected override ReXrCurveViewModel CreateRemCurveViewModel(RemCurveData curveData, Earside earside, RemCurveType curveType, string name = null)
        {
            // The curve type and name arguments are ignored, so every curve here is built as an
            // MPO HL curve.
            return CreateMpoCurveViewModel(curveData, earside);
        }
        #endregion

        #region *** Start / Stop / Save ***

        public override void Start(bool autoStop)
        {
            try
            {
                // The null-conditional chain passes null when the general settings or the
                // free-field speaker settings are missing.
                RemCore.UseInlineSpeakerCalibration = GeneralRemSettings?.FFSpeakerSettings?.UseInlineSpeakerCalibration;
                // If the control throws, the message is shown and the method returns, so neither
                // Clear nor base.Start runs.
                MpoControl.Start(m_mpoSettings.RunCount);
            }
            catch (Exception e)
            {
                SuiteProps.WarningMessageBox(e.Message);
                return;
            }

            Clear();
            // autoStop is not passed on, and the base always gets false. The run ends when the
            // control raises Finished.
            base.Start(false);
        }
        public override void Stop(bool saveData = true)
        {
            // saveData is ignored here, because saving happens in OnTestFinished before it calls
            // Stop.
            base.Stop(false);
            Clear();
        }
        protected override bool CanSave(Earside earside)
        {
            return (MpoControl.IsDataAvailable);
        }
        protected override bool Save(Earside earside)
        {
            // Only a cached curve that has points can be saved.
            if (m_mpoCurveData[earside.Index()] != null && m_mpoCurveData[earside.Index()].Points != null)
            {
                var data = m_mpoCurveData[earside.Index()];
                // Emptying the slot before saving means each computed curve is saved at most once,
                // even if Save runs again for that side.
                m_mpoCurveData[earside.Index()] = null;
                return Save(earside, data);
            }
            return false;
        }
        private void OnTestSignalPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // This acts only when IsCalibrating has just been reported false: the core is reset
            // and the control's data is cleared.
            if (e.PropertyName == "IsCalibrating" && !TestSignal.IsCalibrating)
            {
                RemCore.Reset(false);
                MpoControl.Clear();
            }
        }
        private void OnTestFinished(bool saveData)
        {
            // When saveData is false, nothing is built or saved, but Stop still runs.
            if (saveData)
            {
                // Each enabled side has its curve built and then saved, left before right.
                if (IsEarsideEnabled(Earside.Left))
                {
                    MakeMpo(Earside.Left);
                    Save(Earside.Left);
                }

                if (IsEarsideEnabled(Earside.Right))
                {
                    MakeMpo(Earside.Right);
                    Save(Earside.Right);
                }
            }
            Stop();
        }
        private void Clear()
        {
            // This clears both the control's data and the live curves on the graph.
            MpoControl.Clear();
            LiveRemCurves.Clear();
        }
        #endregion

        protected override void SetCurveDataConditions(BaseRemCurveData curveData, Earside earside)
        {
            base.SetCurveDataConditions(curveData, earside);

            // The curve records the target level as its signal level, not the offset Level.
            curveData.Conditions.SignalLevel = TargetLevel;
        }

        private void MakeMpo(Earside earside)
        {
            var index = earside.Index();
            var points = MpoControl.MakeMpo(earside);

            if (points != null && points.Length > 0)
            {
                // The existing slot object is reused, or a new one is created on first use.
                m_mpoCurveData[index] = m_mpoCurveData[index] ?? new RemCurveData();
                m_mpoCurveData[index].Points = points;
                // The curve's colour depends on the target level.
                m_mpoCurveData[index].Color = MpoCurveData.GetMpoColor(TargetLevel);
                SetCurveDataConditions(m_mpoCurveData[index], earside);
            }
            else
            {
                // When the control returns null or no points, an existing slot loses its points,
                // so Save returns false for that side.
                if (m_mpoCurveData[index] != null)
                {
                    m_mpoCurveData[index].Points = null;
                }
            }
        }
        protected override void OnUpdateLiveCurves()
        {
            if (!m_isRunning) return;
            // For each enabled side, a curve is built from the base's live data with its dots
            // turned off, unlike saved MPO curves.
            for (int i = 0; i < Enum.GetValues(typeof(Earside)).Length; i++)
            {
                if (!IsEarsideEnabled(i)) continue;
                var earside = i.ToEarside();

                var viewModel = CreateRemCurveViewModel(m_remCurveData[i], earside, RemCurveType.HL);
                viewModel.ShowDots = false;
                LiveRemCurves.Add(viewModel);
            }
        }

        #endregion

        #region *** ITargetCalculatorControl Implemenation ***
        /// <summary>
        /// MPO has no target curves and no curve type toggle, so both members return null.
        /// </summary>
        public override Seldavex.MvvmTools.Collections.Interfaces.IObservableCollection<ITargetCurveViewModel> Targets => null;
        public override System.Windows.Input.ICommand ToggleCurveTypeCommand => null;
        #endregion


        #region *** Setup ***
        protected override ISetup GenerateSetup()
        {
            // Setup is the general group, bound to the MPO settings.
            return new BaseSetupViewModel(SettingsResources.General_Group, m_mpoSettings, TestId.MPO);
        }
        #endregion

        #region *** Views ***
        protected override FrameworkElement GenerateView()
        {
            return new Views.Mpo.MpoView(this);
        }
        #endregion

    }
}
