namespace Common.Config.TestSettings.Rem.Fitting.Enum
{
    /// <summary>
    /// FittingEnvironmentType
    /// </summary>
    public enum FittingEnvironmentType
    {
        /// <summary>
        /// Undefined
        /// </summary>
        Undefined,
        /// <summary>
        /// Quiet
        /// </summary>
        Quiet,
        /// <summary>
        /// Noise
        /// </summary>
        Noise
    }
}
