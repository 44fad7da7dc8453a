namespace Common.Interfaces.Core.Common
{
    /// <summary>
    /// Fixed values of audiometry.
    /// </summary>
    public static class AudConstants
    {
        /// <summary>
        /// The standard audiometric frequencies [Hz], ascending.
        /// </summary>
        public static readonly int[] Frequencies = { 125, 250, 500, 750, 1000, 1500, 2000, 3000, 4000, 6000, 8000 };
    }
}
