using Common.Interfaces.Core.Common;
using System;
using System.ComponentModel;

namespace Common.Interfaces.Core.RemHit
{
    /// <summary>
    /// Drives the output so the measured level reaches TargetLevel within Tolerance. It reports its
    /// state through the properties below.
    /// </summary>
    public interface ILevelRegulator : INotifyPropertyChanged, IDisposable
    {
        #region Properties
        LevelRegulatorMode Mode {get; set;}
		/// <summary>
		/// TargetLevel and Tolerance together define the band IsWithinTolerance checks.
		/// </summary>
		double TargetLevel { get; set; }
		double Tolerance { get; set; }
        /// <summary>
        /// When set, regulation is allowed to stop on its own.
        /// </summary>
        bool AutoStop { get; set; }
        
        #region Gain properties

        /// <summary>
        /// Gets or sets the desired signal level.
        /// </summary>
        /// <exception cref="ArgumentOutOfRangeException">Valid value between -70.0 and 0.0 dB.</exception>
		double SignalLevel { get; set; }
        #endregion

        #region Regulation status
        /// <summary>
        /// Gets the regulation state
        /// </summary>
		RegulationState State { get; }

        /// <summary>
        /// Gets the state as a readable string
        /// </summary>
        string StateText { get; }

        /// <summary>
        /// Gets or sets the process state
        /// </summary>
        RegulationProcessState ProcessState { get; set; }

        /// <summary>
        /// Gets or sets the error state
        /// </summary>
        RegulationErrorState ErrorState { get; set; }

        /// <summary>
        /// Gets the error state as a readable string
        /// </summary>
        string ErrorText { get; }
        #endregion
        #endregion

        #region Methods
        /// <summary>
        /// Tells the level regulator to skip a cycle.
        /// </summary>
        /// <param name="cycles">The number of cycles to skip</param>
        void SkipCycle(int cycles = 1);

        /// <summary>
        /// Resets the level regulator, clearing the possibly stored noise floor.
        /// </summary>
        void Reset();
        #endregion

        #region Calculated Read only values

        /// <summary>
        /// Gets whether the target level has been achieved.
        /// </summary>
        bool IsLevelReached { get; }

        /// <summary>
        /// Gets whether we are withing target level and tolerance.
        /// </summary>
        bool IsWithinTolerance { get; }

        /// <summary>
        /// Get the noisefloor, Null if nothing yet.
        /// </summary>
        double? NoiseFloor { get; }

        /// <summary>
        /// Gets or sets the probe limit applied to the level regulator calculations.
        /// </summary>
        double? ProbeLimit { get; set; }

        /// <summary>
        /// Gets or sets wether to use probe reference or tube reference for the level regulator.
        /// </summary>
        bool UseProbeReference { get; set; }

        /// <summary>
        /// Gets or sets the averaging time.
        /// If null the level regulator default is used.
        /// </summary>
        double? AveragingTime { get; set; }

        /// <summary>
        /// Gets or sets if to detect if the user is touching the reference mic.
        /// </summary>
        bool DetectReferenceMicrophone { get; set; }
        #endregion

        #region Events
        /// <summary>
        /// Raised with each new RMS value the regulator works from.
        /// </summary>
        event Action<double> NewRms;
        #endregion
    }
}
