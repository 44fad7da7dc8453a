using Common.Config.Attributes;
using LG = Localization.Suite.Config;

namespace Common.Config.TestSettings.Hit
{
    /// <summary>
    /// FrequencyToUse
    /// </summary>
    public enum FrequencyToUse
    {
        /// <summary>
        /// Undefined
        /// </summary>
        Undefined,
        /// <summary>
        /// Auto
        /// </summary>
        Auto,
        /// <summary>
        /// Hfa
        /// </summary>
        Hfa,
        /// <summary>
        /// Agc
        /// </summary>
        Agc,
        /// <summary>
        /// Custom
        /// </summary>
        Custom
    }
}   
