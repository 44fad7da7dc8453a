namespace Common.Config.TestSettings.Rem.Fitting.Enum
{
    /// <summary>
    /// FittingLanguage
    /// </summary>
    public enum FittingLanguage
    {
        /// <summary>
        /// Undefined
        /// </summary>
        Undefined,
        /// <summary>
        /// NonTonal
        /// </summary>
        NonTonal,
        /// <summary>
        /// Tonal
        /// </summary>
        Tonal
    }
}
