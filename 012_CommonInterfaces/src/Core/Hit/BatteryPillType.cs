/*
 * Two battery size enums, one using the plain size numbers and one using IEC names, each starting
 * with Undefined at zero.
 */
namespace Common.Interfaces.Core.Hit
{
    /// <summary>
    /// Specifies the battery size, e.g. Pill_5 is a size 5 battery.
    /// </summary>
    public enum BatteryPillType
    {
        /// <summary>
        /// Zero, the enum default, so an unset value reads as Undefined.
        /// </summary>
        Undefined,

        /// <summary>
        /// The Description holds the bare size number, because an identifier cannot begin with a
        /// digit and needs the Pill_ prefix.
        /// </summary>
        [System.ComponentModel.Description("5")]
        Pill_5,
        [System.ComponentModel.Description("10")]
        Pill_10,
        [System.ComponentModel.Description("312")]
        Pill_312,
        [System.ComponentModel.Description("13")]
        Pill_13,
        [System.ComponentModel.Description("675")]
        Pill_675
    }

    /// <summary>
    /// IEC Battery type
    /// </summary>
    public enum BatteryPillTypeIEC
    {
        Undefined,
        /// <summary>
        /// The Description gives the IEC designation text shown for this member.
        /// </summary>
        [System.ComponentModel.Description("PR521")]
        Pill_PR521,
        [System.ComponentModel.Description("PR570")]
        Pill_PR70,
        [System.ComponentModel.Description("PR41")]
        Pill_PR41,
        [System.ComponentModel.Description("PR48")]
        Pill_PR48,
        [System.ComponentModel.Description("PR44")]
        Pill_PR44
    }

}
