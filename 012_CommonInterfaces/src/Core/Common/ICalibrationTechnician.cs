using Common.Interfaces.Setup;
using Newtonsoft.Json;

namespace Common.Interfaces.Core.Common
{
    /// <summary>
    /// Class that holds information about the calibration technician.
    /// </summary>
    public interface ICalibrationTechnician
    {
        /// <summary>
        /// All fields are read-only and are used to print calibration reports.
        /// </summary>
        string Name { get;}
        string Address { get; }
        string Phone { get; }
        string HomePage { get; }

        /// <summary>
        /// When multiline is true, each field is put on its own line for printed reports.
        /// </summary>
        string ToString(bool multiline = false);
        string ToString();
    }
}
