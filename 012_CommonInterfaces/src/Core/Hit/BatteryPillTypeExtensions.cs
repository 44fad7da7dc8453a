using System.ComponentModel;

namespace Common.Interfaces.Core.Hit
{
    public static class BatteryPillTypeExtensions
    {
        /// <summary>
        /// The battery size as written to Noah (its Description, e.g. "312"); null when undefined.
        /// </summary>
        public static string NoahName(this BatteryPillType pillType)
            => pillType == BatteryPillType.Undefined ? null
                : (typeof(BatteryPillType).GetField(pillType.ToString())
                      .GetCustomAttributes(typeof(DescriptionAttribute), false)[0] as DescriptionAttribute)?.Description;

        /// <summary>
        /// Internal resistance in ohms of the battery substitute for the cell size (ANSI S3.22
        /// battery simulator); undefined gives the 312 value.
        /// </summary>
        public static double Impedance(this BatteryPillType pillType)
        {
            switch (pillType)
            {
                case BatteryPillType.Pill_5:
                    return 11.0;
                case BatteryPillType.Pill_10:
                    return 9.0;
                case BatteryPillType.Pill_13:
                    return 3.3;
                case BatteryPillType.Pill_675:
                    return 1.5;
                default:
                    return 6.0;
            }
        }
    }
}
