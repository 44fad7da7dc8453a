using System.ComponentModel;

namespace Common.Interfaces.Targets
{
    /// <summary>
    /// The module as defined in the FittingRuleSet file.
    /// </summary>
    public enum FittingModuleType
    {
        /// <summary>
        /// Undefined is the zero value, so a module that was never assigned reads as Undefined.
        /// </summary>
        Undefined,

        /// <summary>
        /// The Description text is the display name shown to users, separate from the member name.
        /// </summary>
        [Description("NAL-NL3")]
        NalNl3,

        [Description("Comfort In Noise")]
        ComfortInNoise,

        [Description("Minimal Hearing Loss")]
        MinimalHearingLoss
    }
}
