/*
 * Lists REM test states: level calibration, measuring, three problem states, waiting for the user,
 * and ready.
 */
namespace Modules.RemModule.ViewModels.RemCommon
{
    public enum TestState
    {
        Undefined,
        CalibratingLevel,
        Measuring,
        CannotReachLevel,
        TooMuchNoise,
        ProbeLevelOverload,
        WaitingForUser,
        Ready
    }
}
