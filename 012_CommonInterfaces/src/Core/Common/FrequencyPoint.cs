using Common.Interfaces.Enums;

namespace Common.Interfaces.Core.Common
{
    /// <summary>
    /// An interface for any object that contain a frequency (and hence any object that
    /// is either a Transducer.FrequencyPoint or a ProbePoint).
    /// </summary>
    public interface IFrequencyPoint
    {
        /// <summary>
        /// Frequency is in Hz.
        /// </summary>
        int Frequency { get; }
    }

    /// <summary>
    /// An interface for any object that contain a gain and frequency.
    /// </summary>
    public interface IProbePoint : IFrequencyPoint
    {
        /// <summary>
        /// Gain is the value measured at Frequency.
        /// </summary>
        double Gain { get; }
    }
}
