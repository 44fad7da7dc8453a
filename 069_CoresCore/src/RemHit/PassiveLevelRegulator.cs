using System;
using System.ComponentModel;
using Common.Interfaces.Core.Common;
using Common.Interfaces.Core.RemHit;
using Common.Interfaces.Enums;
using Seldavex.MvvmTools.Helpers.Implementations;

namespace Cores.Core.RemHit
{
    /// <summary>
    /// Level regulator of the REM and HIT cores: from each new RMS value of the core (the reference
    /// microphone, or the probe with <see cref="UseProbeReference"/>) it moves the level of the core's
    /// test signal until the measured level is within <see cref="Tolerance"/> of the target
    /// (<see cref="TargetLevel"/> when set, else the core's level when the run started), then
    /// reports <see cref="RegulationState.LevelReached"/>; with <see cref="SignalLevel"/> set it holds the
    /// signal at that level instead. It reports an error when the level cannot
    /// rise further (at the output's maximum), when a rise of the signal leaves the measured level
    /// where it was once the core's latency has passed, and when the probe exceeds <see cref="ProbeLimit"/>. In the measure and passive
    /// modes it only reports whether the level is reached; inactive (or disabled by the core) it stops.
    /// </summary>
    public class PassiveLevelRegulator : PropertyChangeHelper, ILevelRegulator
    {
        /// <summary>Least rise [dB] of the measured level when the signal rose by more than <see cref="c_riseStep"/>.</summary>
        private const double c_leastRise = 1.0;
        private const double c_riseStep = 6.0;

        private LevelRegulatorMode m_mode;
        private RegulationState m_state;
        private RegulationProcessState m_processState;
        private RegulationErrorState m_errorState;
        private IRemHitCore m_core;
        private double m_targetLevel = double.NaN;
        private double? m_startTarget;
        private double? m_lastMeasured;
        private double m_lastRise;
        private int m_skipCycles;
        /// <summary>Until when readings may still be of the signal before its last move: the core's latency after it.</summary>
        private DateTime m_waitUntil;

        /// <summary>The core whose RMS values are regulated and whose signal level is moved.</summary>
        internal IRemHitCore Core
        {
            set
            {
                if (m_core != null)
                {
                    m_core.OnRms -= OnRms;
                    m_core.PropertyChanged -= OnCorePropertyChanged;
                }
                m_core = value;
                if (m_core != null)
                {
                    m_core.OnRms += OnRms;
                    m_core.PropertyChanged += OnCorePropertyChanged;
                }
            }
        }

        public LevelRegulatorMode Mode
        {
            get => m_mode;
            set
            {
                if (SetProperty(value, ref m_mode))
                {
                    Restart();
                    State = value == LevelRegulatorMode.Inactive ? RegulationState.Stop : RegulationState.Undefined;
                }
            }
        }

        /// <summary>
        /// The level to reach [dB SPL], which a level set makes the core's level (the signal starts at
        /// it); NaN (unset) regulates to the level the run started with.
        /// </summary>
        public double TargetLevel { get => m_targetLevel; set { m_targetLevel = value; if (m_core != null && !double.IsNaN(value)) m_core.Level = value; } }
        public double Tolerance { get; set; } = 1.0;
        public bool AutoStop { get; set; }
        /// <summary>The level [dB SPL] the test signal is held at while regulating; NaN (unset) regulates to the target.</summary>
        public double SignalLevel { get; set; } = double.NaN;

        public RegulationState State
        {
            get => m_state;
            private set
            {
                if (SetProperty(value, ref m_state))
                {
                    OnPropertyChanged(nameof(StateText));
                    OnPropertyChanged(nameof(IsLevelReached));
                }
            }
        }

        public string StateText => State.ToString();

        public RegulationProcessState ProcessState
        {
            get => m_processState;
            set => SetProperty(value, ref m_processState);
        }

        public RegulationErrorState ErrorState
        {
            get => m_errorState;
            set
            {
                if (SetProperty(value, ref m_errorState)) OnPropertyChanged(nameof(ErrorText));
            }
        }

        public string ErrorText => ErrorState.ToString();

