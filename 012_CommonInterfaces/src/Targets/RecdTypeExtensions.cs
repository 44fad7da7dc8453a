/*
 * Splits a RecdType into the coupler and the earpiece it names, defaulting to HA2 and FoamTip.
 */
using Common.Interfaces.Enums;

namespace Common.Interfaces.Targets
{
    public static class RecdTypeExtensions
    {
        public static CouplerType ToCouplerType(
            this RecdType type)
        {
            // Only the two HA1 members give HA1; Undefined, Standard, NalNl1, NalNl2 and Dsl all
            // give HA2.
            switch (type)
            {
                case RecdType.HA1_Tip:
                case RecdType.HA1_Mold:
                    return CouplerType.HA1;
                default:
                    return CouplerType.HA2;
            }
        }
        public static EarpieceType ToEarpieceType(
            this RecdType type)
        {
            // Only the two Mold members give OwnMold; every other member, Undefined included,
            // gives FoamTip.
            switch (type)
            {
                case RecdType.HA1_Mold:
                case RecdType.HA2_Mold:
                    return EarpieceType.OwnMold;
                default:
                    return EarpieceType.FoamTip;
            }
        }
    }
}
