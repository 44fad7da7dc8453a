using Common.Config.Attributes;
using LG = Localization.Suite.Config;

namespace Common.Config.TestSettings.Aud.ToneAudiometry
{
    /// <summary>
    /// FrequencyJumpStrategy
    /// </summary>
    public enum FrequencyJumpStrategy
    {
        /// <summary>
        /// Undefined
        /// </summary>
        Undefined,
        /// <summary>
        /// None
        /// </summary>
        None,
        /// <summary>
        /// BottomUp
        /// </summary>
        BottomUp,
        /// <summary>
        /// Butterfly
        /// </summary>
        Butterfly,
        FasterOnFrequencyChange,
        SlowerOnFrequencyChange
    }
}
