/*
 * Process steps a level regulator reports through ProcessState, from finding the noise floor
 * through regulation and holding level, including the TooLow and TooHigh cases. IsStabilizing is
 * true only for Stabilizing.
 */
namespace Common.Interfaces.Core.RemHit
{
    public enum RegulationProcessState
    {
        Undefined,
        FindingNoiseFloor,
        FoundNoiseFloor,
        RegulationStarted,
        HoldLevelStarted,
        Stabilizing,
        WithinTolerance,
        TooLow,     // Driving criteria
        TooHigh,    // Driving criteria
        Reset,
    }

    public static class RegulationProcessStateExtensions
    {
        public static bool IsStabilizing(this RegulationProcessState state) => state == RegulationProcessState.Stabilizing;
    }
}
