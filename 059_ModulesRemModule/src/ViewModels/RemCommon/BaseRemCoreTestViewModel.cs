using System;
using System.ComponentModel;
using System.Windows.Input;
using Common.Config.TestSettings.Common;
using Common.Config.TestSettings.Rem;
using Common.Config.TestSettings.Rem.Common;
using Common.Interfaces.Core.Common;
using Common.Interfaces.Core.Rem;
using Common.Interfaces.Core.RemHit;
using Common.Interfaces.Enums;
using Common.Interfaces.Playlists;
using Common.SuiteTools;
using Modules.BaseModule.ViewModels;
using Modules.BaseModule.ViewModels.RemHit;
using Seldavex.MvvmTools.Commands;

namespace Modules.RemModule.ViewModels.RemCommon
{
    /// <summary>
    /// Base of the tests that measure through the REM core: the signal and its level, start and
    /// stop of the core for the ears to measure, progress and state while running, and the core's
    /// own stop (auto stop) ending the test with its data saved.
    /// </summary>
    public abstract class BaseRemCoreTestViewModel : BaseTestViewModel
    {
        protected readonly BaseRemViewModel m_remViewModel;
        protected bool m_isRunning;
        protected int m_level = 65;
        protected int? m_autoTestLevel;
        protected bool m_autoStop;
        private SignalType m_signalType = SignalType.None;
        private TestState m_testState;
        private double m_progress;
        private bool m_useDualPlot;
        private string m_informationText;

        protected BaseRemCoreTestViewModel(BaseRemViewModel remViewModel, TestId testId)
            : base(remViewModel.ModuleController, testId)
        {
            m_remViewModel = remViewModel;
            m_useDualPlot = remViewModel.GeneralRemSettings?.UseDualPlot ?? false;
            StartCommand = new ManualCommand(() => Start(true), () => CanStart && !IsRunning);
            StopCommand = new ManualCommand(() => Stop(), () => IsRunning);
        }

        #region Module and core

        public BaseRemViewModel RemViewModel => m_remViewModel;

        public IRemHitCore RemCore => m_remViewModel.RemHitCore;

        public RemSettings RemSettings => m_remViewModel.RemSettings;

        public GeneralRemSettings GeneralRemSettings => m_remViewModel.GeneralRemSettings;

        public MeasurementSettings MeasurementSettings => m_remViewModel.MeasurementSettings;

        public IPlaylistManager PlaylistManager => m_remViewModel.PlaylistManager;

        public ITestSignal TestSignal => RemCore?.TestSignal;

        public ILevelRegulator LevelRegulator => RemCore?.LevelRegulator;

        public IOpenFitControl OpenFitControl => RemCore?.OpenFitControl;

        public ProbeStateMonitorViewModels ProbeStateMonitorViewModels => m_remViewModel.ProbeStateMonitorViewModels;

        public virtual RemSignalsViewModel RemSignalsViewModel => m_remViewModel.RemSignalsViewModel;

        public ISignalsViewModel SignalsViewModel => RemSignalsViewModel;

        #endregion

        #region Signal and level

        public virtual SignalType SignalType
        {
            get => m_signalType == SignalType.None ? RemSignalsViewModel?.SignalType ?? m_signalType : m_signalType;
            set
            {
                if (!SetProperty(value, ref m_signalType)) return;
                if (IsActive && TestSignal != null) TestSignal.SignalType = value;
                OnSignalChanged();
            }
        }

        protected virtual void OnSignalChanged()
        {
        }

        public virtual int Level
        {
            get => m_level;
            set
            {
                if (value == m_level) return;
                m_level = value;
                if (IsActive && RemCore != null) RemCore.Level = value;
                OnPropertyChanged(nameof(Level));
                OnLevelChanged(value);
            }
        }

        protected virtual void OnLevelChanged(int level)
        {
        }

        private LevelStatus m_levelStatus = LevelStatus.DB;

