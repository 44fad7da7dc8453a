using Seldavex.MvvmTools.Helpers.Implementations;

namespace Common.Interfaces.Enums
{
    /// <summary>
    /// Left and Right are 0 and 1 so they can serve as array indexes; None is -1 to stay out
    /// of that range.
    /// </summary>
    public enum Earside
    {
        None = -1,
        Left = 0,
        Right = 1,
        /// <summary>
        /// Both is also accepted under the alias Single.
        /// </summary>
        [EnumAlias("Single")]
        Both = 2,
        BothReversed = 3,
        Opposite = 4,
        Same = 5,
        /// <summary>
        /// The side under test, whichever ear that is.
        /// </summary>
        Test = 6
    }
}
