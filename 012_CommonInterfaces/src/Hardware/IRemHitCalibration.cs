using Common.Interfaces.Enums;

namespace Common.Interfaces.Hardware
{
    /// <summary>
    /// Handlers receive the ear side and which calibration type changed.
    /// </summary>
    public delegate void RemHitCalibrationChangedEvent(Earside earside, RemHitCalibrationType calType);

    /// <summary>The calibration of a REM/HIT device.</summary>
    public interface IRemHitCalibration
    {
        /// <summary>True when the calibration of the side (or of both ears) is present and usable.</summary>
        bool IsValid(Earside earside);
        string GetDeviceSerial(Earside earside);
        string GetSerial(Earside earside, RemHitCalibrationType calType);
        System.DateTime? GetCalibrationTime(Earside earside, RemHitCalibrationType calType);
    }

    /// <summary>
    /// Undefined comes first, so it is the zero default.
    /// </summary>
    public enum RemHitCalibrationType
    {
        Undefined,
        Reference,
        Probe,
        Coupler,
        Tube,
        Speaker,
        Sweep
    }
}
