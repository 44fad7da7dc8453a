namespace Common.Interfaces.Enums
{
    /// <summary>Extensions to split an <see cref="OutputType"/> into its output and its side.</summary>
    public static class OutputTypeExtensions
    {
        /// <summary>The output without its side bits</summary>
        public static OutputType Output(this OutputType type)
        {
            return type & ~OutputType.Side;
        }

        /// <summary>True when the output has both side bits, i.e. stands for its left and its right side</summary>
        public static bool IsLikeBoth(this OutputType type)
        {
            return (type & OutputType.Side) == OutputType.Both;
        }

        /// <summary>The side bits as an <see cref="Enums.Earside"/></summary>
        public static Earside Earside(this OutputType type)
        {
            switch (type & OutputType.Side)
            {
                case OutputType.Both:
                    return Enums.Earside.Both;
                case OutputType.Left:
                    return Enums.Earside.Left;
                case OutputType.Right:
                    return Enums.Earside.Right;
            }
            return Enums.Earside.None;
        }

        /// <summary>The output with the side bits of <paramref name="earside"/> in place of its own</summary>
        public static OutputType AddEarside(this OutputType type, Earside earside)
        {
            var output = type.Output();
            if (earside.Includes(Enums.Earside.Left))
                output |= OutputType.Left;
            if (earside.Includes(Enums.Earside.Right))
                output |= OutputType.Right;
            return output;
        }

        /// <summary>The kind of transducer that the output drives</summary>
        /// <summary>True for the outputs of an AC, BC or FF transducer</summary>
        public static bool IsTransducer(this OutputType type)
        {
            return type.TransducerType() != Enums.TransducerType.Undefined;
        }

        public static TransducerType TransducerType(this OutputType type)
        {
            if ((type & (OutputType.AC1 | OutputType.AC2)) != 0)
                return Enums.TransducerType.AC;
            if ((type & OutputType.BC) != 0)
                return Enums.TransducerType.Bone;
            if ((type & (OutputType.FF | OutputType.FFAmp)) != 0)
                return Enums.TransducerType.FF;
            return Enums.TransducerType.Undefined;
        }

        public static bool IsAC(this OutputType type)
        {
            return type.TransducerType() == Enums.TransducerType.AC;
        }

        public static bool IsBC(this OutputType type)
        {
            return type.TransducerType() == Enums.TransducerType.Bone;
        }

        /// <summary>True for the free-field (speaker) outputs, amplified or not</summary>
        public static bool IsFF(this OutputType type)
        {
            return type.TransducerType() == Enums.TransducerType.FF;
        }

        /// <summary>True for the amplified (powered) speaker outputs</summary>
        public static bool IsPoweredFF(this OutputType type)
        {
            return (type & OutputType.FFAmp) != 0;
        }

        /// <summary>True for the outputs with one sound source for both ears (speakers): they cannot
        /// present to one ear apart from the other</summary>
        public static bool IsMonophonic(this OutputType type)
        {
            return type.IsFF();
        }

        /// <summary>True for the outputs that sound through the air: AC transducers and speakers</summary>
        public static bool IsAir(this OutputType type)
        {
            return type.TransducerType() == Enums.TransducerType.AC || type.IsFF();
        }

        /// <summary>True for the outputs that can play sound to the client: the air outputs</summary>
        public static bool IsPlayback(this OutputType type)
        {
            return type.IsAir();
        }
    }
}
