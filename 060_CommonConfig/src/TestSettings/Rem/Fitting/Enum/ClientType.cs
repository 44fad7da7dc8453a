namespace Common.Config.TestSettings.Rem.Fitting.Enum
{
    /// <summary>
    /// ClientType
    /// </summary>
    public enum ClientType
    {
        /// <summary>
        /// Undefined
        /// </summary>
        Undefined,
        /// <summary>
        /// Pediatric
        /// </summary>
        Pediatric,
        /// <summary>
        /// Adult
        /// </summary>
        Adult
    }
}
