using Common.Config.Attributes;
using Common.SuiteTools;
using JetBrains.Annotations;
using LG = Localization.Suite.Config;

namespace Common.Config.TestSettings.Rem.Fitting.Enum
{
    /// <summary>
    /// FittingTransducer
    /// </summary>
    [PublicAPI]
    public enum FittingTransducer
    {
        /// <summary>
        /// Undefined
        /// </summary>
        Undefined,
        /// <summary>
        /// InsertTip
        /// </summary>
        InsertTip,
        /// <summary>
        /// InsertEarMold
        /// </summary>
        InsertEarMold,
        /// <summary>
        /// Tdh
        /// </summary>
        Tdh,
        /// <summary>
        /// Loudspeaker0
        /// </summary>
        Loudspeaker0,
        /// <summary>
        /// Loudspeaker45
        /// </summary>
        Loudspeaker45,
        /// <summary>
        /// Loudspeaker90
        /// </summary>
        Loudspeaker90
    }
}