        public virtual LevelStatus LevelStatus
        {
            get => m_levelStatus;
            set => SetProperty(value, ref m_levelStatus);
        }

        /// <summary>Range of the level: percent of the signal's range, or the test signal's range [dB SPL].</summary>
        public int MinLevel => LevelStatus.IsPercent() ? 0 : (int)(TestSignal?.MinLevel ?? 0);

        public int MaxLevel => LevelStatus.IsPercent() ? 100 : (int)(TestSignal?.MaxLevel ?? 0);

        public virtual bool IsLevelEnabled => LevelStatus != LevelStatus.Hidden && LevelStatus != LevelStatus.Undefined;

        /// <summary>The signal level is calibrated (not being calibrated now).</summary>
        protected virtual bool IsSignalCalibrated => !(TestSignal?.IsCalibrating ?? false);

        /// <summary>The user chose to measure without calibrating the signal first.</summary>
        protected bool IsSignalCalibrationBypassed => RemCore?.BypassSignalCalibration == true;

        /// <summary>Tells the views that the level's status (and so whether it can be set) may have changed.</summary>
        protected virtual void UpdateLevelStatus()
        {
            OnPropertyChanged(nameof(LevelStatus));
            OnPropertyChanged(nameof(IsLevelEnabled));
        }

        /// <summary>The level [dB SPL] the reference microphone of an ear measures.</summary>
        protected double GetRefLevel(Earside earside)
        {
            var rms = RemCore?.ReferenceRms;
            int index = earside.Index();
            return rms != null && index >= 0 && index < rms.Length ? rms[index] : m_level;
        }

        /// <summary>Whether the level's context menu offers to measure without signal calibration.</summary>
        public virtual bool CanBypassSignalCalibration => false;

        #endregion

        #region State

        public bool UseDualPlot
        {
            get => m_useDualPlot;
            set => SetProperty(value, ref m_useDualPlot);
        }

        public bool CanStart => m_remViewModel.CanStart;

        /// <summary>Whether the RECD coupler correction is applied to the measurement (kept by the module).</summary>
        public bool UseCoupler
        {
            get => m_remViewModel.UseCoupler;
            set
            {
                m_remViewModel.UseCoupler = value;
                OnPropertyChanged(nameof(UseCoupler));
            }
        }

        public virtual bool IsRunning
        {
            get => m_isRunning;
            protected set
            {
                if (SetProperty(value, ref m_isRunning)) UpdateCommands();
            }
        }

        protected virtual bool IsAutoStop => m_autoStop;

        public TestState TestState
        {
            get => m_testState;
            set => SetProperty(value, ref m_testState);
        }

        /// <summary>Part of the measurement done, 0..1.</summary>
        public double Progress
        {
            get => m_progress;
            protected set => SetProperty(value, ref m_progress);
        }

        public string InformationText
        {
            get => m_informationText;
            set => SetProperty(value, ref m_informationText);
        }

        protected void UpdateProgress() => Progress = RemCore?.TestProgress ?? 0;

        public ManualCommand StartCommand { get; }

        public ManualCommand StopCommand { get; }

        protected virtual void UpdateCommands()
        {
            StartCommand.Update();
            StopCommand.Update();
            OnPropertyChanged(nameof(CanStart));
        }

        /// <summary>A single-ear test measures the selected ear only, never both.</summary>
        protected virtual bool IsSingleEarside => false;

        /// <summary>The ears a start measures: the selected ear, or both in dual plot.</summary>
        protected Earside MeasuredEarside => UseDualPlot && !IsSingleEarside ? Earside.Both : Earside;

        /// <summary>The ears measured now: those the core runs on, else those a start measures.</summary>
        private Earside EnabledEarside => IsRunning ? RemCore?.ActiveRunningEarside ?? MeasuredEarside : MeasuredEarside;

        public bool IsEarsideEnabled(Earside earside) => EnabledEarside.Includes(earside);

