namespace Peldador.Gen2.PortableMEA {
    /// <summary>
    /// The gender for a patient
    /// </summary>
    public enum Gender {
        /// <summary>
        /// None is the default for an unset field, separate from Unspecified, which is a real
        /// stated choice.
        /// </summary>
        None,
        Male,
        Female,
        Unspecified
    }
}
