/*
 * Two switch conversions from WelvoVex enums, used when patient records and exam traces are built.
 */
namespace Peldador.Gen2.PortableMEA.Extensions
{
    /// <summary>
    /// Maps the USB library's values onto this API's own enums.
    /// </summary>
    internal static class ExtensionMethods
    {
        internal static Gender ToGender(this global::WelvoVex.Gender gender)
        {
            switch (gender)
            {
                case global::WelvoVex.Gender.M:
                    return Gender.Male;
                case global::WelvoVex.Gender.F:
                    return Gender.Female;
                case global::WelvoVex.Gender.U:
                    return Gender.Unspecified;
                default:
                    // Any unlisted value, such as an integer cast outside the defined members,
                    // becomes None instead of throwing; U stays distinct as Unspecified.
                    return Gender.None;
            }
        }

        internal static Side ToSide(this global::WelvoVex.SIDE side)
        {
            switch (side)
            {
                case global::WelvoVex.SIDE.Left:
                    return Side.Left;
                case global::WelvoVex.SIDE.Right:
                    return Side.Right;
                default:
                    // Only Left and Right are mapped; every other SIDE value becomes None.
                    return Side.None;
            }
        }
    }
}