        /// <summary>Whether the ear of the index (0 = left, 1 = right) is measured; false for any other index.</summary>
        public bool IsEarsideEnabled(int side) => EnabledEarside.Includes(side);

        #endregion

        #region Activation

        public override void Activate(bool resetTest = true)
        {
            if (IsActive) return;
            // The signal picked in the side panel is set on the core's test signal while the test is active.
            RemSignalsViewModel.TestSignal = TestSignal;
            RemSignalsViewModel.IsActive = true;
            base.Activate(resetTest);
            if (RemCore != null)
            {
                RemCore.Level = m_level;
                RemCore.PropertyChanged -= OnRemCorePropertyChanged;
                RemCore.PropertyChanged += OnRemCorePropertyChanged;
            }
            m_remViewModel.PropertyChanged -= OnRemViewModelCanStartChanged;
            m_remViewModel.PropertyChanged += OnRemViewModelCanStartChanged;
            UpdateCommands();
        }

        public override void Deactivate(bool resetTest = true)
        {
            if (IsRunning) Stop(false);
            if (RemCore != null) RemCore.PropertyChanged -= OnRemCorePropertyChanged;
            m_remViewModel.PropertyChanged -= OnRemViewModelCanStartChanged;
            RemSignalsViewModel.IsActive = false;
            base.Deactivate(resetTest);
        }

        private void OnRemViewModelCanStartChanged(object sender, PropertyChangedEventArgs args)
        {
            if (args.PropertyName == nameof(BaseRemViewModel.CanStart)) UpdateCommands();
        }

        private void OnRemCorePropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            switch (args.PropertyName)
            {
                // The core stopped by itself (auto stop): the test ends and saves its data.
                case nameof(IRemHitCore.IsRunning):
                    if (IsRunning && !RemCore.IsRunning) Stop(true);
                    break;
                case nameof(IRemHitCore.TestProgress):
                    if (IsAutoStop) UpdateProgress();
                    break;
            }
        }

        #endregion

        #region Start / Stop

        public virtual void Start(bool autoStop) => Start(MeasuredEarside, autoStop);

        /// <summary>
        /// Starts the core for <paramref name="earside"/>; false when the test refuses to start or
        /// the core can't (its message is shown).
        /// </summary>
        public virtual bool Start(Earside earside, bool autoStop = true)
        {
            if (IsRunning || RemCore == null) return false;
            if (!PreStart(earside)) return false;
            SubscribeDataEvents();
            RemCore.Level = m_level;
            m_autoStop = autoStop;
            m_isRunning = true;
            if (!RemCore.Start(out Exception exception, autoStop, earside))
            {
                m_isRunning = false;
                UnsubscribeDataEvents();
                if (exception != null) SuiteProps.WarningMessageBox(exception.Message);
                return false;
            }
            // The curve data is made for the ears the core now runs on.
            OnCreateCurveData();
            TestState = TestState.Measuring;
            Progress = 0;
            OnPropertyChanged(nameof(IsRunning));
            UpdateCommands();
            OnStarted(autoStop);
            return true;
        }

        public virtual void Stop(bool saveData = true)
        {
            if (!IsRunning) return;
            UnsubscribeDataEvents();
            m_isRunning = false;
            RemCore?.Stop();
            TestState = TestState.Ready;
            OnPropertyChanged(nameof(IsRunning));
            UpdateCommands();
            OnStopped(saveData);
            m_autoTestLevel = saveData ? m_autoTestLevel : null;
        }

        protected virtual bool PreStart(Earside earside) => true;

        protected virtual void OnStarted(bool autoStop)
        {
        }

        protected virtual void OnStopped(bool saveData)
        {
        }

        protected virtual void OnCreateCurveData()
        {
        }

        protected virtual void SubscribeDataEvents()
        {
        }

        protected virtual void UnsubscribeDataEvents()
        {
        }

        public virtual void Reset(bool softReset = false)
        {
            if (IsRunning) Stop(false);
            RemCore?.Reset(!softReset);
        }

        #endregion
    }
}