        public void SkipCycle(int cycles = 1)
        {
            m_skipCycles += cycles;
        }

        public void Reset()
        {
            m_lastMeasured = null;
            ProcessState = RegulationProcessState.Reset;
            ErrorState = RegulationErrorState.Undefined;
            State = RegulationState.Undefined;
        }

        public bool IsLevelReached => State == RegulationState.LevelReached;
        public bool IsWithinTolerance => ProcessState == RegulationProcessState.WithinTolerance;
        public double? NoiseFloor => null;
        public double? ProbeLimit { get; set; }
        public bool UseProbeReference { get; set; }
        public double? AveragingTime { get; set; }
        public bool DetectReferenceMicrophone { get; set; }
        public event Action<double> NewRms;

        private void Restart()
        {
            m_startTarget = null;
            m_skipCycles = 0;
            m_waitUntil = DateTime.MinValue;
            Reset();
        }

        private void OnCorePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(IRemHitCore.IsRunning) && m_core.IsRunning) Restart();
        }

        /// <summary>One RMS value of the running core: the level is compared and, regulating, the signal moved.</summary>
        private void OnRms(Earside earside, double referenceRms, double probeRms)
        {
            if (m_core == null || !m_core.IsRunning || m_core.IsLevelRegulatorDisabled == true || m_mode == LevelRegulatorMode.Inactive || m_mode == LevelRegulatorMode.Undefined || m_mode == LevelRegulatorMode.Idle)
                return;
            // Both ears report the same reference: the first ear of the run is taken.
            if (earside != (m_core.ActiveRunningEarside == Earside.Right ? Earside.Right : Earside.Left))
                return;
            double measured = UseProbeReference ? probeRms : referenceRms;
            NewRms?.Invoke(measured);
            if (m_skipCycles > 0)
            {
                m_skipCycles--;
                return;
            }
            if (DateTime.Now < m_waitUntil)
                return;
            if (ProbeLimit != null && probeRms > ProbeLimit.Value)
            {
                Fail(RegulationErrorState.ProbeLimitOverload);
                return;
            }
            if (m_mode == LevelRegulatorMode.Regulate && !double.IsNaN(SignalLevel))
            {
                // RECD's ear run replays the coupler run's signal level.
                m_core.TestSignal.Level = SignalLevel;
                ProcessState = RegulationProcessState.WithinTolerance;
                State = RegulationState.LevelReached;
                return;
            }
            double target = !double.IsNaN(m_targetLevel) ? m_targetLevel : (m_startTarget ?? (m_startTarget = m_core.Level).Value);
            double error = target - measured;
            if (Math.Abs(error) <= Tolerance)
            {
                ProcessState = RegulationProcessState.WithinTolerance;
                ErrorState = RegulationErrorState.Undefined;
                State = RegulationState.LevelReached;
                m_lastMeasured = measured;
                return;
            }
            ProcessState = error > 0 ? RegulationProcessState.TooLow : RegulationProcessState.TooHigh;
            if (m_mode != LevelRegulatorMode.Regulate)
            {
                State = RegulationState.Regulating;
                return;
            }
            if (m_lastMeasured != null && m_lastRise > c_riseStep && measured - m_lastMeasured.Value < c_leastRise)
            {
                Fail(RegulationErrorState.NotIncreasing);
                return;
            }
            double level = m_core.TestSignal.Level;
            double next = Math.Max(m_core.TestSignal.MinLevel, Math.Min(m_core.TestSignal.MaxLevel, level + error));
            if (error > 0 && next <= level)
            {
                Fail(RegulationErrorState.CannotReachLevel);
                return;
            }
            m_lastRise = next - level;
            m_lastMeasured = measured;
            m_core.TestSignal.Level = next;
            State = RegulationState.Regulating;
            // The next value, and those measured within the pipeline's latency, may still be of the old level.
            m_skipCycles = 1;
            m_waitUntil = DateTime.Now.AddMilliseconds(m_core.TotalLatency);
        }

        private void Fail(RegulationErrorState errorState)
        {
            ErrorState = errorState;
            State = RegulationState.Error;
        }

        public void Dispose()
        {
            Core = null;
        }
    }
}
