namespace Peldador.Gen2.PortableMEA {
    /// <summary>
    /// Reflex stimulus input
    /// </summary>
    public enum Input {
        /// <summary>
        /// None is the default value for an unset field.
        /// </summary>
        None,
        Tone
    }
}
