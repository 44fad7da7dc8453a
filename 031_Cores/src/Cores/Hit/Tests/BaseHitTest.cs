/*
 * Base for hit tests: it holds the HitControl and its core, configures the core's signal, level
 * and settings when a test starts, and turns core and level-regulator property changes into
 * TestState values and Stop calls. Start runs with autoStop true and StartMsc with false; the
 * public Stop ends without saving a result, while a core that stops by itself triggers Stop with
 * its own result flag. Level, Frequency and SignalType resolve as explicit value, then subclass
 * default, then class constant, and each setter pushes the value to the core. Subclasses hook in
 * through OnStart, OnStop, OnLevelReached, ProcessResult and ProcessLiveData.
 */
using System;
using System.ComponentModel;
using Common.Config.TestSettings.Common;
using Common.Interfaces.Core.Common;
using Common.Interfaces.Core.Hit;
using Common.Interfaces.Core.RemHit;
using Common.Interfaces.Enums;
using Seldavex.MvvmTools.Helpers;
using Seldavex.MvvmTools.Helpers.Implementations;

namespace Cores.Hit.Tests
{
    internal abstract class BaseHitTest : PropertyChangeHelper, IHitTest
    {
        private const int c_defaultFrequency = 1000;
        private const double c_defaultLevel = 60;
        private const HitSignalType c_DefaultSignalType = HitSignalType.Tone;

        /// <summary>Band [octaves] around a tone that its output is read from: a sixth of an octave.</summary>
        internal const double c_toneRmsBandwidth = 10.0 / 60;

        protected HitControl m_hitControl;
        protected IHitCore m_hitCore;
        protected bool m_isRunning;
        protected bool m_autoStop;
        protected bool m_isMsc;
        protected HitOutputType m_outputType = HitOutputType.FF;
        protected int? m_frequency;
        protected double? m_level;
        protected HitSignalType? m_signalType;
        protected HitTestState m_state;
        /// <summary>
        /// Null means TestProgress follows the core's progress; Start resets it to null.
        /// </summary>
        protected double? m_progress;


        #region Initialization

        public BaseHitTest(HitControl hitControl)
        {
            m_hitControl = hitControl;
            m_hitCore = m_hitControl.HitCoreInt;
        }

        /// <summary>
        /// Replacing the core first detaches the handlers from the old one; the new one is
        /// subscribed by the next Start that finds the test not running.
        /// </summary>
        internal IHitCore HitCore
        {
            get => m_hitCore;
            set
            {
                if (m_hitCore != null)
                {
                    SubscribeEvents(false);
                }

                m_hitCore = value;
            }
        }

        protected virtual HitSignalType? DefaultSignalType => null;
        protected virtual int? DefaultFrequency => null;
        protected virtual double? DefaultLevel => null;
        protected HitControl HitControl => m_hitControl;

        #endregion

        #region EventHandling

        /// <summary>
        /// Subscribing first unsubscribes, so repeated calls leave one handler of each.
        /// </summary>
        private void SubscribeEvents(bool subscribe)
        {
            if (subscribe)
            {
                SubscribeEvents(false);
                m_hitCore.PropertyChanged += OnHitCorePropertyChanged;
                m_hitCore.LevelRegulator.PropertyChanged += OnLevelRegulatorPropertyChanged;
            }
            else
            {
                m_hitCore.PropertyChanged -= OnHitCorePropertyChanged;
                m_hitCore.LevelRegulator.PropertyChanged -= OnLevelRegulatorPropertyChanged;
            }
        }

        #endregion

        public void Start()
        {
            m_isMsc = false;
            Start(true);
        }

        public void StartMsc()
        {
            m_isMsc = true;
            Start(false);
        }

        public bool IsMsc => m_isMsc;

        public void Stop()
        {
            Stop(false);
            m_isMsc = false;
        }

        protected virtual void OnStart()
        {
        }

        protected virtual void OnStop()
        {
        }

        /// <summary>
        /// Called (at most once) when the required level is reached
        /// </summary>
        protected virtual void OnLevelReached()
        {
        }

        protected virtual MeasurementSettings MeasurementSettings => m_hitControl.HitSettings.MeasurementSettings;

        protected virtual void Start(bool autoStop)
        {
            // A running test restarted in the same mode does nothing; in the other mode only the
            // core is restarted, without configuring it again.
            if (m_isRunning && autoStop == m_autoStop)
            {
                return;
            }

            if (!m_isRunning)
            {
                HitCore.MeasurementSettings = MeasurementSettings;
                SubscribeEvents(true);
                // A test starts regulating, whatever an earlier test left (attack/release and I/O disable it).
                HitCore.IsLevelRegulatorDisabled = null;
                HitCore.LevelRegulator.Mode = LevelRegulatorMode.Regulate;
                HitCore.TestSignal.OutputType = (OutputType)OutputType;
                HitCore.TestSignal.SignalType = (SignalType)SignalType;
                HitCore.TestSignal.Frequency = Frequency;
                HitCore.Level = Level;
                HitCore.UseInlineSpeakerCalibration =
                    m_hitControl.HitSettings.GeneralHitSettings.UseInlineSpeakerCalibration;
                OnStart();
                if (HitCore.OpenFitControl.IsActive)
                {
                    HitCore.OpenFitControl.SetSignalLevel();
                }
            }

            m_progress = null;
            HitCore.Start(autoStop);

            m_autoStop = autoStop;
            IsRunning = true;
        }

