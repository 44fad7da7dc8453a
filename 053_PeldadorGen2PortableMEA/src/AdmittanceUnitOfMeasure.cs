namespace Peldador.Gen2.PortableMEA {
    /// <summary>
    /// The unit of measure for admittance
    /// </summary>
    public enum AdmittanceUnitOfMeasure
    {
        /// <summary>
        /// The none
        /// </summary>
        None,
        /// <summary>
        /// The millilitres
        /// </summary>
        ML,
        /// <summary>
        /// The CENTIMETERS CUBED
        /// </summary>
        CM3,
        /// <summary>
        /// The MMHO
        /// </summary>
        MMHO
    }
}
