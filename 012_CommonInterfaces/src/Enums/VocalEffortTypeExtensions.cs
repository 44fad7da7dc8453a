/*
 * Maps a speech level in dB to a vocal effort band, and a band back to its inclusive level range;
 * both directions share the bounds 71–74, 75–82 and 83–90.
 */
using System;

namespace Common.Interfaces.Enums
{
    public static class VocalEffortTypeExtensions
    {
        public static VocalEffortType ToVocalEffortType(this int level)
        {
            if (level >= 71 && level <= 74)
            {
                return VocalEffortType.Raised;
            }
            if (level >= 75 && level <= 82)
            {
                return VocalEffortType.Loud;
            }
            if (level >= 83 && level <= 90)
            {
                return VocalEffortType.Shout;
            }
            // Any level outside 71–90, e.g. 30 or 95, counts as Normal, wider than the 40–70 range
            // ToLevelRange gives for Normal.
            return VocalEffortType.Normal;
        }

        public static VocalEffortType ToVocalEffortType(this double level)
        {
            // Halves round away from zero before banding, so 74.5 becomes 75 and is Loud, while
            // 74.4 stays Raised.
            return ((int)Math.Round(level, MidpointRounding.AwayFromZero)).ToVocalEffortType();
        }

        public static (int, int) ToLevelRange(this VocalEffortType type)
        {
            switch (type)
            {
                case VocalEffortType.Raised:
                    return (71, 74);
                case VocalEffortType.Loud:
                    return (75, 82);
                case VocalEffortType.Shout:
                    return (83, 90);
            }
            return (40, 70);
        }
    }
}
