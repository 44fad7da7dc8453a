using System;

namespace Peldador.Gen2.PortableMEA.Interfaces {
    /// <summary>
    /// Information about the device's calibration.
    /// </summary>
    public interface ICalibrationInfo {
        /// <summary>
        /// Gets the calibration date.
        /// </summary>
        /// <value>
        /// The calibration date(in UTC), null if not available.
        /// </value>
        DateTime? CalibrationDate { get; }

        /// <summary>
        /// Gets the calibration validity in days.
        /// </summary>
        /// <value>
        /// The calibration validity day, null if not available.
        /// </value>
        int? CalibrationValidity { get; }
    }
}
