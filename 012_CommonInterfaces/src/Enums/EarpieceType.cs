namespace Common.Interfaces.Enums
{
    /// <summary>
    /// Types of the earpiece
    /// </summary>
    public enum EarpieceType
    {
        /// <summary>
        /// Undefined
        /// </summary>
        Undefined = 0,

        /// <summary>
        /// Foam tip (MIMU standard)
        /// </summary>
        FoamTip = 1,

        /// <summary>
        /// Client own master HA1
        /// </summary>
        OwnMold = 2,
    }
}
