namespace Hardware.Impedance
{
    /// <summary>
    /// Tells which measurements a save operation includes.
    /// </summary>
    public enum SaveDataType
    {
        /// <summary>
        /// Save all available measurements to file/DB
        /// </summary>
        All,
        /// <summary>
        /// Save the last (most recent) measurement
        /// </summary>
        Last,
        /// <summary>
        /// Save last unsaved measurement
        /// </summary>
        Unsaved
    }
}
