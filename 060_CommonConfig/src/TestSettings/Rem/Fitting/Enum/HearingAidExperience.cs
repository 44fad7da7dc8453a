namespace Common.Config.TestSettings.Rem.Fitting.Enum
{
    /// <summary>
    /// HearingAidExperience
    /// </summary>
    public enum HearingAidExperience
    {
        /// <summary>
        /// Undefined
        /// </summary>
        Undefined,
        /// <summary>
        /// Experienced
        /// </summary>
        Experienced,
        /// <summary>
        /// NewUser
        /// </summary>
        NewUser
    }
}
