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
        SDT
    }
}
