namespace Common.Interfaces.Core.RemHit
{
    /// <summary>An RMS value of a stream.</summary>
    public struct StreamRmsPoint
    {
        /// <summary>Time [ms]</summary>
        public int Time { get; set; }

        /// <summary>RMS level of the reference microphone [dB]</summary>
        public double ReferenceRms { get; set; }

        /// <summary>RMS level of the probe microphone [dB]</summary>
        public double ProbeRms { get; set; }
    }
}