        protected virtual void Stop(bool saveResult)
        {
            if (!m_isRunning)
            {
                return;
            }

            // Handlers are removed before the core is stopped, so an IsRunning change raised by
            // the core cannot call Stop again while this call runs.
            SubscribeEvents(false);
            HitCore.Stop(Earside.Both);

            // ResultReady is set only when the result is saved; otherwise the test ends Stopped.
            if (saveResult && ProcessResult())
            {
                TestState = HitTestState.ResultReady;
            }
            else
            {
                TestState = HitTestState.Stopped;
            }

            OnStop();
            IsRunning = false;
            System.GC.Collect();
        }

        public bool IsRunning
        {
            get => m_isRunning;
            protected set => SetProperty(value, ref m_isRunning);
        }

        public virtual ProbePoint[] ResultData => HitCore.ResultData?.Points;

        public event Action<ProbePoint[]> LiveDataReady;

        /// <summary>
        /// The base test keeps no result, so a saved stop still ends in Stopped unless a subclass
        /// overrides this.
        /// </summary>
        protected virtual bool ProcessResult()
        {
            return false;
        }

        protected virtual bool NeedLiveData => LiveDataReady != null;

        protected virtual void ProcessLiveData(ProbePoint[] points)
        {
            LiveDataReady?.Invoke(points);
        }

        public virtual double Level
        {
             // With no value set and no subclass default, Level is 60 and Frequency is 1000.
             get => m_level ?? DefaultLevel ?? c_defaultLevel;
             set
             {
                 SetProperty(value, ref m_level);
                 HitCore.Level = Level;
             }
        }

        public virtual int Frequency
        {
            get => m_frequency ?? DefaultFrequency ?? c_defaultFrequency;
            set
            {
                SetProperty(value, ref m_frequency);
                HitCore.TestSignal.Frequency = Frequency;
            }
        }

        public HitSignalType SignalType
        {
            get => m_signalType ?? DefaultSignalType ?? c_DefaultSignalType;
            set
            {
                SetProperty(value, ref m_signalType);
                HitCore.TestSignal.SignalType = (SignalType)m_signalType.Value;
            }
        }

        public HitOutputType OutputType
        {
            get => m_outputType;
            set
            {
                // Only FF and TeleLoop are accepted; any other value throws before anything is
                // stored or sent to the core.
                switch (value)
                {
                    case HitOutputType.FF:
                    case HitOutputType.TeleLoop:
                        SetProperty(value, ref m_outputType);
                        HitCore.TestSignal.OutputType = (OutputType)m_outputType;
                        break;
                    default:
                        throw new ArgumentException($"Invalid HitOutputType {value}");
                }
            }
        }

        public virtual HitTestState TestState
        {
            get => m_state;
            set => SetProperty(value, ref m_state);
        }

        public virtual double TestProgress
        {
            get => m_progress ?? HitCore.TestProgress;
            protected set => SetProperty(value, ref m_progress);
        }

        public IPrecalibrationControl Precalibrator => HitCore.OpenFitControl;

        private void OnHitCorePropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            switch (args.PropertyName)
            {
                // When the core stops on its own, the test stops and saves a result if the core
                // reports one ready.
                case nameof(m_hitCore.IsRunning):
                    if (!HitCore.IsRunning)
                    {
                        Stop(HitCore.IsResultReady);
                    }

                    break;

                case nameof(m_hitCore.TestProgress):
                    // Re-raised as this test's TestProgress, which mirrors the core's value while
                    // m_progress is null.
                    OnPropertyChanged(nameof(TestProgress));
                    break;
            }
        }

        /// <summary>
        /// ErrorState changes arrive separately from State changes and set CannotReachLevel or
        /// OutputError first, which a later Error state then keeps.
        /// </summary>
        private void OnLevelRegulatorPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            switch (args.PropertyName)
            {
                case nameof(m_hitCore.LevelRegulator.State):
                    switch (m_hitCore.LevelRegulator.State)
                    {
                        case RegulationState.Regulating:
                            TestState = HitTestState.Measuring;
                            break;

                        case RegulationState.LevelReached:
                            // Reaching the level moves the test to Stopping and lets the subclass
                            // react through OnLevelReached.
                            TestState = HitTestState.Stopping;
                            OnLevelReached();
                            break;

                        case RegulationState.Error:
                            // A regulator error ends the test in the error's state (Error for one
                            // that names none).
                            var errorState = TestState == HitTestState.CannotReachLevel || TestState == HitTestState.OutputError ? TestState : HitTestState.Error;
                            Stop(false);
                            TestState = errorState;
                            break;
                    }

                    break;

                case nameof(m_hitCore.LevelRegulator.ErrorState):
                    switch (m_hitCore.LevelRegulator.ErrorState)
                    {
                        case RegulationErrorState.TooMuchNoise:
                        case RegulationErrorState.CannotReachLevel:
                            TestState = HitTestState.CannotReachLevel;
                            break;

                        case RegulationErrorState.ProbeLimitOverload:
                            TestState = HitTestState.OutputError;
                            break;

                        default:
                            break;
                    }

                    break;
            }
        }
    }
}
