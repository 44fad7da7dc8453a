namespace Peldador.Gen2.PortableMEA.Exams
{
    /// <summary>
    /// Settings and result of a reflex trace.
    /// </summary>
    public class ReflexParameters
    {
        public Side Side { get; internal set; }

        public int ProbeFrequency { get; internal set; }

        public int StimulusFrequency { get; internal set; }

        public int StimulusIntensity { get; internal set; }

        public bool ReflexFound { get; internal set; }

        /// <summary>
        /// Time from the first sample to the stimulus onset.
        /// </summary>
        public int Delay { get; internal set; }

        public int SamplingStep { get; internal set; }
    }
}
