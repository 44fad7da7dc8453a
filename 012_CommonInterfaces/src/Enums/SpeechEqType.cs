namespace Common.Interfaces.Enums
{
    /// <summary>
    /// Speech equalization type
    /// </summary>
    public enum SpeechEqType
    {
        /// <summary>
        /// Undefined
        /// </summary>
        Undefined = 0,

        /// <summary>
        /// No speech equalization
        /// </summary>
        None = 0,

        /// <summary>
        /// Appliess a EqFF speech eq at low sound levels
        /// and linear at high sound levels.
        /// </summary>
        Linear = 1,

        /// <summary>
        /// Used for both Ascending and Linear intensity adjusting
        /// </summary>
        EqFF = 2,

        /// <summary>
        /// Defined curve by user.
        /// </summary>
        Custom = 3,
        ICRA57 = 4,
        Olsen = 5,

        /// <summary>
        /// The broadband equalization of a tone test and the speech equalization of a test's own speech signal.
        /// </summary>
        Eq3 = 6,
        Speech = 7
    }
}
