/*
 * States a Hit test reports, from level calibration through result, stop or failure.
 */
namespace Common.Interfaces.Core.Hit
{
    public enum HitTestState
    {
        Undefined,
        CalibratingLevel,
        Measuring,
        ResultReady, // Done
        CannotReachLevel,
        TooMuchNoise,
        Stopping,
        Stopped,
        OutputError,
        Error
    }
}
