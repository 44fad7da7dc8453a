using Common.Config.Attributes;
using LG = Localization.Suite.Config;

namespace Common.Config.TestSettings.Aud.Common
{
    /// <summary>
    /// Undefined comes first and is therefore the value of an unset field. The remaining members
    /// are numbered by their position, so inserting or reordering shifts every number after the
    /// change.
    /// </summary>
    public enum DefaultSpeechLevelMethod
    {
        /// <summary>
        /// Undefined
        /// </summary>
        Undefined,
        /// <summary>
        /// Default
        /// </summary>
        Default,
        /// <summary>
        /// Pta .
        /// </summary>
        Pta,
        /// <summary>
        /// PtaPlus20 .
        /// </summary>
        PtaPlus20,
        /// <summary>
        /// PtaPlus25 .
        /// </summary>
        PtaPlus25,
        /// <summary>
        /// PtaPlus30 .
        /// </summary>
        PtaPlus30,
        /// <summary>
        /// PtaPlus40 .
        /// </summary>
        PtaPlus40,
        /// <summary>
        /// PtaPlus50 .
        /// </summary>
        PtaPlus50,
        /// <summary>
        /// PtaDiv2Plus50 .
        /// </summary>
        PtaDiv2Plus50,
        /// <summary>
        /// Srt .
        /// </summary>
        Srt,
        /// <summary>
        /// SrtPlus20 .
        /// </summary>
        SrtPlus20,
        /// <summary>
        /// SrtPlus25 .
        /// </summary>
        SrtPlus25,
        /// <summary>
        /// SrtPlus30 .
        /// </summary>
        SrtPlus30,
        /// <summary>
        /// SrtPlus40 .
        /// </summary>
        SrtPlus40,
        /// <summary>
        /// SrtPlus50 .
        /// </summary>
        SrtPlus50,
        /// <summary>
        /// SrtDiv2Plus50 .
        /// </summary>
        SrtDiv2Plus50
    }
}
