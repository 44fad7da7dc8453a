namespace Peldador.Gen2.PortableMEA {
    /// <summary>
    /// The visualization mode for the tympanometry result graph
    /// </summary>
    public enum AdmittanceVisualizationMode
    {
        /// <summary>
        /// None is the default value for an unset field.
        /// </summary>
        None,
        Module
    }
}
