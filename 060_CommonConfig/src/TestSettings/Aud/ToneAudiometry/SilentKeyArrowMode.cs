using Common.Config.Attributes;
using LG = Localization.Suite.Config;

namespace Common.Config.TestSettings.Aud.ToneAudiometry
{
    /// <summary>
    /// SilentKeyArrowMode
    /// </summary>
    public enum SilentKeyArrowMode
    {
        /// <summary>
        /// Undefined
        /// </summary>
        Undefined,
        /// <summary>
        /// Normal
        /// </summary>
        Normal,
        /// <summary>
        /// NoAutoSignal
        /// </summary>
        NoAutoSignal,
        /// <summary>
        /// NoArrows
        /// </summary>
        NoArrows
    }
}
