using Common.Interfaces.Enums;

namespace Common.Interfaces.Core.RemHit
{
    /// <summary>
    /// RMS measurement on the reference and probe channels. It can be limited to a band via
    /// Frequency/Bandwidth or Min/MaxFrequency.
    /// </summary>
    public interface IRmsMeasurement
    {
        /// <summary>
        /// Sampling interval in seconds
        /// </summary>
        double SamplingInterval { get; set; }

        /// <summary>
        /// Averaging Time Factor, 0.5 for exponential, 1.0 for linear
        /// </summary>
        double? AveragingTimeFactor { get; set; }

        /// <summary>
        /// Averaging Time in seconds
        /// </summary>
        double AverageTime { get; set; }

        /// <summary>
        /// total count of avaraged periodes
        /// </summary>
        double AverageCount { get; set; }

        /// <summary>
        /// Weighting applied to the RMS.
        /// </summary>
        WeightingType WeightingType { get; set; }

        /// <summary>
        /// Null leaves the band limit unset.
        /// </summary>
        double? Frequency { get; set; }
        double? FrequencyBandwidth { get; set; }
        double? MinFrequency { get; set; }
        double? MaxFrequency { get; set; }

        /// <summary>
        /// Latest reference and probe RMS values.
        /// </summary>
        double RefRms { get; }
        double ProbeRms { get; }

        event System.Action<Earside, double> NewRefRmsValueAvailable;
        event System.Action<Earside, double> NewTubeRmsValueAvailable;
        /// <summary>
        /// Carries the reference and probe values in one call.
        /// </summary>
        event System.Action<Earside, double, double> NewRmsValuesAvailable;
    }
}
