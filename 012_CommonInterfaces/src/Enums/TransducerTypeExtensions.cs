namespace Common.Interfaces.Enums
{
    /// <summary>Extensions for <see cref="TransducerType"/> checks.</summary>
    public static class TransducerTypeExtensions
    {
        /// <summary>Returns true for a sound field transducer</summary>
        public static bool IsFF(this TransducerType type)
        {
            return type == TransducerType.FF;
        }

        /// <summary>Returns true for an air conductor</summary>
        public static bool IsAC(this TransducerType type) => type == TransducerType.AC;

        /// <summary>Returns true for a bone conductor</summary>
        public static bool IsBC(this TransducerType type) => type == TransducerType.Bone;
    }
}
