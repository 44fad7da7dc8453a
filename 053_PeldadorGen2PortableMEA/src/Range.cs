namespace Peldador.Gen2.PortableMEA {
    /// <summary>
    /// The range of a stimulus measurement
    /// </summary>
    public enum Range {
        /// <summary>
        /// None is the default, separate from InRange, which is a measured result.
        /// </summary>
        None,
        InRange,
        BelowRange,
        AboveRange
    }
}
