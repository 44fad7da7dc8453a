namespace Peldador.Gen2.PortableMEA {
    /// <summary>
    /// The supported exam types for tympanogram and reflex measurements
    /// </summary>
    public enum ExamType {
        /// <summary>
        /// None is the default; only Tympanometry and Reflex name real exams.
        /// </summary>
        None,
        Tympanometry,
        Reflex
    }
}
