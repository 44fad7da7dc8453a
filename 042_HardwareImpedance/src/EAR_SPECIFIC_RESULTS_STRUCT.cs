/*
 * Declares the sequential binary layout of one ear's results inside a device record, so that
 * Marshal.PtrToStructure can fill it from raw bytes. The order of the fields and the SizeConst of
 * each inline array set the byte offsets, so reordering or resizing any member moves every field
 * after it. MT10v2ImpSource reads the tone and level arrays, the tympanogram samples and the
 * stapedial data from it.
 */
using System.Runtime.InteropServices;

namespace Hardware.Impedance
{
    public struct EAR_SPECIFIC_RESULTS_STRUCT
    {
        public ushort WhichEarIsIt;
        public ushort HasBeenPrinted;
        public ushort HasBeenSentToPC;
        public ushort ReflexAutoStop;
        public short SingleMultipleOrNoiseReflexTonesUsed;
        [MarshalAs(UnmanagedType.ByValArray,SizeConst = 4)]
        public ushort[] StapToneDbLevelUsed;    // REFLEX_TONE_DB_LEVEL[NUMBER_OF_REFLEX_LEVELS];
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 5)]
        public ushort[] StapToneFrequenciesUsed;	// FREQUENCY_VALUE[MAX_NUMBER_OF_REFLEX_TONES];
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 5)]
        public REFLEX_RESULTS_PER_TONE[] ReflexResultsPerTone;
        public ushort TympArrayProcessed;
        public ushort StapResultsProcessed;
        public ushort AtLeastOneReflexDetectedAtSomeFrequency;
        public ushort ValidPeakFound;
        public short peakPressure;
        public short PressureAtWhichReflexWasPerformed;
        public ushort Gradient;
        public ushort EarCanalVolume;
        public short MaximumCompliance;
        public ushort TympToneDbLevelUsed;
        public ushort TympToneFrequencyUsed;
        public ushort MaxReflexAmplitudeUsed;
        public ushort ReflexIntervalUsed;
        public ushort PressureValueOfPeak;
        public ushort SweepSpeed;
        public short TympStartOffset;
        public short TympNumberOfSamplesStored;
        public short NominalSweepStartPressure;
        public short NominalSweepEndPressure;
        /// <summary>
        /// The three 100-element arrays are read by index. The tympanogram reader walks all 100
        /// entries, and the reflex reader takes 25-entry slices, so exactly four slices fit.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 100)]
        public short[] TympArray;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 100)]
        public ushort[] PressureArray;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 100)]
        public short[] StapedialProcessedDataArray;
    }
}
