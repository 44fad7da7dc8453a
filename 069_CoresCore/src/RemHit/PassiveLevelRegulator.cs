using System;
using Common.Interfaces.Core.Common;
using Common.Interfaces.Core.RemHit;
using Common.Interfaces.Enums;
using Seldavex.MvvmTools.Helpers.Implementations;

namespace Cores.Core.RemHit
{
    /// <summary>
    /// Regulation state of the REM and HIT tests: the mode they set and the state the regulation
    /// reached. It regulates nothing itself: inactive it stops, in any other mode the state stays
    /// undefined.
    /// </summary>
    public class PassiveLevelRegulator : PropertyChangeHelper, ILevelRegulator
    {
        private LevelRegulatorMode m_mode;
        private RegulationState m_state;

        public LevelRegulatorMode Mode
        {
            get => m_mode;
            set
            {
                if (SetProperty(value, ref m_mode))
                {
                    State = value == LevelRegulatorMode.Inactive ? RegulationState.Stop : RegulationState.Undefined;
                }
            }
        }

        public double TargetLevel { get; set; }
        public double Tolerance { get; set; }
        public bool AutoStop { get; set; }
        public double SignalLevel { get; set; }

        public RegulationState State
        {
            get => m_state;
            private set => SetProperty(value, ref m_state);
        }

        public string StateText => State.ToString();
        public RegulationProcessState ProcessState { get; set; }
        public RegulationErrorState ErrorState { get; set; }
        public string ErrorText => ErrorState.ToString();

        public void SkipCycle(int cycles = 1)
        {
        }

        public void Reset()
        {
            ProcessState = RegulationProcessState.Undefined;
            ErrorState = RegulationErrorState.Undefined;
            State = RegulationState.Undefined;
        }

        public bool IsLevelReached => State == RegulationState.LevelReached;
        public bool IsWithinTolerance => IsLevelReached;
        public double? NoiseFloor => null;
        public double? ProbeLimit { get; set; }
        public bool UseProbeReference { get; set; }
        public double? AveragingTime { get; set; }
        public bool DetectReferenceMicrophone { get; set; }
        public event Action<double> NewRms;

        public void Dispose()
        {
        }
    }

    /// <summary>
    /// Open-fit precalibration that stays inactive and never calibrated: the HIT box measures in a
    /// closed coupler, and the REM core has no open-fit calibrator of its own.
    /// </summary>
    public class InactiveOpenFitControl : PropertyChangeHelper, IOpenFitControl
    {
        public ILevelRegulator LevelRegulator { private get; set; }
        public ITestSignal TestSignal { private get; set; }

        public void Calibrate(Earside earside, ProbePoint[] points)
        {
        }

        public void Process(Earside earside, ProbePoint[] points)
        {
        }

        public bool SetSignalLevel() => false;
        public bool IsActive { get; set; }
        public bool IsCalibrated => false;
        public bool IsEarsideCalibrated(Earside? earside) => false;

        public void ClearCalibration()
        {
        }

        public bool IsCalibrating => false;
        public bool Recalibrate { get; set; }

        public void ClearAll()
        {
        }
    }
}
