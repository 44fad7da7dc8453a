using System.Collections.Generic;
using Common.Interfaces.Enums;

namespace Cores.Core.Aud
{
    /// <summary>
    /// One row of a printed calibration table: a frequency (or a signal without frequency) with its
    /// calibration offset and, for tone rows, the narrow-band noise offset at the same frequency.
    /// </summary>
    public class CalibrationResult
    {
        public SignalType Signal { get; set; }

        public string Label { get; set; }

        public int Frequency { get; set; }

        public double Offset { get; set; }

        public double? NBN { get; set; }
    }

    /// <summary>
    /// A printed calibration table of one earphone: its title and rows.
    /// </summary>
    public class CalibrationInfo
    {
        public string Label { get; set; }

        public IList<CalibrationResult> Result { get; set; }
    }

    /// <summary>
    /// The heading lines of a printed calibration report.
    /// </summary>
    public class CalibrationInformationDisplay
    {
        public string Title { get; set; }

        public string Transducer { get; set; }

        public string SerialNumber { get; set; }

        public string CalibrationTime { get; set; }

        public string NextCalibration { get; set; }

        public string DeviceName { get; set; }

        public string DeviceSerial { get; set; }

        public string Equipment { get; set; }

        public string Operator { get; set; }
    }
}
