namespace Peldador.Gen2.PortableMEA {
    /// <summary>
    /// The admittance compensation
    /// </summary>
    public enum AdmittanceCompensation
    {
        /// <summary>
        /// The none
        /// </summary>
        None,
        /// <summary>
        /// The absolute
        /// </summary>
        Absolute,
        /// <summary>
        /// The compensated
        /// </summary>
        Compensated
    }
}
