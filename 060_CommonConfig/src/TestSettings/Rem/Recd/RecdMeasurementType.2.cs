using Common.Config.Attributes;
using LG = Localization.Suite.Config;

namespace Common.Config.TestSettings.Rem.Recd
{
    /// <summary>
    /// RecdMeasurementType
    /// </summary>
    public enum RecdMeasurementType
    {
        /// <summary>
        /// Undefined
        /// </summary>
        Undefined,
        /// <summary>
        /// Insert
        /// </summary>
        Insert,
        /// <summary>
        /// HearingAid
        /// </summary>
        HearingAid,
    }
}
