using Common.Interfaces.Enums;

namespace Common.Interfaces.Hardware
{
    /// <summary>
    /// Handlers receive the ear side and which calibration type changed.
    /// </summary>
    public delegate void RemHitCalibrationChangedEvent(Earside earside, CalibrationType calType);

    /// <summary>
    /// Undefined comes first, so it is the zero default.
    /// </summary>
    public enum CalibrationType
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
