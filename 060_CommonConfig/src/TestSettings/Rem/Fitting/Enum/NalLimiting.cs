using System;
using Common.Config.Attributes;

namespace Common.Config.TestSettings.Rem.Fitting.Enum
{
    /// <summary>
    /// NalLimiting
    /// </summary>
    public enum NalLimiting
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
        /// WideBand
        /// </summary>
        WideBand,
        /// <summary>
        /// MultiChannel
        /// </summary>
        MultiChannel
    }
}
