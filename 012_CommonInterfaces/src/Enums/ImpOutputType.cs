namespace Common.Interfaces.Enums
{
    /// <summary>
    /// Valid sound output type
    /// </summary>
    public enum ImpOutputType
    {
        /// <summary>
        /// Zero marks an unset output.
        /// </summary>
        Undefined = 0,
        Ipsi = 1,
        Contra = 2
    }
}
