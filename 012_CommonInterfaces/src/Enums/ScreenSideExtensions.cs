using System;

namespace Common.Interfaces.Enums
{
    public static class ScreenSideExtensions
    {
        /// <summary> Checks if ScreenSide is a valid ScreenSide and returns boolean value </summary>
        /// <param name="screenSide">The ScreenSide to check for VoidSide </param>
        /// <returns> True for validSide, and False for VoidSide</returns>
        public static bool IsAssigned(this ScreenSide screenSide)
        {
            return screenSide != ScreenSide.Undefined;
        }

        public static bool IsSide(this ScreenSide screenSide)
        {
            // All is assigned but is not a single side.
            return screenSide.IsAssigned() && (screenSide != ScreenSide.All);
        }

        public static bool Includes(this ScreenSide screenSide, ScreenSide includedScreenSide)
        {
            // True when any flag is shared, not when all of them are.
            return ((screenSide & includedScreenSide) != 0);
        }

        public static int ToInt(this ScreenSide screenSide)
        {
            return (int)screenSide;
        }

        public static ScreenSide ToScreenSide(this int id)
        {
            // No check is made, so any integer becomes a ScreenSide value, including undefined
            // ones.
            return (ScreenSide)id;
        }

        public static ScreenSide ToScreenSide(this Earside earside)
        {
            // Undefined or other ear sides throw, so callers must map them beforehand.
            switch (earside)
            {
                case Earside.Left:
                    return ScreenSide.Left;
                case Earside.Right:
                    return ScreenSide.Right;
                case Earside.Both:
                    // Both is built as Left | Right, which need not equal ScreenSide.All.
                    return ScreenSide.Left | ScreenSide.Right;
                default:
                    throw new ArgumentException();
            }
        }
    }
}
