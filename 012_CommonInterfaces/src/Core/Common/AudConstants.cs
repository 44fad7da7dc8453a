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

        /// <summary>The octave frequencies of the audiogram.</summary>
        public static readonly int[] PrimaryFrequencies = { 125, 250, 500, 1000, 2000, 4000, 8000 };

        public static bool IsPrimaryFrequency(int frequency) => System.Array.IndexOf(PrimaryFrequencies, frequency) >= 0;

        /// <summary>
        /// All audiometric frequencies [Hz], ascending: the standard ones and the extended high
        /// frequencies (as in <see cref="Enums.AudioFrequencies"/>).
        /// </summary>
        public static readonly int[] AllFrequencies = { 125, 250, 500, 750, 1000, 1500, 2000, 3000, 4000, 6000, 8000, 9000, 10000, 11200, 12500, 14000, 16000, 18000, 20000 };
    }
}
