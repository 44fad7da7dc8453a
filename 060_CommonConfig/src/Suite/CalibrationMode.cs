using Common.Config.Attributes;
using LG = Localization.Suite.Config;

namespace Common.Config.Suite
{
    /// <summary>
    /// Undefined comes first, so it is the value of an unset field.
    /// </summary>
    public enum CalibrationMode
    {
        /// <summary>
        /// Undefined
        /// </summary>
        Undefined,
        /// <summary>
        /// Calculated
        /// </summary>
        Calculated,
        /// <summary>
        /// Direct
        /// </summary>
        Direct,
        /// <summary>
        /// Automatic
        /// </summary>
        Automatic
    }
}
