/*
 * Progress and outcome of a probe response calibration, reported by
 * IProbeResponseCalibrator.State.
 */
namespace Common.Interfaces.Core.RemHit
{
    public enum TubeCalibratorState
    {
        Undefined,
        Calibrating,
        Success,
        Failure,
        Cancelled,
    }
}
