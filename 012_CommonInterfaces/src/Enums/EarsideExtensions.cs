namespace Common.Interfaces.Enums
{
    /// <summary>Extensions to combine and compare <see cref="Earside"/> values.</summary>
    public static class EarsideExtensions
    {
        /// <summary>The ears of a side as bits: 1 = left, 2 = right; none for the other values.</summary>
        static int Ears(Earside earside)
        {
            switch (earside)
            {
                case Earside.Left:
                    return 1;
                case Earside.Right:
                    return 2;
                case Earside.Both:
                case Earside.BothReversed:
                    return 3;
            }
            return 0;
        }

        /// <summary>Returns true if <paramref name="earside"/> covers every ear of <paramref name="side"/></summary>
        public static bool Includes(this Earside earside, Earside side)
        {
            int ears = Ears(side);
            return ears != 0 && (Ears(earside) & ears) == ears;
        }

        /// <summary>Returns true if <paramref name="earside"/> covers the ear with the index <paramref name="index"/> (0 = left, 1 = right)</summary>
        public static bool Includes(this Earside earside, int index)
        {
            return (index == 0 || index == 1) && earside.Includes((Earside)index);
        }

        /// <summary>Joins the ears of both sides: Left with Right gives Both, None with Left gives Left</summary>
        /// <summary>The earside itself when it is a single side, else <paramref name="defaultEarside"/></summary>
        public static Earside SingleOrDefault(this Earside earside, Earside defaultEarside)
        {
            return earside.IsSingleSide() ? earside : defaultEarside;
        }

        /// <summary>True for Both</summary>
        public static bool IsDualSide(this Earside earside)
        {
            return earside == Earside.Both;
        }

        /// <summary>True for the sides that take both ears (Both, BothReversed)</summary>
        public static bool IsLikeDualSide(this Earside earside)
        {
            return Ears(earside) == 3;
        }

        /// <summary>The side of an ear index (0 = Left, 1 = Right) or of a stored Earside number</summary>
        public static Earside ToEarside(this int value)
        {
            return (Earside)value;
        }

        /// <summary>Index of the ear: 1 for Right, else 0</summary>
        public static int Index(this Earside earside)
        {
            return earside == Earside.Right ? 1 : 0;
        }

        /// <summary>The other ear: Left for Right and Right for Left; other sides stay as they are</summary>
        public static Earside Opposite(this Earside earside)
        {
            return earside == Earside.Left ? Earside.Right : earside == Earside.Right ? Earside.Left : earside;
        }

        /// <summary>True for Left</summary>
        public static bool IsLeft(this Earside earside)
        {
            return earside == Earside.Left;
        }

        /// <summary>True for Right</summary>
        public static bool IsRight(this Earside earside)
        {
            return earside == Earside.Right;
        }

        /// <summary>True for one ear: Left or Right</summary>
        public static bool IsSingleSide(this Earside earside)
        {
            return earside == Earside.Left || earside == Earside.Right;
        }

        public static Earside Intersect(this Earside earside, Earside side)
        {
            switch (Ears(earside) | Ears(side))
            {
                case 1:
                    return Earside.Left;
                case 2:
                    return Earside.Right;
                case 3:
                    return Earside.Both;
            }
            return Earside.None;
        }
    }
}
