#region Using Directives

using System.Collections.Generic;
using Common.Config.TestSettings.Common;
using Common.Interfaces.Core.Common;
using Common.Interfaces.Core.RemHit;
using Common.Interfaces.Enums;
using Common.Interfaces.Hardware;

#endregion

namespace Cores.Hit
{
    /// <summary>
    /// Defines the methods for HIT Core
    /// </summary>
    public interface IHitCore : IRemHitCore
    {
        #region Public properties
        /// <summary>
        /// Returns the last HIT session measurements data
        /// </summary>
        IRemHitCore.IResult ResultData { get; }
        /// <summary>
        /// Provides access to calibration services
        /// </summary>
        IHitCalibration HitCalibration { get; }
        /// <summary>
        /// Provides access to battery simulator
        /// </summary>
        IBatterySimulator BatterySimulator { get; }

        /// <summary>
        /// Nullable, so "not set" is kept apart from any real frequency.
        /// </summary>
        int? StartSweepFrequency { get; set; }

        /// <summary>
        /// Measurement settings the next start uses
        /// </summary>
        MeasurementSettings MeasurementSettings { get; set; }

        /// <summary>
        /// RMS stream of the reference and probe microphones
        /// </summary>
        event RmsStreamDataDelegate OnRmsStreamData;

        #endregion

        #region Public methods
        /// <summary>
        /// Performs sweep calibration of probe tube
        /// </summary>
        /// <param name="maxFrequency">Maximum frequency. Default - 12500</param>
        void StartSweepCalibration(int maxFrequency = 12500);

        /// <summary>
        /// Returns calculated calibration curve.
        /// </summary>
        IList<GainPoint> SweepCalibration { get; }
        #endregion

    }
}
