namespace Peldador.Gen2.PortableMEA {
    /// <summary>
    /// The direction for changing stimulus intensity
    /// </summary>
    public enum Polarity {
        /// <summary>
        /// None is the default value for an unset field.
        /// </summary>
        None,
        Positive,
        Negative
    }
}
