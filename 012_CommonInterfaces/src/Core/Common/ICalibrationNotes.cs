using Common.Interfaces.Enums;
using Common.Interfaces.Setup;
using Newtonsoft.Json;
using Common.Interfaces.JsonConverters;

namespace Common.Interfaces.Core.Common
{
    /// <summary>
    /// Class that holds information about the calibration exam for when dealing with audiometer calibrations.
    /// </summary>
    public interface ICalibrationNotes
    {
        /// <summary>
        /// Both members are read-only, so the notes only carry the equipment and technician
        /// objects.
        /// </summary>
        ICalibrationEquipment Equipment { get; }
        /// <summary>
        /// Technician identifies who performed the calibration.
        /// </summary>
        ICalibrationTechnician Technician { get; }
    }
}
