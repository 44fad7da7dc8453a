namespace Peldador.Gen2.PortableMEA {
    /// <summary>
    /// Reflex stimulus mode
    /// </summary>
    public enum ReflexMode {
        /// <summary>
        /// None is the default value for an unset field.
        /// </summary>
        None,
        FixedIntensity,
        SeekThreshold
    }
}
