namespace Common.Interfaces.Enums
{
    /// <summary>
    /// The coupler type
    /// </summary>
    public enum CouplerType
    {
        /// <summary>
        /// Zero is the default for an unset coupler.
        /// </summary>
        Undefined = 0,

        /// <summary>
        /// Hard volume 1 cc coupler type
        /// </summary>
        HA1 = 1,

        /// <summary>
        /// 2 cc coupler type
        /// </summary>
        HA2 = 2,

        /// <summary>
        /// No coupler: the level is measured as a sound level
        /// </summary>
        SoundLevel = 3
    }
}
