namespace Modules.BaseModule.ViewModels.Aud
{
    /// <summary>
    /// Kinds of audiogram curves. Undefined is first, so it is the default value of the enum.
    /// </summary>
    public enum CurveType
    {
        /// <summary>
        ///     Undefined
        /// </summary>
        Undefined,
        /// <summary>
        ///     Air Conduction
        /// </summary>
        Ac,
        /// <summary>
        ///     Bone Conduction
        /// </summary>
        Bc,
        /// <summary>
        ///     Mcl Curve
        /// </summary>
        Mcl,
        /// <summary>
        ///     Ucl Curve
        /// </summary>
        Ucl
    }
}
