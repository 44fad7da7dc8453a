namespace Common.Interfaces.Enums
{
    /// <summary>
    /// Audiometry results
    /// </summary>
    public enum AudStatus
    {
        /// <summary>
        /// Zero is the default for unset results.
        /// </summary>
        Undefined = 0,

        /// <summary>
        /// The patient has heard this sound
        /// </summary>
        Heard = 1,

        /// <summary>
        /// The patient has not heard this sound
        /// </summary>
        NotHeard = 2,

        /// <summary>
        /// The patient has not responded to this sound
        /// </summary>
        NoResponse = 3,

        /// <summary>
        /// The test has been skipped
        /// </summary>
        DidNotTest = 4,

        /// <summary>
        /// The test could not be performed
        /// </summary>
        CouldNotTest = 5,

        /// <summary>
        /// The hearing is better than indicated level
        /// </summary>
        BetterThan = 6,

        /// <summary>
        /// The level is not measured but estimated from the neighbouring points
        /// </summary>
        Estimated = 7,

        /// <summary>
        /// Loudness balance: left ear failed
        /// </summary>
        LeftEarFailed = 8,

        /// <summary>
        /// Loudness balance: right ear failed
        /// </summary>
        RightEarFailed = 9,

        /// <summary>
        /// VRA: the response could not be judged
        /// </summary>
        Uncertain = 10
    }
}
