namespace Peldador.Gen2.PortableMEA {
    /// <summary>
    /// The ear/side for tests and exams
    /// </summary>
    public enum Side {
        /// <summary>
        /// None is the default value when no ear is set.
        /// </summary>
        None,
        Left,
        Right,
    }
}
