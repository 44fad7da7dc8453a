/*
 * Names test frequencies, and each member's numeric value is the frequency in hertz, so
 * (int)AudioFrequencies.OneThousand is 1000. The Description attribute from System.ComponentModel
 * holds the label text, which is the same number followed by Hz.
 */
using System.ComponentModel;

namespace Common.Interfaces.Enums
{
    public enum AudioFrequencies
    {
        /// <summary>
        /// The values are not contiguous, so walking the enum by adding one fails; use
        /// Enum.GetValues to step through the members.
        /// </summary>
        [Description("125Hz")]
        OneHundredTwentyFive = 125,
        [Description("250Hz")]
        TwoHundredAndFifty = 250,
        [Description("500Hz")]
        FiveHundred = 500,
        [Description("750Hz")]
        SevenHundredAndFifty = 750,
        [Description("1000Hz")]
        OneThousand = 1000,
        [Description("1500Hz")]
        OneThousandFiveHundred = 1500,
        [Description("2000Hz")]
        TwoThousand = 2000,
        [Description("3000Hz")]
        ThreeThousand = 3000,
        [Description("4000Hz")]
        FourThousand = 4000,
        [Description("6000Hz")]
        SixThousand = 6000,
        [Description("8000Hz")]
        EightThousand = 8000,
        [Description("9000Hz")]
        NineThousand = 9000,
        [Description("10000Hz")]
        TenThousand = 10000,
        [Description("11200Hz")]
        ElevenThousandTwoHundred = 11200,
        [Description("12500Hz")]
        TwelveThousandFiveHundred = 12500,
        [Description("14000Hz")]
        FourteenThousand = 14000,
        [Description("16000Hz")]
        SixteenThousand = 16000,
        [Description("18000Hz")]
        EighteenThousand = 18000,
        [Description("20000Hz")]
        TwentyThousand = 20000
    }
}
