using System.ComponentModel;

namespace Common.Interfaces.Enums
{
    /// <summary>
    /// How wrsgiven should be scored
    /// </summary>
    public enum SpeechScoringType
    {
        /// <summary>
        /// Undefined
        /// </summary>
        [Description("Normal")]
        Undefined = 0,

        /// <summary>
        /// Scoring in range 0% ... 33% ... 66% ... 100%
        /// </summary>
        [Description("0-33-66-100")]
        Weighted_33_66 = 1,

        /// <summary>
        /// Scoring in range 0% ... 50% ... 100%
        /// </summary>
        [Description("0-50-100")]
        Weighted_50 = 2,

        /// <summary>
        /// Scoring in range 0% ... 33% ... 50% ...66% ... 100%
        /// </summary>
        [Description("0-33-50-66-100")]
        Weighted_33_50_66 = 3
    }
}
