/*
 * Output signal kinds; only PureTone and NarrowBandNoise carry a Description, which gives the
 * shorter labels Tone and NBN.
 */
using System.ComponentModel;

namespace Common.Interfaces.Enums
{
    /// <summary>
    /// Valid output signals
    /// </summary>
    public enum ImpSignalType
    {
        Undefined = 0,

        [Description("Tone")]
        PureTone = 1,

        MultiTone = 2,

        [Description("NBN")]
        NarrowBandNoise = 3,

        LowPassNoise = 4,
        HighPassNoise = 5,
        Broadband = 6
    }
}
