namespace Common.Interfaces.Enums
{
    /// <summary>
    /// How Wr for different words is calculated
    /// </summary>
    public enum WrCalculationMethod
    {
        /// <summary>
        /// Undefined
        /// </summary>
        Undefined = 0,

        /// <summary>
        /// Takes the first Wr, above a specific percent
        /// </summary>
        FirstAbove = 1,

        /// <summary>
        /// Linear from near 0 scoring up to near 100 scoring
        /// </summary>
        Aproximate = 2,

        /// <summary>
        /// the highest scored intensity level. If same for multiple levels, the lowest is choosen.
        /// </summary>
        BestScore = 3
    }
}
