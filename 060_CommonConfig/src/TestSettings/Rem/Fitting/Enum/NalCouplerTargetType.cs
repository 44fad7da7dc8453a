using LG = Localization.Suite.Config;
using Common.Config.Attributes;

namespace Common.Config.TestSettings.Rem.Fitting.Enum
{
    /// <summary>
    /// NalCouplerTargetType
    /// </summary>
    public enum NalCouplerTargetType
    {
        /// <summary>
        /// Undefined
        /// </summary>
        Undefined,
        /// <summary>
        /// REIR
        /// </summary>
        REIR,
        /// <summary>
        /// REAR
        /// </summary>
        REAR
    }
}
