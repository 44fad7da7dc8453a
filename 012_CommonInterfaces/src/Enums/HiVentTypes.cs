namespace Common.Interfaces.Enums
{
    /// <summary>
    /// Values are stored numerically, so keep existing numbers when adding vents.
    /// </summary>
    public enum HiVentTypes
    {
        Undefined = 0,

        /// <summary>
        /// No vent
        /// </summary>
        Tight = 1,

        /// <summary>
        /// Is dynamically calculated with a real vent
        /// </summary>
        Occluded = 2,

        /// <summary>
        /// 1 - 2 mm expanded vent
        /// </summary>
        ClosedDome = 3,

        /// <summary>
        /// Standard 1 mm vent
        /// </summary>
        Mm1 = 4,

        /// <summary>
        /// 2 mm vent
        /// </summary>
        Mm2 = 5,

        /// <summary>
        /// 3 mm vent
        /// </summary>
        Mm3 = 6,

        /// <summary>
        /// 3.5 mm vent
        /// </summary>
        Mm35 = 7,

        /// <summary>
        /// Total confort, flimsy gum
        /// </summary>
        Open = 8,

        /// <summary>
        /// No vent
        /// </summary>
        Custom = 9,

        Pinhole = 10,
        Small = 11,
        Medium = 12,
        Large = 13,
        XLarge = 14,
        Mm4 = 15,
        Mm5 = 16,
        
        /// <summary>
        /// None is an alias with the same value as Occluded, not a separate vent type.
        /// </summary>
        None = Occluded
    }
}
