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
    }
}
