using Common.Config.Attributes;
using LG = Localization.Suite.Config;

namespace Common.Config.TestSettings.Rem.Fitting.Enum
{
    /// <summary>
    /// RecdType
    /// </summary>
    public enum RecdType
    {
        /// <summary>
        /// Undefined
        /// </summary>
        Undefined,
        /// <summary>
        /// HA-1 with tip
        /// </summary>
        HA1_Tip,
        /// <summary>
        /// HA-1 with ear mold
        /// </summary>
        HA1_Mold,
        /// <summary>
        /// HA-2 with tip
        /// </summary>
        HA2_Tip,
        /// <summary>
        /// HA-2 with ear mold
        /// </summary>
        HA2_Mold
    }
}
