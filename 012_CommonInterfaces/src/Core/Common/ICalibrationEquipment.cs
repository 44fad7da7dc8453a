using Common.Interfaces.Enums;
using Common.Interfaces.Setup;
using System;
using Newtonsoft.Json;
using Common.Interfaces.JsonConverters;

namespace Common.Interfaces.Core.Common
{
    /// <summary>
    /// Class that holds information about the calibration technician.
    /// </summary>
    public interface ICalibrationEquipment
    {
        /// <summary>
        /// Name and Serial identify the measuring instrument used for the calibration.
        /// </summary>
        string Name { get; set; }
        string Serial { get; set; }
        /// <summary>
        /// CalibrationDate is null when the instrument's own calibration date is unknown.
        /// </summary>
        DateTime? CalibrationDate { get; set; }
        string ToString();
    }
}
