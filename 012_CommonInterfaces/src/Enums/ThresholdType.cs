namespace Common.Interfaces.Enums
{
    /// <summary>
    /// Undefined is zero, the default.
    /// </summary>
    public enum ThresholdType
    {
        Undefined,
        Threshold,
        UCL,
        MCL,
        SDT,
        /// <summary>A threshold with a hearing aid, e.g. one a simulator sets.</summary>
        Aided
    }
}
