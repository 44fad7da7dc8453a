using System.Runtime.InteropServices;

namespace Hardware.Impedance
{
    public struct REFLEX_RESULTS_PER_TONE
    {
        //A suffix of DAC in any field name refers to a value derived from the actual microphone intensity
        //A suffix of DB should appear in any field that refers to a desired dB SPL signal sent to the probe DAC
        public short FirstMaxReflexCompliance;
        public ushort LowestSPLAtWhichReflexFound;
        public ushort AtLeastOneReflexDetected;
        /// <summary>
        /// Four entries, indexed in step with StapToneDbLevelUsed, so entry j was tested at level
        /// j.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public REFLEX_RESULTS_PER_LEVEL[] ReflexResultsPerLevel;
    }
}
