using Common.Interfaces.Enums;
using Common.Interfaces.Hardware;
using System;

namespace Common.Interfaces.Core.RemHit
{
    /// <summary>
    /// Controls one FFT measurement pipeline: activation, running, gain, filters and the
    /// measurement streams it provides.
    /// </summary>
    public interface IFftControl : IFftProperties, System.ComponentModel.INotifyPropertyChanged, IDisposable
    {
        /// <summary>
        /// Distinguishes this pipeline's core from others on the same hardware.
        /// </summary>
        int CoreNumber { get; }

        // Measurement & Rms
        IMeasurement[] Measurement { get; }
        /// <summary>
        /// Array results: one entry per measurement stream.
        /// </summary>
        IRmsStreamMeasurement[] RmsStreamMeasurement { get; }

        /// <summary>
        /// Raw sample access alongside the spectral results.
        /// </summary>
        ISampleStreamControl SampleStreamControl { get; }

        MicrophoneSystem MicrophoneSystem { get; }

        // Activate
        bool Activate();
        void Deactivate();
        bool IsActive { get; }

        // Start/Stop
        void Start(Earside earside = Earside.Both);
        void Stop();
        bool IsRunning { get; }

        // Gain
        GainControlMode ProbeGainControlMode { get; set; }
        /// <summary>
        /// Probe and reference gain modes are set independently.
        /// </summary>
        GainControlMode ReferenceGainControlMode { get; set; }
        /// <summary>
        /// Gain is per channel index, not per ear side.
        /// </summary>
        void SetProbeGain(int channel, double gain);
        double GetProbeGain(int channel);

        // Filters
        /// <summary>
        /// Creates and adds a new filter
        /// 44.1k 64.9dB peak q=0.9  4094 -6.7
        /// </summary>
        /// <param name="filter">The filter to set</param>
        /// <params name="frequency">The frequency to filter</param>
        /// <params name="gain">The gain</params>
        /// <params name="bandwidthOrQ">Bandwidth (0.05-5.0) or Q factor (0.1-1.0)</params>
        /// <params name="isQ">True if bandwidthOrQ contains the Q factor rather than the Bandwidth</params>
        void AddFilter(FilterType filter, int frequency, double gain, double bandwidthOrQ = 1.0, bool isQ = false);


        // Hardware
        IHardware Hardware { get; }

        /// <summary>
        /// Pipeline delay, to be added when matching output to input timing.
        /// </summary>
        double Latency { get; }
    }
}
