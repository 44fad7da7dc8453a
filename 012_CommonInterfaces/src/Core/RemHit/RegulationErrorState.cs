namespace Common.Interfaces.Core.RemHit
{
    /// <summary>
    /// Reason a regulation failed. Read together with RegulationProcessState.
    /// </summary>
    public enum RegulationErrorState
    {
        Undefined,
        /// <summary>
        /// The noise floor is too high to regulate.
        /// </summary>
        TooMuchNoise,
        /// <summary>
        /// CannotReachLevel: the target level cannot be reached.
        /// </summary>
        CannotReachLevel,
        NotIncreasing,
        /// <summary>
        /// ProbeLimitOverload: the probe limit has been overloaded.
        /// </summary>
        ProbeLimitOverload
    }
}
