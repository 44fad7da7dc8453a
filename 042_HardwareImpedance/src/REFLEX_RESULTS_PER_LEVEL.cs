/*
 * Binary layout of one reflex level's result; the reader skips entries whose ThisReflexLevelTested
 * is zero.
 */
namespace Hardware.Impedance
{
    public struct REFLEX_RESULTS_PER_LEVEL
    {
        public ushort ThisReflexLevelTested;
        public REFLEX_RESULT ReflexDetected;
        public short MaxReflexCompliance;
        public short ActualPressureAtWhichReflexWasPerformed;
    }
}
