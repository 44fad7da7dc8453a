/*
 * Tymp result classes; Description gives Bhigh and Blow the labels B (High) and B (Low).
 */
using System.ComponentModel;

namespace Common.Interfaces.Enums
{
    public enum TympResultType
    {
        Undefined = 0,
        A = 1,
        Ad = 2,
        As = 3,
        B = 4,

        [Description("B (High)")]
        Bhigh = 5,

        [Description("B (Low)")]
        Blow = 6,
        C = 7,
        D = 8,
        E = 9
    }
}
