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

    public static class ThresholdTypeExtensions
    {
        /// <summary>
        /// True for the thresholds that are measured as scores over levels (threshold, aided), false
        /// for the single comfort and discomfort levels.
        /// </summary>
        public static bool IsLikeThreshold(this ThresholdType type) => type == ThresholdType.Threshold || type == ThresholdType.Aided;
    }
}
