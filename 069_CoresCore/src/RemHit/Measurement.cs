using System;
using Common.Interfaces.Core.Common;
using Common.Interfaces.Core.RemHit;
using Common.Interfaces.Enums;

namespace Cores.Core.RemHit
{
    /// <summary>
    /// The per-ear measurement of the REM/HIT core: raises the ear's calibrated FFT points as they come.
    /// </summary>
    public class RemMeasurement : IMeasurement
    {
        public event NewMeasurementDataDelegate NewDataAvailable;

        internal void Raise(Earside earside, ProbePoint[] points) => NewDataAvailable?.Invoke(earside, points);
    }

    /// <summary>
    /// The per-ear RMS measurement of the REM/HIT core: the RMS settings and the last reference and probe RMS.
    /// </summary>
    public class RemRmsMeasurement : IRmsMeasurement
    {
        public double SamplingInterval { get; set; } = 0.1;
        public double? AveragingTimeFactor { get; set; }
        public double AverageTime { get; set; }
        public double AverageCount { get; set; }
        public WeightingType WeightingType { get; set; }
        public double? Frequency { get; set; }
        public double? FrequencyBandwidth { get; set; }
        public double? MinFrequency { get; set; }
        public double? MaxFrequency { get; set; }
        public double RefRms { get; private set; }
        public double ProbeRms { get; private set; }

        public event Action<Earside, double> NewRefRmsValueAvailable;
        public event Action<Earside, double> NewTubeRmsValueAvailable;
        public event Action<Earside, double, double> NewRmsValuesAvailable;

        internal void Raise(Earside earside, double referenceRms, double probeRms)
        {
            RefRms = referenceRms;
            ProbeRms = probeRms;
            NewRefRmsValueAvailable?.Invoke(earside, referenceRms);
            NewTubeRmsValueAvailable?.Invoke(earside, probeRms);
            NewRmsValuesAvailable?.Invoke(earside, referenceRms, probeRms);
        }
    }
}
