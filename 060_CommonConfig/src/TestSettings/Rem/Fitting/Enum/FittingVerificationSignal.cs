using Common.Config.Attributes;
using LG = Localization.Suite.Config;

namespace Common.Config.TestSettings.Rem.Fitting.Enum
{
    /// <summary>
    /// Undefined is the value of an unset field. The rest are numbered by position.
    /// </summary>
    public enum FittingVerificationSignal
    {
        /// <summary>
        /// Undefined
        /// </summary>
        Undefined,
        /// <summary>
        /// Speech
        /// </summary>
        Speech,
        /// <summary>
        /// Puretone
        /// </summary>
        Puretone,
        /// <summary>
        /// SpeechNoise
        /// </summary>
        SpeechNoise,
    }
}
