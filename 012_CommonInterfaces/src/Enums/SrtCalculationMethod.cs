namespace Common.Interfaces.Enums
{
    /// <summary>
    /// The Srt calculation method
    /// </summary>
    public enum SrtCalculationMethod
    {
        /// <summary>
        /// Undefined
        /// </summary>
        Undefined = 0,
        /// <summary>
        /// Zero means no method was chosen.
        /// </summary>
        LastScored = 1,
        BestScored = 2,
        Aproximate = 3,
        NormCurve = 4
    }
}
