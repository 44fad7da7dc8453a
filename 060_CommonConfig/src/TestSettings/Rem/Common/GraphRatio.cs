using Common.Config.Attributes;
using LG = Localization.Suite.Config;

namespace Common.Config.TestSettings.Rem.Common
{
    /// <summary>
    /// Undefined is the value of an unset field.
    /// </summary>
    public enum GraphRatio
    {
        /// <summary>
        /// Undefined
        /// </summary>
        Undefined,
        /// <summary>
        /// Ansi
        /// </summary>
        Ansi,
        /// <summary>
        /// Verifit
        /// </summary>
        Verifit
    }
}
