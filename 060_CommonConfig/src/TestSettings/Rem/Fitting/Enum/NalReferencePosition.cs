using Common.Config.Attributes;
using LG = Localization.Suite.Config;

namespace Common.Config.TestSettings.Rem.Fitting.Enum
{
    /// <summary>
    /// NalReferencePosition
    /// </summary>
    public enum NalReferencePosition
    {
        /// <summary>
        /// Undefined
        /// </summary>
        Undefined,
        /// <summary>
        /// HeadSurface
        /// </summary>
        HeadSurface,
        /// <summary>
        /// Undisturbed field
        /// </summary>
        UnditurbedField
    }
}
